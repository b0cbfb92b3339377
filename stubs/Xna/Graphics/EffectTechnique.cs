// Stand-in for XNA 3.1 EffectTechnique: a name and its passes (one unless a caller asks for more).
namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection();
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }
}
