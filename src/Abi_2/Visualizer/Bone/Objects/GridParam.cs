/*
 * Holds a grid on/off flag and two direction settings, each pairing a Normal vector with a Length
 * value; the struct only carries values.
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
    public struct GridParam
    {
        public bool GridEnable;

        public Vector3 Normal1;
        public float Length1;

        public Vector3 Normal2;
        public float Length2;
    }
}
