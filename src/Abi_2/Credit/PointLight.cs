/*
 * Wraps two shader effect parameters as a point light that can be switched off without losing its
 * colour. The colour lives in a cached field. While the light is disabled, the colour parameter
 * holds zero, and enabling it pushes the cached colour back to the shader. Position has no cache
 * and is read and written directly on its parameter.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Credit
{
  public class PointLight
  {
    public Vector4 DiffuseColor
    {
      get => this.cachedDiffuseColor;
      set
      {
        // While disabled, only the cache changes, so the shader keeps zero until Enabled becomes
        // true.
        if (this.enabled)
        {
          this.diffuseColorParam.SetValue(value);
        }
        this.cachedDiffuseColor = value;
      }
    }
    
    public Vector4 Position
    {
      get => this.positionParam.GetValueVector4();
      set => this.positionParam.SetValue(value);
    }
    
    public bool Enabled
    {
      get => this.enabled;
      set
      {
        // Assigning the current value does nothing, so the parameter is not rewritten.
        if (this.enabled != value)
        {
          this.enabled = value;
          if (this.enabled)
          {
            this.diffuseColorParam.SetValue(this.cachedDiffuseColor);
            return;
          }
          this.diffuseColorParam.SetValue(Vector4.Zero);
        }
      }
    }
    
    public PointLight(EffectParameter position, EffectParameter diffuseColor)
    {
      this.positionParam = position;
      this.diffuseColorParam = diffuseColor;
    }

    /// <summary>
    /// Copies enable state and colour but not position; the colour reaches the shader only when the
    /// copied light is enabled.
    /// </summary>
    public void Copy(PointLight from)
    {
      this.enabled = from.enabled;
      this.cachedDiffuseColor = from.cachedDiffuseColor;
      this.diffuseColorParam.SetValue(this.enabled ? this.cachedDiffuseColor : Vector4.Zero);
    }

    /// <summary>
    /// Last colour assigned; Enabled restores it when the light is switched back on.
    /// </summary>
    private Vector4 cachedDiffuseColor;
    private EffectParameter diffuseColorParam;
    private EffectParameter positionParam;
    private bool enabled;
  }
}
