// Stand-in for the file browser library: a text dialog. It prints the title, the directory, the
// filters and any default name, and reads the answer from standard input (in a scripted run, the
// next input line). A relative answer is taken in the directory; an empty answer takes the default
// name (save) or cancels (open); an open answer that names no file, or the end of input, cancels.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public class TextFileBrowser : IStandaloneFileBrowser
    {
        static string Ask(string title, string directory, ExtensionFilter[] extensions, string defaultName)
        {
            Console.WriteLine($"[{title}] in {directory}" + string.Concat((extensions ?? new ExtensionFilter[0]).Select(f => $" {f.Name}: *.{string.Join(" *.", f.Extensions)}"))
                + (defaultName != null ? $" name [{defaultName}]" : "") + ":");
            var answer = Console.In.ReadLine();
            if (answer == null) return null;
            answer = answer.Trim();
            if (answer.Length == 0) answer = defaultName;
            return string.IsNullOrEmpty(answer) ? null : Path.Combine(directory ?? "", answer);
        }

        public string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var path = Ask(title, directory, extensions, null);
            return path != null && File.Exists(path) ? new[] { path } : new string[0];
        }

        public string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            var path = Ask(title, directory, null, null);
            return path != null && Directory.Exists(path) ? new[] { path } : new string[0];
        }

        public string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return Ask(title, directory, extensions, defaultName ?? "") ?? "";
        }

        public void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb(OpenFilePanel(title, directory, extensions, multiselect));
        }

        public void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb(OpenFolderPanel(title, directory, multiselect));
        }

        public void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb(SaveFilePanel(title, directory, defaultName, extensions));
        }
    }
}
