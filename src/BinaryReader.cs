/*
 * Extends the standard binary reader with a length-prefixed packet format, Unity value types and a
 * tagged-value decoder that mirror the matching writer. Each packet begins with a 4-byte length
 * counting its own 8-byte header plus payload, then a 4-byte type; ReadPacket consumes that
 * header, and disposing the Packet moves the stream to its end, skipping unread payload. Packets
 * nest, since Packet.ReadPackets yields children until the parent's end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class BinaryReader : System.IO.BinaryReader {
    public BinaryReader(Stream input, Encoding encoding) : base(input, encoding) {
    }

    public BinaryReader(Stream input) : base(input) {
    }

    public IEnumerable<Packet> ReadPackets () {
        while (BaseStream.Position < BaseStream.Length)
            yield return ReadPacket();
    }


    public class Packet : IDisposable {
        public long start;
        public long len;
        public BinaryReader br;
        public PacketType type;
        public bool disposed;

        public void Dispose () {
            if (disposed)
                return;
            disposed = true;

            // An over-read is logged, and the position is still reset to endPos.
            if (br.BaseStream.Position > endPos)
                Debug.LogError("Packet overflow: " + type);

            br.BaseStream.Position = endPos;
        }

        public long endPos {
            get {
                // start is the position before the length field, so a 12-byte payload gives len 20
                // and endPos start+20.
                return start + len;
            }
        }
        public IEnumerable<Packet> ReadPackets () {
            while (br.BaseStream.Position < endPos)
                yield return br.ReadPacket();
        }

    }

    public Packet ReadPacket () {
        var ret = new Packet() {
            br = this,
        };
        ret.start = BaseStream.Position;
        ret.len = ReadInt32();
        if (ret.len <= 0)
            throw new Exception("packet length is less than 0");
        ret.type = (PacketType)ReadInt32();
        return ret;
    }

    public IEnumerable<string> ReadStringList() {
        int cnt = ReadInt32();
        for (int i = 0; i < cnt; i++)
            yield return ReadString();
    }
    public Quaternion ReadQuaternion () {
        return new Quaternion {
            x = ReadSingle(),
            y = ReadSingle(),
            z = ReadSingle(),
            w = ReadSingle(),
        };
    }

    /// <summary>
    /// Returns a view of the MemoryStream's buffer at the current position without advancing
    /// Position, so the caller must skip the bytes; a non-MemoryStream base stream makes the cast
    /// throw.
    /// </summary>
    public ArraySegment<byte> ReadBytesNonAlloc (int count) {
        var buf = ((MemoryStream)BaseStream).GetBuffer();
        var seg = new ArraySegment<byte>(buf,(int) BaseStream.Position, count);
        return seg;
    }

    /// <summary>
    /// Channel order r, b, g, a matches BinaryWriter.Write(Color).
    /// </summary>
    public Color ReadColor() {
        return new Color {
            r = ReadSingle(),
            b = ReadSingle(),
            g = ReadSingle(),
            a = ReadSingle(),
        };
    }
    public Vector3 ReadVector3 () {
        return new Vector3 {
            x = ReadSingle(),
            y = ReadSingle(),
            z = ReadSingle(),
        };
    }

    /// <summary>
    /// Peeks at the next header and rewinds 8 bytes, leaving the stream unchanged; fewer than 8
    /// remaining bytes returns false.
    /// </summary>
    public bool NextPacketIs (PacketType pk) {
        if (BaseStream.Length - BaseStream.Position < 8)
            return false;
        ReadInt32(); // length
        var t = (PacketType)ReadInt32();
        BaseStream.Position -= 8;
        return t == pk;
    }

    /// <summary>
    /// Reads a one-byte tag, then the value BinaryWriter.WriteValue wrote; enums are rebuilt from
    /// the assembly-qualified type name and member name.
    /// </summary>
    public object ReadValue () {
        byte type = ReadByte();
        if (type == ObjectType.Int)
            return ReadInt32();
        if (type == ObjectType.String)
            return ReadString();
        if (type == ObjectType.Float)
            return ReadSingle();
        if (type == ObjectType.Bool)
            return ReadBoolean();
        if (type == ObjectType.Enum) {
            string typeName = ReadString();
            string val = ReadString();
            return Enum.Parse(Type.GetType(typeName), val);
        }
        if (type == ObjectType.Bytes)
            return ReadBytes(ReadInt32());
        throw new Exception("Binary reader type not found");
    }

    /// <summary>
    /// Yields 0 to count-1 for looping over a count-prefixed list.
    /// </summary>
    public IEnumerable<int> ReadCount () {
        int cnt = ReadInt32();
        for (int i = 0; i < cnt; i++)
            yield return i;
    }
    public string ReadNullTerminated() {
        StringBuilder sb = new StringBuilder();
        int i;
        while ((i = Read()) != -1) {
            char c = (char)i;
            if (c == '\0') {
                break;
            }
            sb.Append(c);
        }
        // The result keeps a trailing '\0' even when the stream ended first.
        sb.Append('\0');
        return sb.ToString();
    }


}
