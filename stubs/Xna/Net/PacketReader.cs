// Stand-in for XNA 3.1 PacketReader: a BinaryReader over the last packet that
// LocalNetworkGamer.ReceiveData put in it, with the XNA math types.
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : this(0)
        {
        }

        public PacketReader(int capacity)
            : base(new MemoryStream(capacity))
        {
        }

        private MemoryStream Stream { get { return (MemoryStream)BaseStream; } }

        public int Length { get { return (int)Stream.Length; } }

        public int Position
        {
            get { return (int)Stream.Position; }
            set { Stream.Position = value; }
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Vector4 ReadVector4()
        {
            return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Matrix ReadMatrix()
        {
            Matrix m = new Matrix();
            m.M11 = ReadSingle(); m.M12 = ReadSingle(); m.M13 = ReadSingle(); m.M14 = ReadSingle();
            m.M21 = ReadSingle(); m.M22 = ReadSingle(); m.M23 = ReadSingle(); m.M24 = ReadSingle();
            m.M31 = ReadSingle(); m.M32 = ReadSingle(); m.M33 = ReadSingle(); m.M34 = ReadSingle();
            m.M41 = ReadSingle(); m.M42 = ReadSingle(); m.M43 = ReadSingle(); m.M44 = ReadSingle();
            return m;
        }

        public Color ReadColor()
        {
            Color c = new Color();
            c.PackedValue = ReadUInt32();
            return c;
        }

        // Replaces the content with one packet and reads it from the start.
        internal void SetData(byte[] data)
        {
            Stream.SetLength(0);
            Stream.Write(data, 0, data.Length);
            Stream.Position = 0;
        }
    }
}
