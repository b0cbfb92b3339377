/*
 * Defines the StringParticle vertex layout and HexaVisualizerParam, which reads the Hexa
 * visualizer's settings from a generic VisualizerParam by group and name. Single values come from
 * the "def" and "bg" groups. The structural rectangles and display strings are collected by
 * scanning every record. All three display flags are set to true here, whatever the input.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;
using Hound.Utility;

using Abi_2.Effects;

namespace Abi_2.Visualizer.Hexa.Objects
{
    public struct StringParticle
    {
        /// <summary>
        /// Sequential struct layout places Position and Scale in the first 16 bytes, which
        /// VertexElements reads as one Vector4 position, so Scale arrives as its fourth component.
        /// </summary>
        public Vector3 Position;
        public float Scale;
        public Vector4 Texcoord0;
        public Vector4 Texcoord1;

        public static int SizeInBytes
        {
            get
            {
                return Marshal.SizeOf(typeof(StringParticle));
            }
        }
        /// <summary>
        /// Texcoord0 is bound at offset 16 as the first texture coordinate, and Texcoord1 at offset
        /// 32 under the Normal usage.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0,  0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 32, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        };
    }

    public class HexaVisualizerParam
    {
        public Color WireColor { get; private set; }
        public float MGFLevel;
        public bool DispHexagons;
        public bool DispStructurals;
        public bool DispStrings;

        public Color FogColor;

        public DefaultParam DefaultParam;
        public BackGroundParam BackGroundParam;
        public StructuralsParam StructuralsParam;
        public StringsParam StringsParam;
        

        public HexaVisualizerParam(Abi_2_Library.Visualizer.VisualizerParam vp)
        {
            WireColor = vp.GetColorParam("def", "wirecol");
            MGFLevel = vp.GetFloatParam("def", "MGFLevel");

            DispHexagons = true;
            DispStructurals = true;
            DispStrings = true;
            // Each channel is an int cast to byte, which in the default unchecked context keeps
            // only the low 8 bits, so 300 becomes 44. Alpha is forced to 255, making the fog
            // colour opaque.
            FogColor.R = (byte)vp.GetIntParam("def", "fogcolr");
            FogColor.G = (byte)vp.GetIntParam("def", "fogcolg");
            FogColor.B = (byte)vp.GetIntParam("def", "fogcolb");
            FogColor.A = 255;
            DefaultParam.FogScale = vp.GetFloatParam("def", "fogscl");
            DefaultParam.BgColor0 = vp.GetColorParam("def", "bgcol0");
            DefaultParam.BgColor1 = vp.GetColorParam("def", "bgcol1");
            DefaultParam.StrColor = vp.GetColorParam("def", "strcol");

            BackGroundParam.Depth = vp.GetFloatParam("bg", "depth");
            // Read channel by channel like the fog colour, with alpha again fixed at 255.
            BackGroundParam.Color.R = (byte)vp.GetIntParam("bg", "bgcolr");
            BackGroundParam.Color.G = (byte)vp.GetIntParam("bg", "bgcolg");
            BackGroundParam.Color.B = (byte)vp.GetIntParam("bg", "bgcolb");
            BackGroundParam.Color.A = 255;

            StructuralsParam.Rects = new List<Rectangle>();
            StructuralsParam.Points = new List<Point>();
            // Only records with group "strct" and argument "rect" count. Each one adds its
            // rectangle and its point together, so Rects[i] and Points[i] always come from the
            // same record; with no match both lists stay empty.
            for (int i = 0; i < vp.Params.Count; i++)
            {
                Abi_2_Library.Visualizer.VisualizerParamRecord rec = vp.Params[i];
                if (rec.group != "strct") continue;
                if (rec.argument == "rect")
                {
                    StructuralsParam.Rects.Add(rec.rect_value);
                    StructuralsParam.Points.Add(rec.point_value);
                }
            }

            StringsParam.DispStrings = new List<string>();
            // Collects the value of every "string" record in group "str", in record order and with
            // duplicates kept.
            for (int i = 0; i < vp.Params.Count; i++)
            {
                Abi_2_Library.Visualizer.VisualizerParamRecord rec = vp.Params[i];
                if (rec.group != "str") continue;
                if (rec.argument == "string")
                {
                    StringsParam.DispStrings.Add(rec.string_value);
                }
            }
        }
    }
}
