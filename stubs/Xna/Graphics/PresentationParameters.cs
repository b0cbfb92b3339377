// Stand-in for XNA 3.1 PresentationParameters: holds the back buffer settings.
namespace Microsoft.Xna.Framework.Graphics
{
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; } = SurfaceFormat.Color;
        public bool EnableAutoDepthStencil { get; set; } = true;
        public DepthFormat AutoDepthStencilFormat { get; set; } = DepthFormat.Depth24Stencil8;
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public bool IsFullScreen { get; set; }
    }
}
