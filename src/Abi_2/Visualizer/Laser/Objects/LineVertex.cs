/*
 * Defines the vertex layout for laser lines; the field order and the VertexElements offsets must
 * stay in step. Position occupies bytes 0–11, Color0 bytes 12–15 and Color1 bytes 16–31. The
 * Vector3 element at offset 32 spans Length, dummy and Alpha as TEXCOORD1, and LineNormal at
 * offset 44 is TEXCOORD2, giving 56 bytes in total.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Laser.Objects
{
    /// <summary>
    /// ライン頂点
    /// </summary>
    public struct LineVertex
    {
        /// <summary>座標</summary>
        public Vector3 Position;

        /// <summary>色</summary>
        public Color Color0;

        /// <summary>拡張色</summary>
        public Vector4 Color1;

        /// <summary>長さ</summary>
        public float Length;

        /// <summary>未使用</summary>
        public float dummy;

        /// <summary>α値</summary>
        public float Alpha;

        /// <summary>法線</summary>
        public Vector3 LineNormal;

        /// <summary>頂点サイズ</summary>
        public static int SizeInBytes
        {
            // Marshal.SizeOf measures the laid-out struct, which is 56 bytes for these fields. It
            // changes automatically if fields are added.
            get { return Marshal.SizeOf(typeof(LineVertex)); }
        }

        /// <summary>頂点要素</summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
        };
    }
}
