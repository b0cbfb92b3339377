// Stand-in for XNA 3.1 GraphicsDevice: holds what is set on it; its draw calls draw nothing and are recorded in ScreenLog.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : IDisposable
    {
        readonly RenderTarget[] renderTargets = new RenderTarget[4];
        Viewport viewport;

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            PresentationParameters = new PresentationParameters
            {
                BackBufferWidth = backBufferWidth,
                BackBufferHeight = backBufferHeight
            };
            viewport = new Viewport { Width = backBufferWidth, Height = backBufferHeight, MaxDepth = 1f };
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
            DepthStencilBuffer = new DepthStencilBuffer(this, backBufferWidth, backBufferHeight, DepthFormat.Depth24Stencil8);
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public bool IsDisposed { get; private set; }

        public Viewport Viewport
        {
            get { return viewport; }
            set { viewport = value; }
        }

        /// <summary>
        /// Neither Clear overload changes anything here, whereas XNA fills the current render
        /// target with the color, and the second overload also fills the depth and stencil buffers
        /// as its options say.
        /// </summary>
        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }

        // Setting a target makes the viewport its size, as XNA does; null goes back to the back buffer.
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex == 0 && renderTargets[0] != renderTarget)
            {
                if (renderTargets[0] is RenderTarget2D previous)
                    previous.Resolve();
                if (renderTarget != null)
                    renderTarget.Drawn.Clear();
                ScreenLog.Target = renderTarget;
            }
            renderTargets[renderTargetIndex] = renderTarget;
            if (renderTargetIndex != 0)
                return;
            if (renderTarget != null)
                viewport = new Viewport { Width = renderTarget.Width, Height = renderTarget.Height, MaxDepth = 1f };
            else
                viewport = new Viewport
                {
                    Width = PresentationParameters.BackBufferWidth,
                    Height = PresentationParameters.BackBufferHeight,
                    MaxDepth = 1f
                };
        }

        public RenderTarget GetRenderTarget(int renderTargetIndex) { return renderTargets[renderTargetIndex]; }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            ScreenLog.RecordDraw(primitiveCount);
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
            ScreenLog.RecordDraw(primitiveCount);
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int primitiveCount) where T : struct
        {
            ScreenLog.RecordDraw(primitiveCount);
        }

        /// <summary>
        /// Present shows nothing here, whereas XNA puts the back buffer on screen.
        /// </summary>
        public void Present() { }

        /// <summary>
        /// Dispose only sets the flag here, whereas XNA also releases the device.
        /// </summary>
        public void Dispose() { IsDisposed = true; }
    }
}
