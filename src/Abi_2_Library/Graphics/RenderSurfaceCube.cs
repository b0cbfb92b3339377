using System;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// A cube drawing surface: Begin(face) makes one face the device's render target 0, End puts the
    /// previous one back; GetTexture gives the cube.
    /// </summary>
    public class RenderSurfaceCube : IDisposable
    {
        readonly GraphicsDevice device;
        TextureCube texture;
        // The XNA stand-in has no cube render target: each face is drawn on a square target of the cube's size.
        RenderTarget2D face;
        DepthStencilBuffer depth;
        RenderTarget2D previousTarget;
        DepthStencilBuffer previousDepth;
        bool begun;

        public RenderSurfaceCube(GraphicsDevice graphicsDevice, int size)
            : this(graphicsDevice, size, SurfaceFormat.Color, DeviceDepthFormat(graphicsDevice))
        {
        }

        public RenderSurfaceCube(GraphicsDevice graphicsDevice, int size, SurfaceFormat format, DepthFormat depthFormat)
            : this(graphicsDevice, size, format, depthFormat, 1)
        {
        }

        /// <param name="depthFormat">DepthFormat.Unknown: no depth buffer of its own.</param>
        /// <param name="levelCount">Mip levels of the cube (0 = a full chain).</param>
        public RenderSurfaceCube(GraphicsDevice graphicsDevice, int size, SurfaceFormat format, DepthFormat depthFormat, int levelCount)
        {
            device = graphicsDevice;
            Size = size;
            texture = new TextureCube(graphicsDevice, size, levelCount, TextureUsage.None, format);
            texture.Name = "RenderSurfaceCube";
            face = new RenderTarget2D(graphicsDevice, size, size, 1, format);
            face.Name = "RenderSurfaceCube";
            if (depthFormat != DepthFormat.Unknown)
                depth = new DepthStencilBuffer(graphicsDevice, size, size, depthFormat);
        }

        public int Size { get; private set; }

        static DepthFormat DeviceDepthFormat(GraphicsDevice graphicsDevice)
        {
            return graphicsDevice.DepthStencilBuffer == null ? DepthFormat.Depth24Stencil8 : graphicsDevice.DepthStencilBuffer.Format;
        }

        /// <summary>The face being drawn, from Begin to End.</summary>
        public CubeMapFace CurrentFace { get; private set; }

        public void Begin(CubeMapFace cubeMapFace)
        {
            if (!begun)
            {
                previousTarget = device.GetRenderTarget(0) as RenderTarget2D;
                previousDepth = device.DepthStencilBuffer;
            }
            CurrentFace = cubeMapFace;
            device.SetRenderTarget(0, face);
            if (depth != null)
                device.DepthStencilBuffer = depth;
            begun = true;
        }

        public void End()
        {
            if (!begun)
                return;
            device.SetRenderTarget(0, previousTarget);
            device.DepthStencilBuffer = previousDepth;
            previousTarget = null;
            previousDepth = null;
            begun = false;
        }

        public TextureCube GetTexture()
        {
            return texture;
        }

        public void Dispose()
        {
            if (texture != null)
                texture.Dispose();
            if (face != null)
                face.Dispose();
            if (depth != null)
                depth.Dispose();
            texture = null;
            face = null;
            depth = null;
        }
    }
}
