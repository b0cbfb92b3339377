/*
 * Abstract base for audio visualizers. Initialize requires a MediaPlayer registered in game
 * services and allocates one VisualizationData buffer and one StateBlock. Each frame the sealed
 * Update refills that buffer from the player and passes it to the subclass's Update overload. The
 * sealed Draw captures device state, calls the subclass's Draw overload with the same buffer, and
 * reapplies the captured state so render-state changes made by the subclass don't carry over.
 * Initialize must run before either, since both use the objects it creates.
 */
using System;
using Hound.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Media;

namespace Abi_2.Stage
{
    public abstract class Visualizer : HierarchicalDrawableComponent
    {
        public enum VisualizerType
        {
            Corocoro, Bone, Hexa, MirrorBall, Butterfly, Laser, Gear,
            Max,
            /// <summary>
            /// Unknown shares Max's value, so it sits one past the last real type.
            /// </summary>
            Unknown = Max,
        };

        /// <summary>
        /// Factory signature that visualizers expose, as HexaVisualizer.CreateVisualizer does.
        /// </summary>
        public delegate Visualizer CreateFunction(Game game);

        VisualizationData visualizationdata;
        StateBlock stateBlock;

        public abstract Color WireColor { get; }
        public abstract float MgfLevel { get; }
        public MediaPlayer MediaPlayer { get; private set; }

        public Visualizer(Game game) : base(game)
        {
        }

        public abstract void Update(GameTime gameTime, VisualizationData visualizationdata);
        public abstract void Draw(GameTime gameTime, VisualizationData visualizationdata);

        public override void Initialize()
        {
            MediaPlayer = Game.Services.GetService(typeof(MediaPlayer)) as MediaPlayer;

            if (MediaPlayer == null)
            {
                throw new InvalidOperationException("MediaPlayerがサービスに登録されていません。");
            }

            visualizationdata = new VisualizationData();
            stateBlock = new StateBlock(Game.GraphicsDevice);

            base.Initialize();
        }

        public sealed override void Update(GameTime gameTime)
        {
            MediaPlayer.GetVisualizationData(visualizationdata);

            Update(gameTime, visualizationdata);

            base.Update(gameTime);
        }

        public sealed override void Draw(GameTime gameTime)
        {
            stateBlock.Capture();

            Draw(gameTime, visualizationdata);

            stateBlock.Apply();

            base.Draw(gameTime);
        }
    }
}
