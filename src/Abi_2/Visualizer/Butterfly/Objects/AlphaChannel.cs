/*
 * Keeps a stream of circle animations going in a DrawObjectManager and draws them with transforms
 * and a texture supplied from outside. LoadContent creates the manager and starts a timer. Each
 * Update advances the manager and, whenever the timer ticks, adds one circle at the origin. Draw
 * copies World, View, Projection, CameraDir and Material into the manager before drawing.
 * LoadContent must run before Update, Draw or Dispose, since all three use the manager it creates.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Input;
using Hound.Utility;
using System.Runtime.InteropServices;
using Abi_2_Library.Utility;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// Position sits at byte offset 0, Uv at 12 as texture coordinate 0, and Layer at 20 as texture
    /// coordinate 1, so the field order must stay in step with VertexElements.
    /// </summary>
    public struct AlphaChannelVertex
    {
        public Vector3 Position;
        public Vector2 Uv;
        public float Layer;

        /// <summary>
        /// Measured by marshaling; for these three fields it comes to 24 bytes, which is the last
        /// element's offset of 20 plus its 4 bytes.
        /// </summary>
        public static int SizeInBytes
        {
            get { return Marshal.SizeOf(typeof(AlphaChannelVertex)); }
        }

        // Define the vertex format.
        public static VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3,
                    VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector2,
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(0, 20, VertexElementFormat.Single,
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),

            };

    }


    class AlphaDrawObject : IDisposable
    {
        public void Dispose() { }
    }

    class AlphaChannel : IDisposable
    {
        Game game;
        GraphicsDevice graphicsDevice;
        Random rand;
        ButterflyVisualizerParam visualizerParam;

        DrawObjectManager drawObjectManager;
        Timer addTimer;

        /// <summary>
        /// Setters only; Draw forwards them on every call, so values set between frames take effect
        /// at the next Draw.
        /// </summary>
        public Matrix World { private get; set; }
        public Matrix View { private get; set; }
        public Matrix Projection { private get; set; }

        public Vector3 CameraDir;

        public Texture2D Material { private get; set; }

        public AlphaChannel(Game game, ButterflyVisualizerParam visualizerParam)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;
            this.visualizerParam = visualizerParam;
        }


        public void LoadContent(ContentManager content)
        {           
            rand = new Random();

            drawObjectManager = new DrawObjectManager(game, visualizerParam.AnimeParam, 300);
            drawObjectManager.LoadContent(content);

            addTimer = new Timer(250);
            addTimer.Start();
        }

        public void Dispose() { drawObjectManager.Dispose(); }


        public void Update(GameTime gameTime)
        {
            double elapsedTime = gameTime.ElapsedGameTime.TotalMilliseconds;
            drawObjectManager.Update(gameTime);
            if (addTimer.Tick(gameTime))
            {
                addTimer.ResetOver();
                // Both axes of the size are (NextDouble() / 2 + 0.5) × 12, which lies between 6
                // and 12; a draw of 0.5 gives (0.25 + 0.5) × 12 = 9. rand.Next(0, 3) picks 0, 1 or
                // 2.
                drawObjectManager.Add(ANIMETYPE.Circle, Vector3.Zero, new Vector2((float)rand.NextDouble() / 2f + 0.5f) * 12f, rand.Next(0,3), 0);
            }

        }

        public void Draw(GameTime gameTime)
        {
            drawObjectManager.World = World;
            drawObjectManager.View = View;
            drawObjectManager.Projection = Projection;
            drawObjectManager.CameraDir = CameraDir;
            drawObjectManager.Material = Material;
            drawObjectManager.Draw(gameTime, "AlphaChannel");
        }
    }

}
