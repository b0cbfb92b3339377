using System;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// A drawing surface: a render target (with its own depth buffer) that Begin makes the device's render
    /// target 0 and End puts back.
    /// </summary>
    public class RenderSurface : IDisposable
    {
        readonly GraphicsDevice device;
        RenderTarget2D target;
        DepthStencilBuffer depth;
        RenderTarget2D previousTarget;
        DepthStencilBuffer previousDepth;
        bool begun;

        public RenderSurface(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, SurfaceFormat.Color)
        {
        }

        public RenderSurface(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format)
            : this(graphicsDevice, width, height, format, DeviceDepthFormat(graphicsDevice))
        {
        }

        public RenderSurface(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format, DepthFormat depthFormat)
            : this(graphicsDevice, width, height, format, depthFormat, 1)
        {
        }

        /// <param name="depthFormat">DepthFormat.Unknown: no depth buffer of its own (the device's stays).</param>
        /// <param name="levelCount">Mip levels of the target (0 = a full chain).</param>
        public RenderSurface(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format, DepthFormat depthFormat, int levelCount)
        {
            device = graphicsDevice;
            Width = width;
            Height = height;
            target = new RenderTarget2D(graphicsDevice, width, height, levelCount, format);
            target.Name = "RenderSurface";
            if (depthFormat != DepthFormat.Unknown)
                depth = new DepthStencilBuffer(graphicsDevice, width, height, depthFormat);
        }

        // The format of the device's depth buffer (the usual one when it has none set).
        static DepthFormat DeviceDepthFormat(GraphicsDevice graphicsDevice)
        {
            return graphicsDevice.DepthStencilBuffer == null ? DepthFormat.Depth24Stencil8 : graphicsDevice.DepthStencilBuffer.Format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Begin()
        {
            Begin(false);
        }

        /// <summary>Makes this surface the device's render target 0, clearing it first when asked.</summary>
        public void Begin(bool clear)
        {
            previousTarget = device.GetRenderTarget(0) as RenderTarget2D;
            previousDepth = device.DepthStencilBuffer;
            device.SetRenderTarget(0, target);
            if (depth != null)
                device.DepthStencilBuffer = depth;
            begun = true;
            if (clear)
                device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.TransparentBlack, 1f, 0);
        }

        public void End()
        {
            End(false);
        }

        /// <summary>Puts back the render target and depth buffer the device had at Begin.</summary>
        public void End(bool restore)
        {
            if (!begun)
                return;
            device.SetRenderTarget(0, previousTarget);
            device.DepthStencilBuffer = previousDepth;
            previousTarget = null;
            previousDepth = null;
            begun = false;
        }

        public Texture2D GetTexture()
        {
            return target.GetTexture();
        }

        public void Dispose()
        {
            if (target != null)
                target.Dispose();
            if (depth != null)
                depth.Dispose();
            target = null;
            depth = null;
        }
    }
}
