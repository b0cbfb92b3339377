/*
 * Per-instance placement for a spine model: a position together with up and front vectors.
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
    /// <summary>
    /// モデル
    /// </summary>
    public struct InstanceSpineObject
    {
        public Vector3 Position;
        public Vector3 Up;
        public Vector3 Front;
    }
}
