/*
 * One object on a ball surface that spins about its own axis, with a matching vertex layout.
 * Update runs at most once per frame number and fires the optional auto-stop and auto-plane
 * timers. It then advances the rotation angle and rebuilds the world matrix, from which Position,
 * Normal and Up are derived. In plane mode the angle is steered back to zero and OffsetScale
 * shrinks to 1. The object then comes to rest, with its rotation, speed, parent index and timers
 * reset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Utility;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    public struct SolarSystemVertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 Uv;
        public Vector3 Up;

        public static int SizeInBytes { get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(SolarSystemVertex)); } }

        /// <summary>
        /// Offsets in floats are Position 0, Normal 3, Uv 6 and Up 8, for 11 floats (44 bytes),
        /// matching the struct's field order.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]{
		new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
		new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
		new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
		new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
    };
    };


    class SolarSystemObject
    {
        Vector3 baseNormal; // XY平面から見た法線
        Vector3 baseUp;     // upの初期ベクトル(必ずローカル基準のY方向にしておく)

        Timer autoStopTimer;// 一定時間経過で停止
        Timer autoPlaneTimer;// 一定時間経過で空回りにするタイマー

        Vector3 localOfs;   // ローカル空間でボールにオフセットするベクトル

        bool plane;         // 空回りの状態か

        public Vector3 Offset { get; private set; }			// 公転軸のずらす量を加算する
        public float OffsetScale { get; set; }
        public Vector3 Position { get; private set; }			// ワールドでの位置
        public Vector3 Normal { get; private set; }			// ワールドでの法線
        public Vector2 Uv { get; private set; }           // テクスチャ座標
        public Vector3 Up { get; private set; }             // ボール面上の上ベクトル
        public float RotRadian { get; set; }		// 回転量
        public int ParentIndex { get; set; }		// 親オブジェクトのインデックス
        protected Matrix Matrix { get; private set; }				// 回転などの情報
        public Vector3 BaseAxis { get; set; }   // 自転軸
        public float RotSpeed { get; set; }		// 自転軸の回転速度

        /// <summary>
        /// Starts at -1 so the first Update runs, unless -1 itself is passed as the frame number.
        /// </summary>
        int frame = -1;

        public SolarSystemObject(Vector3 ofs, Vector3 normal, Vector3 up, Vector2 uv)
        {
            Offset = ofs;
            baseNormal = normal;
            baseUp = up;
            Uv = uv;
            plane = false;

            autoStopTimer = new Timer();
            autoPlaneTimer = new Timer();

            localOfs = Vector3.Zero;

            OffsetScale = 1.0f;
        }

        public void Update(GameTime gameTime, SolarSystemObject parent, int frame)
        {
            // A frame number seen again returns at once, so an object reached several times in one
            // frame advances only once.
            if(this.frame == frame) {
                return;
            }
            this.frame = frame;


            // Each timer is stopped as soon as it reports running out, so its action fires once.
            // The stop timer zeroes the spin speed; the plane timer switches to plane mode.
            if(autoStopTimer.Tick(gameTime)) {
                autoStopTimer.Stop();
                Stop();
            }

            if(autoPlaneTimer.Tick(gameTime)) {
                autoPlaneTimer.Stop();
                Plane();
            }

            if(plane) {
                float pass = RotRadian;
                // The angle steps 0.005 rad toward 0 from whichever side is nearer: above π it
                // grows toward 2π and wraps, below π it shrinks. Adding 2π before % keeps the
                // result in 0..2π.
                RotRadian = (RotRadian + (float)Math.Sign(RotRadian - MathHelper.Pi) * 0.005f + MathHelper.TwoPi) % MathHelper.TwoPi;
                // A sign change around π means the angle just wrapped through 0. From then on it
                // flips across 0 every update, and each flip shrinks OffsetScale by 0.5%, down to
                // 1. At an OffsetScale of 1 the first wrap ends plane mode; starting from 1.1 it
                // takes 20 flips.
                if(Math.Sign(pass - MathHelper.Pi) != Math.Sign(RotRadian - MathHelper.Pi)) {
                    OffsetScale = MathHelper.Max(1.0f, OffsetScale * 0.995f);
                    if(OffsetScale == 1.0f) {
                        Planed();
                    }
                }
            }
            else {
                // Normal spin adds RotSpeed on each update; the added 2π keeps a negative speed
                // from producing a negative angle.
                RotRadian = (RotRadian + RotSpeed + MathHelper.TwoPi) % MathHelper.TwoPi;
            }
            // The world matrix is rebuilt from this object's own axis, angle and offset.
            Update_NoParent(gameTime, parent, frame);

        }






        private void Update_Parent(GameTime gameTime, SolarSystemObject parent, int frame)
        {
            // 親からの相対位置
            Vector3 relative = Offset - parent.Offset;

            // Tを回転後の親の座標で見たときのオフセット位置
            Vector3 ofs = Vector3.Transform(relative, parent.Matrix);

            // 親と現在の中間地点
            Vector3 center = Vector3.Lerp(parent.Position, ofs, 0.5f);

            // 親から現在位置のベクトル
            Vector3 front = Vector3.Normalize(ofs - parent.Position);

            // 回転時の垂直な外積軸
            Vector3 axis = Vector3.Cross(front, parent.Normal);


            Matrix =
                Matrix.CreateTranslation(relative) *
                parent.Matrix *
                Matrix.CreateTranslation(-center) *
                Matrix.CreateFromAxisAngle(axis, RotRadian) *
                Matrix.CreateTranslation(center);

            Position = Vector3.Transform(Vector3.Zero, Matrix);
            Normal = Vector3.Normalize(Vector3.Transform(baseNormal, Matrix) - Position);
            Up = Vector3.Normalize(Vector3.Transform(baseUp, Matrix) - Position);
        }

        private void Update_NoParent(GameTime gameTime, SolarSystemObject parent, int frame)
        {
            // Rotates about BaseAxis and then translates by Offset, so Position always equals
            // Offset. Normal and Up are the rotated base vectors, recovered by transforming them
            // as points and subtracting Position.
            Matrix = Matrix.CreateFromAxisAngle(BaseAxis, RotRadian) *
                Matrix.CreateTranslation(Offset);

            Position = Vector3.Transform(Vector3.Zero, Matrix);
            Normal = Vector3.Normalize(Vector3.Transform(baseNormal, Matrix) - Position);
            Up = Vector3.Normalize(Vector3.Transform(baseUp, Matrix) - Position);
        }



        /// <summary>
        /// Ends plane mode and returns the object to rest: angle and speed are zero, the parent
        /// index is -1, and both timers are stopped.
        /// </summary>
        void Planed()
        {
            plane = false;
            RotRadian = 0.0f;
            RotSpeed = 0.0f;
            ParentIndex = -1;
            autoStopTimer.Stop();
            autoPlaneTimer.Stop();
        }




        /// <summary>
        /// Stops spinning but keeps the current angle, so the object holds its pose.
        /// </summary>
        public void Stop()
        {
            RotSpeed = 0.0f;
            autoStopTimer.Stop();
        }

        /// <summary>
        /// From now on Update steers the angle back to zero instead of spinning; any pending
        /// auto-stop is cancelled.
        /// </summary>
        public void Plane()
        {
            plane = true;
            autoStopTimer.Stop();
        }

        public void SetAutoStopTimer(float time)
        {
            // Restarts the countdown from zero with the given length; when it runs out, Update
            // calls Stop.
            autoStopTimer.Reset(0.0f, time);
            autoStopTimer.Start();
        }

        public void SetAutoPlaneTimer(float time)
        {
            // Restarts the countdown from zero with the given length; when it runs out, Update
            // calls Plane.
            autoPlaneTimer.Reset(0.0f, time);
            autoPlaneTimer.Start();
        }

        public void SetLocalOffset(Vector2 ofs)
        {
            localOfs.X = ofs.X;
            localOfs.Y = ofs.Y;
            localOfs.Z = 0.0f;
        }




    }
}
