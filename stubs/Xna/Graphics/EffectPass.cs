// Stand-in for XNA 3.1 EffectPass and EffectPassCollection: Begin/End do nothing.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectPass
    {
        internal EffectPass(string name) { Name = name; }

        public string Name { get; private set; }

        public void Begin() { }
        public void End() { }
    }

    // A technique starts with one pass; indexing a pass past the end makes the passes up to it
    // (a caller that picks pass 1 of a two-pass technique gets one).
    public class EffectPassCollection
    {
        readonly List<EffectPass> passes = new List<EffectPass> { new EffectPass("P0") };

        internal EffectPassCollection() { }

        public int Count { get { return passes.Count; } }

        public EffectPass this[int index]
        {
            get
            {
                while (index >= passes.Count)
                    passes.Add(new EffectPass("P" + passes.Count));
                return passes[index];
            }
        }
    }
}
