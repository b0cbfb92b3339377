/*
 * Animates and draws a chain of 32 bone matrices as one instanced mesh, driven by visualization
 * samples. Each frame Update first advances timers that turn the samples into targets (heading
 * point, move speed, twist angle, sway amplitude). UpdateRootTransform then turns and moves the
 * root matrix toward those targets. Every other bone blends part way toward its parent-relative
 * pose, so the chain trails behind its head. The disp flag set at the end of Update feeds the next
 * frame's timers and turn rate. InitializeObject sets the starting chain and timer values, and
 * Draw uploads the bone matrices to the shader.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using Hound.Utility;

using Abi_2_Library.Media;
using Abi_2_Library.Visualizer;
using Abi_2_Library.InstancedModelProcessor;

namespace Abi_2.Visualizer.Bone.Objects
{
    public class Spine : IDisposable
    {
        /// <summary>
        /// Number of instances and of bones; it sizes the instance buffer and each per-bone array,
        /// and the whole nowBones array goes to the shader as Bones.
        /// </summary>
        const int InstanceNum = 32;

        Game game;
        GraphicsDevice graphicsDevice;

        BoneVisualizerParam visualizerParam;

        InstancedModel model;

        public Vector3 cameraPosition;
        /// <summary>
        /// Update places the eye at (0,0,50) transformed by this matrix, looking at the origin.
        /// </summary>
        public Matrix CameraPositionMatrix { get; set; }

        Matrix world;
        Matrix view;
        Matrix projection;

        WritableVertexBuffer vertexBuffer;
        InstanceSpineObject[] objects;
        InstanceSpineVertex[] vertices;
        Random random = new Random();

        Matrix[] baseBones;
        /// <summary>
        /// Local offset of each bone from its parent: identity for bone 0 and a 2-unit step down Y
        /// for the rest.
        /// </summary>
        Matrix[] boneTransform;
        /// <summary>
        /// Pose of the chain's head; UpdateRootTransform composes each turn and move into it every
        /// frame.
        /// </summary>
        Matrix rootTransform;

        /// <summary>
        /// Current world matrix of each bone, eased toward its target each frame and uploaded to
        /// the shader.
        /// </summary>
        Matrix[] nowBones;
        public TextureCube CubeTexture { get; set; }

        /// <summary>
        /// Set at the end of Update when any bone passes the near test; read on the next frame by
        /// UpdateTime and UpdateRootTransform.
        /// </summary>
        bool disp;

        public Spine(Game game, BoneVisualizerParam visualizerParam, ContentManager content)
        {
            this.game = game;
            this.graphicsDevice = game.GraphicsDevice;

            this.visualizerParam = visualizerParam;

            model = content.Load<InstancedModel>("Visualizer/Bone/Model/instanced_spine_mod");
            // Instance data arrives in a second vertex stream described by InstanceSpineVertex.
            model.SetInstancingTechnique(InstancingTechnique.HardwareInstancing,
                                         InstanceSpineVertex.VertexElements);

            // Sized to hold one InstanceSpineVertex per instance.
            vertexBuffer = new WritableVertexBuffer(graphicsDevice,
                                                    InstanceSpineVertex.SizeInBytes * InstanceNum, 3);

            objects = new InstanceSpineObject[InstanceNum];
            vertices = new InstanceSpineVertex[InstanceNum];

            baseBones = new Matrix[InstanceNum];
            boneTransform = new Matrix[InstanceNum];
            nowBones = new Matrix[InstanceNum];
        }
        public void InitializeObject()
        {
            ResetObject();
        }
        /// <summary>
        /// Rebuilds the chain straight along -Y from the origin: with an identity root, bone i sits
        /// at (0, -2i, 0), so bone 3 is at (0,-6,0). It also resets every easing target and timer,
        /// and the move-speed and next-position timers start at their thresholds so both fire on
        /// the first Update.
        /// </summary>
        protected void ResetObject()
        {
            rootTransform = Matrix.Identity;
            for (int i = 0; i < InstanceNum; i++)
            {
                // Front and Up of object 0 are the local axes UpdateRootTransform rotates into
                // world space to find the head's heading and sway axis.
                objects[i].Up = Vector3.Forward;
                objects[i].Front = Vector3.Up;
                if (i == 0)
                {
                    boneTransform[i] = Matrix.CreateScale(1.0f) * Matrix.Identity;
                    nowBones[0] = rootTransform * boneTransform[0];
                }
                else
                {
                    boneTransform[i] = Matrix.CreateScale(1.0f) * Matrix.CreateTranslation(new Vector3(0, -2, 0));
                    nowBones[i] = nowBones[i - 1] * boneTransform[i];
                }
            }
            // The twist eases from 0 toward its target by 1% of the gap per frame.
            TwistRadian = ToTwistRadian = 0.0f;
            TwistRadianBlend = 0.01f;
            TwistSampleTime = 0.0f;

            EnableDirection = false;

            MoveSpeedUpdateTime = 1000.0f;
            MoveSpeedSampleTime = MoveSpeedUpdateTime;

            BlurProgress = 0.0f;
            // One full sine period, so a sway cycle ends at its starting angle.
            ToBlurProgress = MathHelper.TwoPi;
            BlurRotRadian = 0.0f;
            BlurRadian = 0.0f;
            BlurLerpRatio = 0.1f;
            BlurUpdateTime = 500.0f;
            BlurSampleTime = BlurUpdateTime;

            NextPositionUpdateTime = 3000.0f;
            NextPositionSampleTime = NextPositionUpdateTime;
        }

        /// <summary>
        /// Releases only the instance buffer; the model belongs to the ContentManager that loaded
        /// it.
        /// </summary>
        public void Dispose()
        {
            vertexBuffer.Dispose();
        }
        public void Update(GameTime gameTime, VisualizationData visualizationData)
        {
            // Timers run before the root moves, and both use the disp value left from the previous
            // frame.
            UpdateTime((float)gameTime.ElapsedGameTime.TotalMilliseconds, visualizationData);
            UpdateRootTransform();

            cameraPosition = Vector3.Transform(new Vector3(0.0f, 0.0f, 50.0f), CameraPositionMatrix);
            // The u and right vectors feed only the near test below; the view itself uses world
            // up.
            Vector3 u = Vector3.Transform(new Vector3(0.0f, 1.0f, 0.0f), CameraPositionMatrix);
            Vector3 right = Vector3.Transform(new Vector3(1.0f, 0.0f, 0.0f), CameraPositionMatrix);

            float aspect = graphicsDevice.Viewport.AspectRatio;

            world = Matrix.CreateTranslation(new Vector3(0, 0, 0));
            view = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect, 25.0f, 1000.0f);

            // Bone 0 follows the root exactly; every other bone moves only part of the way each
            // frame.
            nowBones[0] = rootTransform * boneTransform[0];
            for (int i = 1; i < InstanceNum; i++)
            {
                Matrix before = nowBones[i];
                Vector3 beforeLocation;
                Vector3 beforeScale;
                Quaternion beforeQuaternion;
                DivideMatrix(before, out beforeLocation, out beforeScale, out beforeQuaternion);

                // Target pose is the bone's local offset applied in its parent's already-updated
                // frame, so the loop must run from head to tail.
                Matrix after = boneTransform[i] * nowBones[i - 1];
                Vector3 afterLocation;
                Vector3 afterScale;
                Quaternion afterQuaternion;
                DivideMatrix(after, out afterLocation, out afterScale, out afterQuaternion);

                // Location, scale and rotation are blended separately by BoneBlend, since a linear
                // blend of raw matrices would not keep a pure rotation. With BoneBlend 0.2 a bone
                // covers a fifth of its remaining gap each frame, so links further down the chain
                // lag more.
                Vector3 locationNow = Vector3.Lerp(beforeLocation, afterLocation, visualizerParam.SpineParam.BoneBlend);
                Vector3 scaleNow = Vector3.Lerp(beforeScale, afterScale, visualizerParam.SpineParam.BoneBlend);
                Quaternion quaternionNow = Quaternion.Lerp(beforeQuaternion, afterQuaternion, visualizerParam.SpineParam.BoneBlend);
                Matrix matrixNow;
                CombineMatrix(locationNow, scaleNow, quaternionNow, out matrixNow);

                nowBones[i] = matrixNow;
            }

            // Near test: each bone origin is multiplied component-wise by the camera-rotated up
            // and right vectors, and the length of the sum is compared with 25. One hit is enough,
            // so the loop stops there.
            disp = false;
            for (int i = 0; i < nowBones.Length; i++)
            {
                Vector3 p = Vector3.Transform(new Vector3(), nowBones[i]);
                p = p * u + p * right;
                if (p.Length() < 25.0f)
                {
                    disp = true;
                    break;
                }
            }
        }
        /// <summary>
        /// Advances each timer by the frame's milliseconds and, when a timer is due, derives a new
        /// target from the samples; UpdateRootTransform then eases toward those targets.
        /// </summary>
        void UpdateTime(float time, VisualizationData visualizationData)
        {
            NextPositionSampleTime += time;
            // While disp is false a new target is picked every frame; otherwise only once 3000 ms
            // have built up.
            if (disp == false || NextPositionSampleTime >= NextPositionUpdateTime)
            {
                Vector3 position = new Vector3(
                    (float)random.NextDouble() - 0.5f,
                    (float)random.NextDouble() - 0.5f,
                    (float)random.NextDouble() - 0.5f);
                // Random unit direction; pow then sets its distance from the origin.
                position = Vector3.Normalize(position);
                float pow = 0.0f;
                // With disp true the point lies up to 100 units out and the timer keeps its
                // overshoot; otherwise the point stays within 5 units of the origin.
                if (disp)
                {
                    NextPositionSampleTime -= NextPositionUpdateTime;
                    pow = (float)random.NextDouble() * 100.0f;
                }
                else
                {
                    pow = (float)random.NextDouble() * 5.0f;
                }

                visualizerParam.SpineParam.NextPosition = position * pow;
                // Restarts the turn toward the new point in UpdateRootTransform.
                EnableDirection = true;
            }

            MoveSpeedSampleTime += time;
            // The counter starts at the threshold and is never reduced, so this branch runs every
            // frame.
            if (MoveSpeedSampleTime >= MoveSpeedUpdateTime)
            {
                // Mean absolute sample scaled by 10, plus a floor of 0.2: a mean of 0.05 gives
                // 0.7.
                visualizerParam.SpineParam.ToMoveSpeed = VisualizationDataAnalyzer.AverageByAbs(visualizationData.Samples) * 10.0f + 0.2f;
            }

            TwistSampleTime += time;
            if (TwistSampleTime > visualizerParam.SpineParam.TwistUpdateTime)
            {
                // Subtracting instead of zeroing keeps the overshoot, so the twist period stays
                // steady across varying frame times.
                TwistSampleTime -= visualizerParam.SpineParam.TwistUpdateTime;
                // Targets accumulate, so the chain keeps twisting in the direction of the summed
                // averages.
                ToTwistRadian += VisualizationDataAnalyzer.Average(visualizationData.Samples, 64, 128) * visualizerParam.SpineParam.TwistRadianPower;
            }

            BlurSampleTime += time;
            // Every 500 ms a new sway cycle starts, with an amplitude of 50 times the sample
            // average.
            if (BlurSampleTime > BlurUpdateTime)
            {
                BlurSampleTime -= BlurUpdateTime;
                BlurProgress = 0.0f;
                ToBlurProgress = MathHelper.TwoPi;
                BlurRotRadian = 0.0f;
                BlurRadian = VisualizationDataAnalyzer.Average(visualizationData.Samples) * 50;
            }
        }
        private float TwistRadian { get; set; }
        private float ToTwistRadian { get; set; }
        private float TwistRadianBlend { get; set; }
        private float TwistSampleTime { get; set; }

        private bool EnableDirection { get; set; }
        private float MoveSpeedUpdateTime { get; set; }
        private float MoveSpeedSampleTime { get; set; }

        private float BlurProgress { get; set; }
        private float ToBlurProgress { get; set; }
        private float BlurRotRadian { get; set; }
        private float BlurRadian { get; set; }
        private float BlurLerpRatio { get; set; }
        private float BlurUpdateTime { get; set; }
        private float BlurSampleTime { get; set; }

        private float NextPositionUpdateTime { get; set; }
        private float NextPositionSampleTime { get; set; }

        /// <summary>
        /// Applies up to four steps to rootTransform in the order twist, turn, move, sway. Each
        /// rotation is wrapped in translations to -center and back, so it pivots about the root's
        /// current origin rather than the world origin.
        /// </summary>
        void UpdateRootTransform()
        {
            if (visualizerParam.SpineParam.EnableTwist)
            {
                Vector3 center = Vector3.Transform(Vector3.Zero, rootTransform);
                // Heading is the root-transformed Front minus the root origin, which gives a world
                // direction.
                Vector3 front = Vector3.Normalize(Vector3.Transform(objects[0].Front, rootTransform) - center);

                float beforeRadian = TwistRadian;
                // Eases toward the target: with blend 0.01, target 1 and current 0, the angle goes
                // to 0.01, then 0.0199. Only the change since the last frame is applied.
                TwistRadian = TwistRadianBlend * (ToTwistRadian - TwistRadian) + TwistRadian;
                float diffRadian = TwistRadian - beforeRadian;
                if (diffRadian != 0.0f)
                {
                    rootTransform = rootTransform * Matrix.CreateTranslation(-center) * Matrix.CreateFromAxisAngle(front, TwistRadian - beforeRadian) * Matrix.CreateTranslation(center);
                }
            }
            if (EnableDirection)
            {
                Vector3 center = Vector3.Transform(Vector3.Zero, rootTransform);
                Vector3 front = Vector3.Normalize(Vector3.Transform(objects[0].Front, rootTransform) - center);
                Vector3 up = Vector3.Normalize(Vector3.Transform(objects[0].Up, rootTransform) - center);

                // Angle between the heading and the direction to NextPosition, from the acos of
                // their dot product.
                Vector3 inv = Vector3.Normalize(visualizerParam.SpineParam.NextPosition - center);
                Vector3 axis = Vector3.Normalize(Vector3.Cross(front, inv));
                float v = Vector3.Dot(front, inv);
                float radian = (float)Math.Acos(v);

                // Turns a fixed fraction of the remaining angle each frame, four times faster
                // while disp is false.
                float t = 0.025f;
                if (disp == false)
                {
                    t *= 4.0f;
                }

                // Stops once the step falls to 0.02 rad or less, which is a remaining angle of 0.8
                // rad at t 0.025 or 0.2 rad at t 0.1. For example, 1.0 rad at 0.025 gives a 0.025
                // step, so the turn goes on.
                if (radian * t > 0.02f)
                {
                    rootTransform = rootTransform * Matrix.CreateTranslation(-center) * Matrix.CreateFromAxisAngle(axis, radian * t) * Matrix.CreateTranslation(center);
                }
                else
                {
                    EnableDirection = false;
                }
            }
            if (visualizerParam.SpineParam.EnableMove)
            {
                Vector3 center = Vector3.Transform(Vector3.Zero, rootTransform);
                Vector3 front = Vector3.Normalize(Vector3.Transform(objects[0].Front, rootTransform) - center);

                // The two center translations cancel, so the net effect is a shift of MoveSpeed
                // units along the heading.
                rootTransform = rootTransform * Matrix.CreateTranslation(-center) * Matrix.CreateTranslation(front * visualizerParam.SpineParam.MoveSpeed) * Matrix.CreateTranslation(center);
            }
            if (visualizerParam.SpineParam.EnableBlur)
            {
                // Once the progress is within 0.5% of its end, both values are zeroed, which holds
                // the sway still until UpdateTime starts a new cycle.
                if (BlurProgress / ToBlurProgress > 0.995f)
                {
                    BlurProgress = ToBlurProgress = 0.0f;
                }

                Vector3 center = Vector3.Transform(Vector3.Zero, rootTransform);
                Vector3 front = Vector3.Normalize(Vector3.Transform(objects[0].Front, rootTransform) - center);
                Vector3 up = Vector3.Normalize(Vector3.Transform(objects[0].Up, rootTransform) - center);

                // Progress eases toward 2π by 10% of the gap, and the angle follows
                // sin(progress)·π·BlurRadian, so over one cycle the root swings one way, back, the
                // other way and home. The first step takes progress from 0 to about 0.628, where
                // sin is about 0.588.
                BlurProgress = BlurLerpRatio * (ToBlurProgress - BlurProgress) + BlurProgress;
                float beforeRadian = BlurRotRadian;
                BlurRotRadian = (float)Math.Sin(BlurProgress) * (float)Math.PI * BlurRadian;
                float diffRadian = BlurRotRadian - beforeRadian;

                // Only the change in angle is applied, about the root's up axis.
                rootTransform = rootTransform * Matrix.CreateTranslation(-center) * Matrix.CreateFromAxisAngle(up, diffRadian) * Matrix.CreateTranslation(center);
            }
        }

        /// <summary>
        /// For each model part, binds the cube map, bone matrices and material values, uploads the
        /// instance positions, and draws in batches no larger than the part allows.
        /// </summary>
        public void Draw(GameTime gameTime, VisualizationData visualizationData)
        {
            for (int i = 0; i < model.ModelParts.Count; i++)
            {
                InstancedModelPart modelPart = model.ModelParts[i];
                Effect effect = modelPart.Effect;

                effect.Parameters["CubeTexture"].SetValue(CubeTexture);
                effect.Parameters["Bones"].SetValue(nowBones);

                effect.Parameters["ReflectPow"].SetValue(visualizerParam.SpineParam.ReflectPow);
                effect.Parameters["RefractPow"].SetValue(visualizerParam.SpineParam.RefractPow);
                effect.Parameters["RefractRatio"].SetValue(visualizerParam.SpineParam.RefractRatio);

                effect.Parameters["ViewProjection"].SetValue(view * projection);

                modelPart.Begin(view, projection, cameraPosition);

                for (int j = 0; j < InstanceNum; j++)
                {
                    vertices[j].Position = objects[j].Position;
                }
                vertexBuffer.Flip();

                // start is the offset SetData returns for this upload; it is used as the stream-1
                // offset and advanced in bytes after each batch.
                int start = vertexBuffer.SetData(vertices, 0, InstanceNum);

                int instances = InstanceNum;
                // Example: with 32 instances and a part limit of 20, a batch of 20 is drawn, then
                // one of 12 starting 20 vertex sizes further in.
                while (instances > 0)
                {
                    int draw = Math.Min(instances, modelPart.MaxInstances);

                    graphicsDevice.Vertices[1].SetSource(vertexBuffer.VertexBuffer, start, InstanceSpineVertex.SizeInBytes);

                    modelPart.Draw(draw);

                    start += draw * InstanceSpineVertex.SizeInBytes;
                    instances -= draw;
                }

                modelPart.End();
            }
        }

        /// <summary>
        /// Maps a 2D stick value onto the XZ plane: pow is its length, and axis is the horizontal
        /// vector perpendicular to it, found by crossing -Y with the direction. Stick (1,0) gives
        /// direction (1,0,0), pow 1 and axis (0,0,1).
        /// </summary>
        private void GetDirect(Vector2 sumbStick, out Vector3 axis, out float pow)
        {
            Vector3 direct = new Vector3(sumbStick.X, 0, sumbStick.Y);
            pow = direct.Length();
            direct.Normalize();

            axis = Vector3.Cross(-Vector3.UnitY, direct);
        }
        /// <summary>
        /// Splits a matrix into translation (row 4), per-axis scale (the length of each of the
        /// first three rows) and rotation. A row of (0,2,0) gives a scale of 2 on that axis.
        /// </summary>
        private void DivideMatrix(Matrix matrix,
            out Vector3 location, out Vector3 scale, out Quaternion quaternion)
        {
            location = matrix.Translation;
            scale = new Vector3(
                (float)Math.Sqrt(
                    Math.Pow(matrix.M11, 2) +
                    Math.Pow(matrix.M12, 2) +
                    Math.Pow(matrix.M13, 2)),
                (float)Math.Sqrt(
                    Math.Pow(matrix.M21, 2) +
                    Math.Pow(matrix.M22, 2) +
                    Math.Pow(matrix.M23, 2)),
                (float)Math.Sqrt(
                    Math.Pow(matrix.M31, 2) +
                    Math.Pow(matrix.M32, 2) +
                    Math.Pow(matrix.M33, 2)));
            quaternion = Quaternion.CreateFromRotationMatrix(matrix);
        }
        /// <summary>
        /// Rebuilds a matrix as scale, then rotation, then translation in XNA's row-vector order,
        /// reversing DivideMatrix for matrices without shear.
        /// </summary>
        private void CombineMatrix(Vector3 location, Vector3 scale, Quaternion quaternion, out Matrix matrix)
        {
            matrix = Matrix.Identity;
            matrix = matrix * Matrix.CreateScale(scale);
            matrix = matrix * Matrix.CreateFromQuaternion(quaternion);
            matrix = matrix * Matrix.CreateTranslation(location);
        }
    }
}
