// Stand-in for XNA 3.1 EffectParameterCollection: a parameter is made the first time its name is looked up.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> byName = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection() { }

        public EffectParameter this[string name]
        {
            get
            {
                if (!byName.TryGetValue(name, out EffectParameter parameter))
                {
                    parameter = new EffectParameter(name);
                    byName.Add(name, parameter);
                }
                return parameter;
            }
        }
    }
}
