/*
 * Animates spheres arranged in lines that form a spiral by overriding the base class's per-sphere
 * hooks, which receive a line number and a position along that line. Motion state that the base
 * object does not hold lives in the parallel ObjectParams array. InitializeObject seeds each
 * sphere's starting offset, angle, spin speed, radius and size. UpdateObject then slides each
 * sphere along the up axis, wraps it inside a band and spins it. Update rebuilds the camera after
 * the base update has run.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

#region
using Abi_2_Library.Media;
using Hound.Utility;
using Hound;
#endregion

namespace Abi_2.Visualizer.Bone.Objects
{
    public class InstanceSpiralMain : InstanceSpiralBase
    {
        /// <summary>
        /// One entry per sphere at index line * LineSphereCount + lineSphere, sized from
        /// SphereCount in the constructor.
        /// </summary>
        private InstanceSpiralMainObjectParam[] ObjectParams;
        private BoneVisualizerParam visualizerParam;

        private Random rnd = new Random();
        
        public InstanceSpiralMain(
            Game game,
            ContentManager content,
            BoneVisualizerParam visualizerParam,
            int lineCount,
            int lineSphereCount,
            string model)
            : base(game, content, lineCount, lineSphereCount, model)
        {
            this.visualizerParam = visualizerParam;
            ObjectParams = new InstanceSpiralMainObjectParam[this.SphereCount];
            ResetObject();
        }
        protected override void InitializeObject(ref InstanceSpiralObject obj, int line, int lineSphere)
        {
            int idx = line * LineSphereCount + lineSphere;

            // Centres the starting offsets on zero: with LineSphereCount 10, lineSphere 0 starts
            // at -5 and lineSphere 9 starts at 4.
            float len = 1.0f * (lineSphere - (float)(LineSphereCount / 2.0f));
            float val2 = 1.0f;

            ObjectParams[idx].MoveValue = len;
            // Added once per UpdateObject call, so the slide follows the frame count rather than
            // elapsed time.
            ObjectParams[idx].MoveVelocity = (1.0f * val2) * 0.075f;

            float rd = ((float)rnd.NextDouble() * (float)(Math.PI * 2.0f));
            ObjectParams[idx].Velocity = (new Vector3((float)Math.Cos(rd), (float)Math.Sin(rd), 0)) * 3.0f;

            obj.RotateAxis = Vector3.Up;
            obj.Rotation = MathHelper.ToRadians((360.0f * line) / LineCount + (720.0f * lineSphere) / LineSphereCount);

            // Pi radians, which is half a turn per second, because UpdateObject scales it by
            // elapsed seconds.
            ObjectParams[idx].RotationSpeed = (1.0f * val2) * ((float)Math.PI * 2.0f) * 0.5f;
            ObjectParams[idx].RadiusRot = 0.0f;
            ObjectParams[idx].RadiusRotValue = (float)rnd.NextDouble();
            ObjectParams[idx].RadiusRotSpeed = (float)rnd.NextDouble() * ((float)Math.PI * 2.0f);

            obj.Radius = 2.0f + (0.5f * line);
            obj.Scale = (float)rnd.NextDouble() * 2.0f;
        }
        private void ResetObject()
        {
            this.SpiralEnable = true;
            this.BasePos = new Vector3(0);
        }
        protected override void UpdateObject(GameTime gameTime, ref InstanceSpiralObject obj, int line, int lineSphere)
        {
            int idx = line * LineSphereCount + lineSphere;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            ObjectParams[idx].MoveValue += ObjectParams[idx].MoveVelocity;
            // Keeps the offset within plus or minus half of SpiralBetween * SpiralLineSphereCount:
            // with 1.0 and 10 the band is -5 to 5, so 5.05 becomes -4.95.
            if (ObjectParams[idx].MoveValue > (visualizerParam.SpiralBetween * visualizerParam.SpiralLineSphereCount) / 2.0f)
            {
                ObjectParams[idx].MoveValue += -visualizerParam.SpiralBetween * visualizerParam.SpiralLineSphereCount;
            }
            else if (ObjectParams[idx].MoveValue < -(visualizerParam.SpiralBetween * visualizerParam.SpiralLineSphereCount) / 2.0f)
            {
                ObjectParams[idx].MoveValue += visualizerParam.SpiralBetween * visualizerParam.SpiralLineSphereCount;
            }

            // RotateAxis is Vector3.Up, so the offset moves the sphere along Y only.
            obj.Position = obj.RotateAxis * ObjectParams[idx].MoveValue;
            obj.Rotation += (ObjectParams[idx].RotationSpeed * elapsed);
        }
        public override void InitializeObjects()
        {
            base.InitializeObjects();
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        public override void Update(GameTime gameTime, VisualizationData visualizationData)
        {
            base.Update(gameTime, visualizationData);

            float aspectRatio = this.Game.GraphicsDevice.Viewport.AspectRatio;

            // Camera starts 50 units out on Z, is moved by CameraPositionMatrix, and looks at the
            // origin with a 30 degree field of view.
            this.CameraPosition = Vector3.Transform(new Vector3(0, 0, 50.0f), CameraPositionMatrix);
            this.View = Matrix.CreateLookAt(this.CameraPosition, Vector3.Zero, Vector3.Up);
            this.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(30), aspectRatio, 1, 1000);

        }
        public override void Draw(GameTime gameTime, VisualizationData visualizationData)
        {
            base.Draw(gameTime, visualizationData);
        }
    }
}
