// Stand-in for the XNA Framework 3.1 packet reader and writer (Windows / Xbox 360 only), written for this project
// from its callers. Each works over its own memory stream.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }

        public void Write(Matrix value)
        {
            Write(value.M11); Write(value.M12); Write(value.M13); Write(value.M14);
            Write(value.M21); Write(value.M22); Write(value.M23); Write(value.M24);
            Write(value.M31); Write(value.M32); Write(value.M33); Write(value.M34);
            Write(value.M41); Write(value.M42); Write(value.M43); Write(value.M44);
        }

        /// <summary>The bytes written so far; the writer starts empty again.</summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Matrix ReadMatrix()
        {
            Matrix value;
            value.M11 = ReadSingle(); value.M12 = ReadSingle(); value.M13 = ReadSingle(); value.M14 = ReadSingle();
            value.M21 = ReadSingle(); value.M22 = ReadSingle(); value.M23 = ReadSingle(); value.M24 = ReadSingle();
            value.M31 = ReadSingle(); value.M32 = ReadSingle(); value.M33 = ReadSingle(); value.M34 = ReadSingle();
            value.M41 = ReadSingle(); value.M42 = ReadSingle(); value.M43 = ReadSingle(); value.M44 = ReadSingle();
            return value;
        }

        /// <summary>Replaces the reader's contents with a received packet, read from its start.</summary>
        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
