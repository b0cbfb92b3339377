/*
 * Reads the laser colours and MGFLevel from the "def" section once, at construction; afterwards
 * WireColor is read-only, while the other fields stay publicly writable.
 */
using Abi_2_Library.Visualizer;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Laser.Objects
{
	class LaserVisualizerParam
	{
		public Color WireColor { get; private set; }
		public float MGFLevel;
		public Color BgColor;
		public Color LaserColor0;
		public Color LaserColor1;
		public Color LaserColor2;

		public LaserVisualizerParam(VisualizerParam vp)
		{
			WireColor = vp.GetColorParam("def", "wirecol");
			MGFLevel = vp.GetFloatParam("def", "MGFLevel");
			BgColor = vp.GetColorParam("def", "bgcol");
			LaserColor0 = vp.GetColorParam("def", "lasercol0");
			LaserColor1 = vp.GetColorParam("def", "lasercol1");
			LaserColor2 = vp.GetColorParam("def", "lasercol2");
		}
	}
}
