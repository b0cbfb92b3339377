/*
 * Carries amber effect settings: an Effect switch, zoom, reflection and refraction strengths with
 * a refraction ratio, three quality flags, and a background scale.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Abi_2.Visualizer.Bone.Objects
{
    public struct AmberParam
    {
        public bool Effect;

        public float Zoom;
        public float ReflectPow;
        public float RefractPow;
        public float RefractRatio;

        public bool HighLevelSampling;
        public bool WaveEnable;
        public bool HighResoReflect;

        public float BgScale;
    }
}
