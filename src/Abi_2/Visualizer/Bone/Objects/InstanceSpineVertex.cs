/*
 * Per-instance vertex layout for hardware instancing: a Vector3 position padded with one float so
 * the struct matches the single Vector4 element read from stream 1 as texture coordinate 1.
 */
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Bone.Objects
{
    public struct InstanceSpineVertex
    {
        public Vector3 Position;
        public float Reserve;

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(InstanceSpineVertex)); } }
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(1, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
        };
    }
}
