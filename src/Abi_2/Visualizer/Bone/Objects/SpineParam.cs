/*
 * Settings for the spine visual: switches for spine, twist, movement and blur, twist timing and
 * strength, a high-resolution reflection flag, a next position with a bone blend factor, current
 * and target move speeds with their blend, and reflection and refraction strengths.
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
    public struct SpineParam
    {
        public bool EnableSpine;
        public bool EnableTwist;
        public bool EnableMove;
        public bool EnableBlur;
        public float TwistUpdateTime;
        public float TwistRadianPower;
        public bool HighResoReflect;

        public Vector3 NextPosition;
        public float BoneBlend;

        public float MoveSpeed;
        public float ToMoveSpeed;
        public float MoveSpeedBlend;

        public float ReflectPow;
        public float RefractPow;
        public float RefractRatio;
    }
}
