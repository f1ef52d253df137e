/*
 * Adds a length-prefixed packet format and Unity value types to the standard binary writer,
 * mirroring the reader. A header is a placeholder length plus a type; disposing the Packet seeks
 * back, fills in the length, and returns to the end. WritePacket keeps one open packet in the
 * packet field, closed by the next WritePacket, WritePacketUsing or EndWritePacket, while
 * WritePacketUsing hands its packet to the caller to dispose.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class BinaryWriter : System.IO.BinaryWriter {
    public Packet packet;

    public BinaryWriter(Stream output, Encoding encoding) : base(output, encoding) {
    }

    public BinaryWriter(Stream output) : base(output) {
    }

    public Packet WritePacketUsing (PacketType type) {
        // Closing the field's packet first means packets opened with WritePacket never nest.
        EndWritePacket();
        var pk = new Packet() {
            bw = this,
            lastpos = pos,
        };
        // alloc for length & type
        Write(0);
        Write((int)type);

        return pk;
    }

    public void WritePacket(PacketType type) {
        packet = WritePacketUsing(type);
    }
    
    public void EndWritePacket() {
        if (packet != null) {
            packet.Dispose();
            packet = null;
        }
    }

    public class Packet : IDisposable {
        public long lastpos;
        public BinaryWriter bw;
        bool disposed;
        public void Dispose() {
            if (disposed)
                return;
            disposed = true;
            var n = bw.pos;
            bw.BaseStream.Position = lastpos;
            // Length counts from before the length field, so an 8-byte header plus a 12-byte
            // payload writes 20, matching the reader's endPos.
            bw.Write(BitConverter.GetBytes((int)(n - lastpos)));
            bw.BaseStream.Position = n;
        }
    }

    public long pos { get { return BaseStream.Position; } }

    public void Write(ArraySegment<byte> arraySegment) {
        Write(arraySegment.Array, arraySegment.Offset, arraySegment.Count);
    }
    public void Write(Vector2 vector2) {
        Write(vector2.x);
        Write(vector2.y);
    }
    public void Write(Vector3 vector3) {
        Write(vector3.x);
        Write(vector3.y);
        Write(vector3.z);
    }

    public void Write(Color color) {
        Write(color.r);
        Write(color.b);
        Write(color.g);
        Write(color.a);
    }

    public void Write(Quaternion q) {
        Write(q.x);
        Write(q.y);
        Write(q.z);
        Write(q.w);
    }

    public void WriteVector2Compressed(Vector2 vector2) {
        WriteCompressed(vector2.x);
        WriteCompressed(vector2.y);
    }

    /// <summary>
    /// Returns this so WriteValue can chain the tag byte and its value.
    /// </summary>
    public BinaryWriter WriteByte(byte b) {
        base.Write(b);
        return this;
    }

    public byte[] ToArray () {
        return ((MemoryStream)BaseStream).ToArray();
    }

    public void WriteValue(object o) {
        if (o is int)
            WriteByte(ObjectType.Int).Write((int)o);
        else if (o is string)
            WriteByte(ObjectType.String).Write((string)o);
        else if (o is float)
            WriteByte(ObjectType.Float).Write((float)o);
        else if (o is bool)
            WriteByte(ObjectType.Bool).Write((bool)o);
        else if (o is Enum) {
            WriteByte(ObjectType.Enum);
            // The assembly-qualified name lets the reader resolve the enum type with Type.GetType.
            Write(o.GetType().AssemblyQualifiedName);
            Write(o.ToString());
        }
        else if (o is byte[]) {
            WriteByte(ObjectType.Bytes);
            var bytes = (byte[])o;
            Write(bytes.Length);
            Write(bytes);
        }
        else
            throw new Exception("unknown type " + o.GetType());
    }

    public void WriteCompressed(float f) {
        if (f > 1 || f < 0) {
            Debug.LogError("Value unsuported " + f);
        }

        // Maps 0..1 onto 0..65535 with truncation, so 0.5 becomes 32767; out-of-range input is
        // logged but still written.
        Write((ushort)(f * ushort.MaxValue));
    }
}
