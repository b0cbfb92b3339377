/*
 * Wraps a point light's position and diffuse colour shader parameters. The colour is cached, so
 * disabling writes zero to the shader and re-enabling restores the cached colour. Position reads
 * and writes go straight to the parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Stage
{
    public class PointLight
    {
        private Vector4 cachedDiffuseColor;
        private EffectParameter diffuseColorParam;
        private EffectParameter positionParam; 
        private bool enabled;

        public Vector4 DiffuseColor
        {
            get
            {
                return cachedDiffuseColor;
            }

            set
            {
                // While the light is disabled, the colour is only cached and the shader value is
                // left untouched until Enabled becomes true.
                if (enabled)
                {
                    diffuseColorParam.SetValue(value);
                }

                cachedDiffuseColor = value;
            }
        }

        public Vector4 Position
        {
            get
            {
                return positionParam.GetValueVector4();
            }

            set
            {
                positionParam.SetValue(value);
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                // Only a change writes to the shader; a new light starts disabled, so setting
                // Enabled to false first does nothing.
                if (enabled != value)
                {
                    enabled = value;

                    if (enabled)
                    {
                        diffuseColorParam.SetValue(cachedDiffuseColor);
                    }
                    else
                    {
                        diffuseColorParam.SetValue(Vector4.Zero);
                    }
                }
            }
        }

        public PointLight(EffectParameter position, EffectParameter diffuseColor)
        {
            positionParam = position;
            diffuseColorParam = diffuseColor;
        }

        /// <summary>
        /// Copies the state and colour; the colour reaches the shader only when the light is enabled.
        /// The position is not copied.
        /// </summary>
        public void Copy(PointLight from)
        {
            enabled = from.enabled;
            cachedDiffuseColor = from.cachedDiffuseColor;
            diffuseColorParam.SetValue(enabled ? cachedDiffuseColor : Vector4.Zero);
        }

    }
}
