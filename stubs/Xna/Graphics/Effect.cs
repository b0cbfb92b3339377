// Stand-in for XNA 3.1 Effect: a blank effect named after its asset; parameters and techniques are made on first lookup by name; draws nothing.
namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        EffectTechnique currentTechnique;

        internal Effect(GraphicsDevice graphicsDevice, string name)
        {
            GraphicsDevice = graphicsDevice;
            Name = name;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }

        // As in XNA the first technique is current until another is set; a blank effect makes one named "Default".
        public EffectTechnique CurrentTechnique
        {
            get
            {
                if (currentTechnique == null)
                    currentTechnique = Techniques.First ?? Techniques["Default"];
                return currentTechnique;
            }
            set { currentTechnique = value; }
        }

        public void Begin() { ScreenLog.EffectBegun(this); }

        public void Begin(SaveStateMode saveStateMode) { ScreenLog.EffectBegun(this); }

        public void End() { ScreenLog.EffectEnded(this); }

        public void CommitChanges() { }
    }
}
