/*
 * Declares gear size kinds, where GEARTYPE_MAX equals 7, the number of entries before it. Also
 * declares a parameter struct holding specular and reflection strengths, a list of gear axes and a
 * shadow map bias; the list is null in a default-constructed struct.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Abi_2.Visualizer.Gear.Objects
{
    public enum GEARTYPE
    {
        GEARTYPE_SMALL,
        GEARTYPE_SMALL2,
        GEARTYPE_MIDDLE,
        GEARTYPE_MIDDLE2,
        GEARTYPE_MIDDLE3,
        GEARTYPE_BIG,
        GEARTYPE_STAGE,

        GEARTYPE_MAX,
    }

    /// <summary>
    /// パラメータ
    /// </summary>
    public struct GearParam
    {
        public float SpecularPow;
        public float ReflectPow;

        public List<GearAxis> GearAxiss;

        public float ShadowMapBias;
    }
}
