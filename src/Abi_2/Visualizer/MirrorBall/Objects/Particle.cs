/*
 * A per-particle vertex for the mirror-ball visualizer. Sequential layout keeps the 48-byte struct
 * aligned with VertexElements: position at 0 and normal at 12. Scale, MirrorBallIdx and RotAxisRad
 * are read as one Vector3 TEXCOORD0 at 24, and Rotate, SampleU and SampleV as TEXCOORD1 at 36.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Particle
	{
		public Vector3 Position;
		public Vector3 Normal;
		public float Scale;
		public float MirrorBallIdx;
		public float RotAxisRad;
		public float Rotate;
        public float SampleU;
        public float SampleV;

		static public int SizeInBytes { get { return Marshal.SizeOf(typeof(Particle)); } }
		/// <summary>
		/// The offsets must follow the field order; adding or reordering a field shifts every later
		/// offset.
		/// </summary>
		static public VertexElement[] VertexElements =
		{
			new VertexElement(0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
			new VertexElement(0, 24, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(0, 36, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
		};
	}
}
