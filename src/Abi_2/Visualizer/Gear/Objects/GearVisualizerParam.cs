/*
 * Turns a loaded VisualizerParam into the settings of the gear scene: a wire colour, gear material
 * values, a list of gear axes with the gears placed on them, and a list of pendulums. The
 * constructor reads single named values first. SetScene and SetPendulum then each scan every entry
 * of vp.Params and pick out entries by group name. Entries are consumed in list order, so the
 * order of the source parameters matters for the axes. InstanceGearVertex describes per-instance
 * vertex data for the second vertex stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Abi_2_Library.Visualizer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Utility;

namespace Abi_2.Visualizer.Gear.Objects
{
    /// <summary>
    /// Packed to 28 bytes. Position is TEXCOORD1 at offset 0, while Axis and Rotate sit together
    /// from offset 12 and are read as one Vector4 in TEXCOORD2 (axis in xyz, angle in w), both from
    /// stream 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InstanceGearVertex
    {
        public Vector3 Position;
        /// <summary>回転軸</summary>
        public Vector3 Axis;
        /// <summary>回転角</summary>
        public float Rotate;

        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(InstanceGearVertex)); } }
        public static VertexElement[] VertexElements = new VertexElement[]
	    {
		    new VertexElement(1, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1), // 0;位置
		    new VertexElement(1, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2), // 0;回転軸、回転角
	    };
    }

    /// <summary>
    /// 視覚エフェクト設定を格納するためのクラス。
    /// </summary>
    public class GearVisualizerParam
    {
        public int test;
        public Color WhiteColor { get; private set; }
        public GearParam GearParam;
        public PendulumParam PendulumParam;

        public GearVisualizerParam(VisualizerParam vp)
        {
            this.test = vp.GetIntParam("def", "test");
            this.WhiteColor = vp.GetColorParam("def", "wirecol");

            this.GearParam.SpecularPow = vp.GetFloatParam("gear", "spcpow");
            this.GearParam.ReflectPow = vp.GetFloatParam("gear", "refpow");
            this.GearParam.ShadowMapBias = vp.GetFloatParam("gear", "sdwbias");

            this.SetScene(vp);
            this.SetPendulum(vp);
        }

        private void SetPendulum(VisualizerParam vp)
        {
            this.PendulumParam = new PendulumParam();

            this.PendulumParam.PendulumInfos = new List<PendulumParam.PendulumInfo>();
            // Each entry in the "pendulum" group becomes one PendulumInfo, taking position, radius
            // and speed from the entry's vector2, int and float values; with no such entries the
            // list stays empty.
            for (int i = 0; i < vp.Params.Count; i++)
            {
                var param = vp.Params[i];
                if (param.group == "pendulum")
                {
                    PendulumParam.PendulumInfo info = new PendulumParam.PendulumInfo();
                    info.Position = param.vector2_value;
                    info.Radius = param.int_value;
                    info.Speed = param.float_value;
                    this.PendulumParam.PendulumInfos.Add(info);
                }
            }
            
        }

        private void SetScene(VisualizerParam vp)
        {
            // One Random is shared by every GearAxis built in this call.
            Random rand = new Random();

            this.GearParam.GearAxiss = new List<GearAxis>();
            for (int i = 0; i < vp.Params.Count; i++)
            {
                var param = vp.Params[i];
                // Groups starting with "axis" carry a number, for example "axis2" gives axisIndex
                // 2; a bare "axis" or a non-numeric suffix makes Int32.Parse throw.
                if (param.group.IndexOf("axis") == 0)
                {
                    int axisIndex = Int32.Parse(param.group.Substring(4, param.group.Length - 4));
                    // An "axis" entry appends a new GearAxis, and every gear entry finds its axis
                    // by list position. So the "axis" entry of axisN must come earlier in
                    // vp.Params than its gears, and axes must be declared in the order 0, 1, 2 and
                    // so on for the index to match. Arguments not listed here are ignored.
                    switch (param.argument)
                    {
                        case "axis":
                            this.GearParam.GearAxiss.Add(
                                new GearAxis(rand, param.vector3_value, (int)param.point_value.X, (int)param.point_value.Y, (int)param.point_value.X));
                            break;
                        case "small":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_SMALL)); 
                            break;
                        case "small2":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_SMALL2));
                            break;
                        case "middle":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_MIDDLE));
                            break;
                        case "middle2":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_MIDDLE2));
                            break;
                        case "middle3":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_MIDDLE3));
                            break;
                        case "big":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_BIG));
                            break;
                        case "stage":
                            this.GearParam.GearAxiss[axisIndex].Add(new GearPosition(param.int_value, GEARTYPE.GEARTYPE_STAGE));
                            break;
                    }
                }
            }
        }
    }
}
