/*
 * Holds the bone visualizer's settings. Only the wire colour, the MGF level and the amber
 * background scale are read from the VisualizerParam passed in; every other value is a fixed
 * constant set in the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Visualizer;

namespace Abi_2.Visualizer.Bone.Objects
{
    public class BoneVisualizerParam
    {
        public Color WireColor;
        public float MGFLevel;
        public int LineCount;
        public int LineSphereCount;
        public int SpiralLineCount;
        public int SpiralLineSphereCount;
        public int SpiralSphereCount;
        public float SpiralBetween;
        public float SpiralSphereScale;
        public float SpiralSphereRadius;
        public GridParam GridParam;
        public AmberParam AmberParam;
        public SpineParam SpineParam;

        public BoneVisualizerParam( VisualizerParam vp )
        {
            // These two values are read from the "def" section; the background scale further down
            // comes from the "amber" section.
            this.WireColor = vp.GetColorParam("def", "wirecol");
            this.MGFLevel = vp.GetFloatParam("def", "MGFLevel");

            LineCount = 3;
            LineSphereCount = 40;
            SpiralLineCount = 3;
            SpiralLineSphereCount = 40;
            // Computed once from the two spiral counts: 3 lines × 40 spheres gives 120. Later
            // changes to either count do not update it.
            SpiralSphereCount = SpiralLineCount * SpiralLineSphereCount;
            SpiralBetween = 0.5f;
            SpiralSphereScale = 2;
            SpiralSphereRadius = 2;


            //	格子縞スループリミティブパラメータ
            GridParam.GridEnable = true;
            GridParam.Normal1 = new Vector3(0.96f, -0.88f, -0.348f);
            GridParam.Length1 = 1;
            GridParam.Normal2 = new Vector3(0.78f, 0.88f, -6.82f);
            GridParam.Length2 = 1.0f;

            //	アンバーパラメータ
            AmberParam.Effect = true;
            AmberParam.Zoom = 0.75f;
            AmberParam.ReflectPow = 0.1f;
            AmberParam.RefractPow = 0.6f;
            AmberParam.RefractRatio = 0.95f;
            AmberParam.HighLevelSampling = true;
            AmberParam.WaveEnable = true;
            AmberParam.HighResoReflect = false;
            // The only amber value taken from the input; BackGround passes it to its shader on
            // each Draw.
            AmberParam.BgScale = vp.GetFloatParam("amber", "bgscl");

            //	スパインパラメータ
            SpineParam.EnableSpine = true;
            SpineParam.EnableTwist = true;
            SpineParam.EnableMove = true;
            SpineParam.EnableBlur = true;
            SpineParam.TwistUpdateTime = 100;
            SpineParam.TwistRadianPower = 300;
            SpineParam.HighResoReflect = false;
            SpineParam.NextPosition = new Vector3(0, 0, 0);
            SpineParam.BoneBlend = 0.2f;
            SpineParam.MoveSpeed = 0.2f;
            SpineParam.ToMoveSpeed = 0.2f;
            SpineParam.MoveSpeedBlend = 0.25f;
            SpineParam.ReflectPow = 0.5f;
            SpineParam.RefractPow = 1.0f;
            SpineParam.RefractRatio = 0.66f;
        }
    }
}
