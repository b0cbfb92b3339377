// Replacement for Hound's DirectionalLight (in the scene graph namespace, the one all three draw events import): a light written through three effect parameters (direction, diffuse, specular); disabled, the colours read zero.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.SceneGraph
{
    public class DirectionalLight
    {
        readonly EffectParameter directionParam;
        readonly EffectParameter diffuseColorParam;
        readonly EffectParameter specularColorParam;
        Vector3 direction;
        Vector3 diffuseColor;
        Vector3 specularColor;
        bool enabled;

        public DirectionalLight(EffectParameter directionParameter, EffectParameter diffuseColorParameter,
            EffectParameter specularColorParameter)
            : this(directionParameter, diffuseColorParameter, specularColorParameter, null)
        {
        }

        // Copies the values of another light, if given.
        public DirectionalLight(EffectParameter directionParameter, EffectParameter diffuseColorParameter,
            EffectParameter specularColorParameter, DirectionalLight cloneSource)
        {
            directionParam = directionParameter;
            diffuseColorParam = diffuseColorParameter;
            specularColorParam = specularColorParameter;
            if (cloneSource != null)
            {
                direction = cloneSource.direction;
                diffuseColor = cloneSource.diffuseColor;
                specularColor = cloneSource.specularColor;
                enabled = cloneSource.enabled;
            }
            else
            {
                direction = Vector3.Down;
                diffuseColor = Vector3.One;
                specularColor = Vector3.Zero;
            }
            Push();
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                Push();
            }
        }

        public Vector3 Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                directionParam?.SetValue(value);
            }
        }

        public Vector3 DiffuseColor
        {
            get { return diffuseColor; }
            set
            {
                diffuseColor = value;
                if (enabled)
                    diffuseColorParam?.SetValue(value);
            }
        }

        public Vector3 SpecularColor
        {
            get { return specularColor; }
            set
            {
                specularColor = value;
                if (enabled)
                    specularColorParam?.SetValue(value);
            }
        }

        void Push()
        {
            directionParam?.SetValue(direction);
            diffuseColorParam?.SetValue(enabled ? diffuseColor : Vector3.Zero);
            specularColorParam?.SetValue(enabled ? specularColor : Vector3.Zero);
        }
    }
}
