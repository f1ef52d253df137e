using System;
using System.Linq;
using SFB;

/// <summary>
/// Save dialog over GameManager.OpenFile; the filter reads "Name |*.ext;*.ext2;".
/// </summary>
public class OpenFileDialog {
    public string initialDir;
    public string file;
    ExtensionFilter filter;

    public OpenFileDialog(string filter) {
        var parts = filter.Split('|');
        var extensions = parts.Length > 1 ? parts[1].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim().TrimStart('*', '.')).ToArray() : new string[0];
        this.filter = new ExtensionFilter(parts[0].Trim(), extensions);
    }

    /// <summary>
    /// True when a path came back; file then holds it.
    /// </summary>
    public bool Save() {
        var path = GameManager.OpenFile.SaveFilePanel("Save", initialDir, file, new[] { filter });
        if (string.IsNullOrEmpty(path)) return false;
        file = path;
        return true;
    }
}
