/*
 * Checks map Save, Load and Upload by typing input into the running program, each test inside its
 * own temporary folder set as the current directory. The constructor switches into that folder,
 * and Dispose restores the old one, empties console input and deletes the folder. Answer feeds the
 * file dialog's reply through console input before running the typed lines. Pieces snapshots the
 * placed pieces as sorted text, so saved and loaded levels compare regardless of object order. The
 * upload test stands up a one-shot HTTP listener as the default proxy to capture the request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ixroto.levelCreator;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Save, Load and Upload through the buttons and the text file dialog, in a folder of their own.
/// </summary>
public class MapTests : IDisposable {
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets a fresh, empty folder.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("maps").FullName;
    readonly string cwd = Environment.CurrentDirectory;

    public MapTests() { Environment.CurrentDirectory = dir; }
    public void Dispose() {
        Environment.CurrentDirectory = cwd;
        // Any unread dialog answer is discarded so it cannot reach the next test.
        Console.SetIn(new StringReader(""));
        Directory.Delete(dir, true);
    }

    static void Answer(string dialogAnswer, params string[] lines) {
        // The trailing newline makes even an empty answer one empty line, unlike an empty reader,
        // which yields no line at all.
        Console.SetIn(new StringReader(dialogAnswer + "\n"));
        Play.Run(lines);
    }

    /// <summary>
    /// Only visible pieces in the main scene count, so pieces outside that scene or hidden ones are
    /// left out.
    /// </summary>
    static string[] Pieces() => Object.FindObjectsOfType<PrefabData>().Where(p => p.visible && p.gameObject.scene == bs.levelCreator.mainScene)
        .Select(p => p.id + " " + p.slot.m_pos + " " + p.slot.m_rot).OrderBy(s => s).ToArray();

    [Fact]
    public void SaveThenLoadPutsTheSamePiecesBack() {
        Play.Start();
        Play.Run("click lock cursor", "", "press Mouse0", "press Escape");
        var saved = Pieces();
        Assert.True(bs.levelCreator.preview.visible);
        Answer("", "click Save");
        var file = Directory.GetFiles(Path.Combine(dir, "maps")).Single();
        // Only the bare file name is answered, while the file sits under the maps subfolder, so
        // Load has to find it among saved maps.
        Assert.Matches(@"level \d+ \d+-\d+\.map$", file);
        // The saved file must start with a Version packet.
        Assert.Contains(".bst]", Play.Log.ToString());
        Assert.True(new BinaryReader(File.OpenRead(file)).NextPacketIs(PacketType.Version));

        Play.Run("click lock cursor", "", "press Mouse0", "press Escape");
        // The second round of input changes the level, so the following Load visibly restores the
        // saved pieces.
        Assert.NotEqual(saved, Pieces());
        Answer(Path.GetFileName(file), "click Load");
        Assert.Equal(saved, Pieces());
    }

    [Fact]
    public void LoadSkipsAndLogsUnknownIds() {
        Play.Start();
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.WritePacket(PacketType.Version);
        // The hand-built map has two entries, one with an id the program does not know and one it
        // does.
        bw.Write(2);
        using (bw.WritePacketUsing(PacketType.Unknown)) {
            bw.Write(1);
            bw.Write(2);
            foreach (var id in new[] { 999, 201 }) {
                bw.Write(id);
                bw.Write(new Vector3(3, 0, 0));
                bw.Write(Quaternion.identity);
            }
        }
        File.WriteAllBytes("odd.map", ms.ToArray());
        Answer(Path.Combine(dir, "odd.map"), "click Load");
        Assert.Contains("Error: not found 999", Play.Log.ToString());
        // Slot stores positions in centimetres, so x = 3 becomes 300, and the identity rotation
        // becomes (0, 0, 0).
        Assert.Equal(new[] { "201 (300, 0, 0) (0, 0, 0)" }, Pieces());
    }

    [Fact]
    public void CancelledDialogsWriteAndLoadNothing() {
        Play.Start();
        var pieces = Pieces();
        // An empty reader gives no line at all, so both dialogs are cancelled.
        Console.SetIn(new StringReader(""));
        Play.Run("click Save", "click Load");
        // The maps folder must exist even when nothing was saved, since Directory.GetFiles throws
        // on a missing folder.
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "maps")));
        Assert.Equal(pieces, Pieces());
    }

    [Fact]
    public async Task SaveInPlayerUploadsTheMapAsAForm() {
        // Port 0 lets the system pick a free port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var proxy = HttpClient.DefaultProxy;
        // Routing HttpClient through the listener as a proxy puts the full URL in the request
        // line, which the StartsWith check relies on.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        var received = Task.Run(async () => {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var request = new MemoryStream();
            var buffer = new byte[65536];
            while (true) {
                request.Write(buffer, 0, await stream.ReadAsync(buffer));
                // Latin1 maps each byte to one char, so the binary map body survives in the string
                // for the Contains check.
                var text = Encoding.Latin1.GetString(request.ToArray());
                var head = text.IndexOf("\r\n\r\n");
                var length = head < 0 ? -1 : int.Parse(text.Split("Content-Length: ")[1].Split("\r\n")[0]);
                // Reading stops once the headers end and the body reaches its Content-Length.
                if (head >= 0 && request.Length >= head + 4 + length) break;
            }
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"));
            return request.ToArray();
        });
        try {
            Play.Start(player: true);
            Answer("up", "click Save");
            // The timeout makes a missing request fail the test instead of hanging it.
            var text = Encoding.Latin1.GetString(await received.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.StartsWith("POST http://maps.example/cs/asp/ ", text);
            Assert.Matches("name=MethodName\r\n(.+\r\n)*\r\nUploadFile\r\n", text);
            Assert.Matches("name=GetFileName\r\n(.+\r\n)*\r\n\"bstMaps/up\\d+\\.bst\"\r\n", text);
            Assert.Contains("name=bytes; filename=file", text);
            // The uploaded body must contain the exact bytes of the local copy saved in the maps
            // folder.
            Assert.Contains(Encoding.Latin1.GetString(File.ReadAllBytes("maps/up.map")), text);
        } finally {
            HttpClient.DefaultProxy = proxy;
            listener.Stop();
        }
    }
}
