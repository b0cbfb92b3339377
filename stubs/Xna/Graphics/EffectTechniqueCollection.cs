// Stand-in for XNA 3.1 EffectTechniqueCollection: a technique is made the first time its name is looked up.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> byName = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection() { }

        // The technique made first (XNA's technique 0), or null while none is made.
        internal EffectTechnique First { get; private set; }

        public EffectTechnique this[string name]
        {
            get
            {
                if (!byName.TryGetValue(name, out EffectTechnique technique))
                {
                    technique = new EffectTechnique(name);
                    byName.Add(name, technique);
                    if (First == null)
                        First = technique;
                }
                return technique;
            }
        }
    }
}
