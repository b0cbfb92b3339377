// Stand-in for XNA 3.1 RenderState: holds the states the game sets; nothing is rendered.
namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderState
    {
        internal RenderState() { }

        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public bool AlphaTestEnable { get; set; }
        public bool DepthBufferEnable { get; set; } = true;
        public bool DepthBufferWriteEnable { get; set; } = true;
        public CompareFunction DepthBufferFunction { get; set; } = CompareFunction.LessEqual;
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public FillMode FillMode { get; set; } = FillMode.Solid;
        public bool PointSpriteEnable { get; set; }
    }
}
