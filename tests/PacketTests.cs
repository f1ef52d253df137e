/*
 * Tests round trips of the packet framing and value helpers on BinaryWriter and BinaryReader. Each
 * test writes into a MemoryStream and reads the bytes back through a new reader. The tests cover
 * nested, skipped and peeked packets, zero-length and overrun packets, and typed, compressed and
 * string encodings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class PacketTests {
    [Fact]
    public void PacketsNestSkipAndPeek() {
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.WritePacket(PacketType.Version);
        bw.Write(2);
        // The Items packet holds two child packets, and the test reads only the first of them.
        using (bw.WritePacketUsing(PacketType.Items)) {
            using (bw.WritePacketUsing(PacketType.MapStat)) bw.Write(7);
            using (bw.WritePacketUsing(PacketType.Destroyed)) bw.Write("unread");
        }
        bw.WritePacket(PacketType.Unknown);
        bw.Write(9);
        bw.EndWritePacket();
        // The test expects the first Int32 in the stream, the Version header, to be 12 after a
        // one-int payload.
        Assert.Equal(12, BitConverter.ToInt32(ms.ToArray(), 0));

        var br = new BinaryReader(new MemoryStream(ms.ToArray()));
        Assert.False(br.NextPacketIs(PacketType.Items));
        Assert.True(br.NextPacketIs(PacketType.Version));
        // Peeking with NextPacketIs, whether it matches or not, must leave the stream at the
        // start.
        Assert.Equal(0, br.BaseStream.Position);
        var seen = "";
        foreach (var packet in br.ReadPackets())
            using (packet) {
                seen += packet.type + " ";
                if (packet.type == PacketType.Items)
                    foreach (var inner in packet.ReadPackets())
                        using (inner) if (inner.type == PacketType.MapStat) seen += br.ReadInt32() + " ";
            }
        Assert.Equal("Version Items 7 Unknown ", seen);
    }

    [Fact]
    public void ZeroLengthPacketThrowsAndOverflowIsLogged() {
        // Eight zero bytes make a header with zero length, and reading it must throw.
        Assert.Throws<Exception>(() => new BinaryReader(new MemoryStream(new byte[8])).ReadPacket());
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        using (bw.WritePacketUsing(PacketType.Items)) bw.Write(1);
        bw.Write(5);
        var br = new BinaryReader(new MemoryStream(ms.ToArray()));
        var log = new StringWriter();
        Console.SetOut(log);
        // ReadInt64 reads 8 bytes from a 4-byte payload. The test expects disposal to log the
        // overflow and leave the reader on the trailing 5.
        using (br.ReadPacket()) br.ReadInt64();
        Assert.Contains("Error: Packet overflow: Items", log.ToString());
        Assert.Equal(5, br.ReadInt32());
    }

    [Fact]
    public void TypedValuesRoundTrip() {
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        foreach (var value in new object[] { 5, 1.5f, "text", true, PacketType.MapStat, new byte[] { 1, 2 } }) bw.WriteValue(value);
        // WriteValue must reject a double.
        Assert.Throws<Exception>(() => bw.WriteValue(2.0));
        bw.Write(new Vector3(1, 2, 3));
        bw.Write(new Quaternion(0.1f, 0.2f, 0.3f, 0.4f));
        bw.Write(new Color(0.1f, 0.2f, 0.3f, 0.4f));
        bw.WriteCompressed(0.5f);
        bw.WriteVector2Compressed(new Vector2(0, 1));
        bw.Write(2);
        bw.Write("a");
        bw.Write("b");
        bw.Write(3);
        bw.Write(Encoding.ASCII.GetBytes("ab\0c"));

        var bytes = bw.ToArray();
        var br = new BinaryReader(new MemoryStream(bytes, 0, bytes.Length, false, true));
        Assert.Equal(new object[] { 5, 1.5f, "text", true, PacketType.MapStat }, Enumerable.Range(0, 5).Select(_ => br.ReadValue()));
        Assert.Equal(new byte[] { 1, 2 }, br.ReadValue());
        Assert.Equal(new Vector3(1, 2, 3), br.ReadVector3());
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f }, new[] { br.ReadQuaternion() }.SelectMany(q => new[] { q.x, q.y, q.z, q.w }));
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), br.ReadColor());
        // The test expects 0.5f to come back as 32767 and Vector2(0, 1) as the ushorts 0 and
        // 65535.
        Assert.Equal(new ushort[] { 32767, 0, 65535 }, new[] { br.ReadUInt16(), br.ReadUInt16(), br.ReadUInt16() });
        Assert.Equal(new[] { "a", "b" }, br.ReadStringList());
        // ReadCount turns the stored 3 into the indices 0, 1, 2.
        Assert.Equal(new[] { 0, 1, 2 }, br.ReadCount());
        Assert.Equal((byte)'a', br.ReadBytesNonAlloc(1).Single());
        // The test expects the one-byte read above to leave "ab\0" for this read. The final "c"
        // has no terminator, yet it comes back as "c\0".
        Assert.Equal("ab\0", br.ReadNullTerminated());
        Assert.Equal("c\0", br.ReadNullTerminated());
    }
}
