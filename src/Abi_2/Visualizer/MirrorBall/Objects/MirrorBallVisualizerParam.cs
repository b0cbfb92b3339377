/*
 * Reads the mirror ball visualizer's settings once from a VisualizerParam into fields. Lighting
 * and look values come from the "def" group, and bloom and cross-filter values come from the
 * "cross" group.
 */
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Visualizer;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    /// <summary>
    /// やわらか球体ビジュアライザのパラメータ
    /// </summary>
    class MirrorBallVisualizerParam
    {
        /// <summary>
        /// Only the constructor can set WireColor. Every other field is public and writable after
        /// construction.
        /// </summary>
        public Color WireColor { get; private set; }
        public float MGFLevel;
        public bool EffectCrossFilter;
        public float CamEyeLength;
        public float ReflectPow;
        public float PatternColor;
        public Color LightColor0;
        public Color LightColor1;
        public Color LightColor2;
        public int BloomNum;
        public int BloomCount;
        public int BloomSampleCount;
        public int CrossFilterSampleCount;
        public float ToneScale;
        public float BloomSampleRangeScale;
        public float ShaftPow;
        public float MinBright;
        public float OriginalBrightScale;


        /// <summary>
        /// Each value is looked up by group and key. What a missing key yields is decided by
        /// VisualizerParam, not here.
        /// </summary>
        public MirrorBallVisualizerParam(VisualizerParam vp)
        {
            WireColor = vp.GetColorParam("def", "wirecol");
            MGFLevel = vp.GetFloatParam("def", "MGFLevel");
            EffectCrossFilter = vp.GetBoolParam("def", "effcross");
            CamEyeLength = vp.GetFloatParam("def", "eyelen");
            ReflectPow = vp.GetFloatParam("def", "refpow");
            PatternColor = vp.GetFloatParam("def", "ptncol");

            LightColor0 = vp.GetColorParam("def", "litcol0");
            LightColor1 = vp.GetColorParam("def", "litcol1");
            LightColor2 = vp.GetColorParam("def", "litcol2");

            // The keys from here on are all read from the "cross" group.
            BloomNum = vp.GetIntParam("cross", "blmnum");
            BloomCount = vp.GetIntParam("cross", "blmcnt");
            BloomSampleCount = vp.GetIntParam("cross", "blsmpcnt");
            CrossFilterSampleCount = vp.GetIntParam("cross", "cfsmpcnt");
            ToneScale = vp.GetFloatParam("cross", "tonescl");
            BloomSampleRangeScale = vp.GetFloatParam("cross", "blsmscl");
            ShaftPow = vp.GetFloatParam("cross", "sftpow");
            MinBright = vp.GetFloatParam("cross", "minbri");
            OriginalBrightScale = vp.GetFloatParam("cross", "orgbri");
        }
    }
}
