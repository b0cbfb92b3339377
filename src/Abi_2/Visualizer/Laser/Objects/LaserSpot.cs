/*
 * Steers a group of LaserPoint objects fired from one shared Position. Each Update advances the
 * cone angle and the spin angle, then handles the live points among the first ActivePointNum. It
 * copies the spot's position, colour, length, speed and stop flag into each one, picks its
 * direction by Mode and updates it. It returns true while at least one of those points is alive.
 * In Normal mode every point follows Axis; in Rotate mode the points are spread evenly around a
 * spinning cone about Axis that opens over time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Laser.Objects
{
    class LaserSpot
    {
        public List<LaserPoint> LaserPoints { get; private set; }
        public Vector3 Position;
        public Vector3 Axis;
        public Color Color;
        public float MaxCornRadian;          // コーンの広がり
        /// <summary>
        /// Radians added per millisecond of game time; after each step CornRadian is clamped to the
        /// range 0 to MaxCornRadian.
        /// </summary>
        public float CornRadianSpeed;
        public float CornRadian;
        public float MaxLength;
        public float Speed;
        public float AxisRotRadian;
        /// <summary>
        /// Added once per Update call rather than scaled by elapsed time.
        /// </summary>
        public float AxisRotRadianSpeed;
        public enum MODE {
            Normal,
            Rotate,
            Max
        }
        public MODE Mode = MODE.Normal;
        public bool Stop;
        /// <summary>
        /// Number of leading LaserPoints entries that take part; it must not exceed
        /// LaserPoints.Count.
        /// </summary>
        public int ActivePointNum;
        public LaserSpot()
        {
            LaserPoints = new List<LaserPoint>();
        }

        /// <summary>
        /// Resets the motion state and the point count, but keeps Position, Axis, Color, MaxLength,
        /// Mode and the LaserPoints list itself.
        /// </summary>
        public void Initialize()
        {
            CornRadian = 0;
            CornRadianSpeed = 0;
            MaxCornRadian = 0;
            AxisRotRadian = 0;
            AxisRotRadianSpeed = 0;
            ActivePointNum = 0;
            Speed = 0;
            Stop = false;
        }

        public bool Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            CornRadian += CornRadianSpeed * elapsedTime;
            CornRadian = Math.Max(0, Math.Min(MaxCornRadian, CornRadian));
            // Adding 2π before the modulo keeps the angle within 0 to 2π even for a small negative
            // speed: 0.1 with speed −0.3 gives about 6.083 instead of −0.2.
            AxisRotRadian = (AxisRotRadian + AxisRotRadianSpeed + (float)Math.PI * 2) % ((float)Math.PI * 2);
            Vector3 upVector = GetUpVector(Axis);
            bool alive = false;

            Vector3 coneCenterVec = Axis;
            for (int i = 0; i < ActivePointNum; i++)
            {
                if (!LaserPoints[i].Alive) continue;
                // Points get evenly spaced offsets around the axis; with 4 active points, 0, π/2,
                // π and 3π/2 are added to the spin.
                float axisRad = AxisRotRadian + (float)i * (float)Math.PI * 2 / ActivePointNum;
                LaserPoints[i].Position = Position;
                LaserPoints[i].Color = Color;
                LaserPoints[i].MaxLength = MaxLength;
                LaserPoints[i].Speed = Speed;
                LaserPoints[i].Stop = Stop;
                switch (Mode)
                {
                    case MODE.Normal:
                        LaserPoints[i].Normal = Axis;
                        break;
                    case MODE.Rotate:
                        {
                            // Axisベクトル方向に1、upVector方向にCornRadianから求められる拡大率の位置に向かって、ポイントがどんどん進む
                            float n = (float)Math.Tan(CornRadian);
                            // The target lies one Axis length ahead and tan(CornRadian) along
                            // upVector. With Axis (0, 0, 1), up (0, 1, 0) and CornRadian π/4, the
                            // direction is normalize(0, 1, 1), tilted 45°. That direction is then
                            // turned about Axis by axisRad, and CreateFromAxisAngle expects a
                            // unit-length axis.
                            Vector3 norm = Position + coneCenterVec + upVector * n;
                            // 進む位置に回転行列を乗算して、スポット全体の回転を実現する
                            LaserPoints[i].Normal = Vector3.Transform(Vector3.Normalize(norm - Position), Matrix.CreateFromAxisAngle(coneCenterVec, axisRad));
                        }
                        break;
                    default:
                        break;
                }
                LaserPoints[i].Update(gameTime);
                // Points skipped as already dead do not count, so the result is false when
                // ActivePointNum is 0 or every point has died.
                alive |= LaserPoints[i].Alive;
            }
            return alive;
        }

        public void AddPoint(LaserPoint point)
        {
            LaserPoints.Add(point);
        }

        /// <summary>
        /// Returns the coordinate axis on which vec has its smallest absolute component, so the
        /// result is never parallel to a nonzero vec. For example, (1, 1, 0) gives (0, 0, 1), and
        /// (0, 0, 1) gives (0, 1, 0).
        /// </summary>
        private Vector3 GetUpVector(Vector3 vec)
        {
            float[] ddd = new float[3];
            ddd[0] = Math.Abs(vec.X);
            ddd[1] = Math.Abs(vec.Y);
            ddd[2] = Math.Abs(vec.Z);
            Vector3 ret;
            if (ddd[0] < ddd[1])
            {
                if (ddd[0] < ddd[2])
                {
                    // x
                    ret = new Vector3(1, 0, 0);
                }
                else
                {
                    // z
                    ret = new Vector3(0, 0, 1);
                }
            }
            else
            {
                if (ddd[1] < ddd[2])
                {
                    // y
                    ret = new Vector3(0, 1, 0);
                }
                else
                {
                    // z
                    ret = new Vector3(0, 0, 1);
                }
            }
            return ret;
        }
    }
}
