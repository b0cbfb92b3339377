using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// パラメータ その1
    /// </summary>
    public struct DefaultParam
    {
        /// <summary>
        /// The lists in these structs are reference types and are shared when a struct is copied.
        /// </summary>
        public float FogScale;

        public Color BgColor0;
        public Color BgColor1;
        public Color StrColor;
    }

    /// <summary>
    /// パラメータ その2
    /// </summary>
    public struct StringsParam
    {
        public List<string> DispStrings;
    }

    /// <summary>
    /// パラメータ その3
    /// </summary>
    public struct StructuralsParam
    {
        public List<Rectangle> Rects;
        public List<Point> Points;
    }

    /// <summary>
    /// パラメータ その4
    /// </summary>
    public struct BackGroundParam
    {
        public float Depth;
        public Color Color;
    }
}
