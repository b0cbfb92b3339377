using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Abi_2_Library.Media;

#if XBOX360
    using Abi_2_Library.Graphics;
#endif

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    /// <summary>
    /// やわらか球体
    /// </summary>
    class Ball : IDisposable
    {
        /// <summary>コンテントマネージャ</summary>
        ContentManager content;
        GraphicsDevice graphicsDevice;
        PixelManager pixelManager;
        public Matrix World
        {
            get
            {
                return pixelManager.World;
            }
        }
        public Vector3 BasePos
        {
            get
            {
                return pixelManager.BasePos;
            }
            set
            {
                pixelManager.BasePos = value;
            }
        }

        public Ball(Game game, int index, float radius, float pixelSize, MirrorBallVisualizerParam param, Vector3 basePos)
        {
            graphicsDevice = game.GraphicsDevice;
            content = new ContentManager(game.Services, game.Content.RootDirectory);
            pixelManager = new PixelManager(game, index, radius, pixelSize, basePos);
        }

        public void Dispose()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        public void Update(GameTime gameTime, VisualizationData visualizationData)
        {
            pixelManager.Update(gameTime, visualizationData);
        }

        public int SetParticle(Particle[] particle, int particleIdx, Vector3 camLook)
        {
            particleIdx = pixelManager.SetParticle(particle, particleIdx, camLook);
            return particleIdx;
        }
        Rectangle GetScreenRect(Matrix view, Matrix projection, Vector3 eye, Vector3 up)
        {
            Viewport viewport = graphicsDevice.Viewport;

            Vector3 camDir = Vector3.Normalize(pixelManager.BasePos - eye);
            Vector3 camSide = Vector3.Cross(up, camDir);
            up = Vector3.Cross(camDir, camSide);
            Vector3 rb = pixelManager.BasePos + camSide * pixelManager.Radius + up * pixelManager.Radius;
            Vector3 lt = pixelManager.BasePos - camSide * pixelManager.Radius - up * pixelManager.Radius;

            rb = viewport.Project(rb, projection, view, Matrix.Identity);
            lt = viewport.Project(lt, projection, view, Matrix.Identity);

            return new Rectangle((int)rb.X, (int)rb.Y, (int)(lt.X - rb.X), (int)(lt.Y - rb.Y));
        }
        public Rectangle GetCoreScreenRect(Matrix view, Matrix projection, Vector3 eye, Vector3 up)
        {
            float coreScale = 0.5f;

            Rectangle rc = GetScreenRect(view, projection, eye, up);
            Point center = rc.Center;
            float sizeX = coreScale * rc.Width;
            float sizeY = coreScale * rc.Height;
            rc.X = (int)(center.X - sizeX / 2);
            rc.Y = (int)(center.Y - sizeY / 2);
            rc.Width = (int)(sizeX);
            rc.Height = (int)(sizeY);

            rc.X += 2;
            rc.Y += 2;
            return rc;
        }
    }
}
