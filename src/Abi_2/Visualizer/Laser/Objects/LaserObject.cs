/*
 * Animates a single laser that follows a LaserPoint. Each Update copies the point's position and
 * grows the length by the point's speed, capped at MaxLength. While the point is stopped, the
 * total length keeps growing past the cap, and the excess slides the drawn position along the
 * point's normal. Alpha fades in, and once stop time passes 1000 the laser fades out and marks
 * both itself and its point dead. Initialize resets every counter, so it must run before an
 * instance is reused.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Hound.Input;
using Abi_2_Library.Graphics;

namespace Abi_2.Visualizer.Laser.Objects
{
    /// <summary>
    /// レーザー
    /// </summary>
    class LaserObject : IDisposable
    {
        /// <summary>
        /// 呼出経路
        /// </summary>
        public enum BEARTYPE
        {
            Line,
            Arc,
            Max,
        }

        public enum STATE
        {
            Appear,
            Alive,
            Dead,
        }

        private Single timer;
        private STATE state;
        private Single stopTick;
        /// <summary>
        /// レーザー描画位置
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// レーザー総長
        /// </summary>
        public float TotalLength;
        /// <summary>
        /// レーザー長さ
        /// </summary>
        public float Length;
        /// <summary>
        /// 透過率
        /// </summary>
        public Single Alpha;

        public LaserPoint LaserPoint;

        public LaserObject()
        {
        }

        public void Initialize()
        {
            timer = 0f;
            Alpha = 0f;
            state = STATE.Appear;
            Length = 0f;
            TotalLength = 0f;
            stopTick = 0;
        }

        public void Dispose()
        {
        }

        public LaserObjectRet Update(float d)
        {
            timer += d;

            LaserObjectRet ret = new LaserObjectRet();

            Position = LaserPoint.Position;
            // When the point is not stopped, the total is clamped to MaxLength. When it is
            // stopped, it may overshoot: with MaxLength 100 and Speed 10, a total of 100 becomes
            // 110, Length stays 100, and Position moves 10 units along Normal.
            TotalLength += LaserPoint.Speed;
            if (LaserPoint.Stop)
            {
                stopTick += d;
            }
            else
            {
                TotalLength = Math.Min(LaserPoint.MaxLength, TotalLength);
            }
            Length = Math.Min(LaserPoint.MaxLength, TotalLength);
            if (TotalLength > LaserPoint.MaxLength)
            {
                Position += LaserPoint.Normal * (TotalLength - LaserPoint.MaxLength);
            }
            ret.Alive = true;

            switch (state)
            {
                case STATE.Appear:
                    // Fading in takes about 20 updates at 0.05 per update, regardless of d.
                    Alpha += 0.05f;
                    if (Alpha >= 1)
                    {
                        Alpha = 1;
                        state = STATE.Alive;
                    }
                    break;
                case STATE.Alive:
                    // stopTick grows only while the point is stopped and uses the same units as d,
                    // so the laser dies after more than 1000 accumulated stopped time.
                    if (stopTick > 1000)
                    {
                        state = STATE.Dead;
                    }
                    break;
                case STATE.Dead:
                    Alpha -= 0.05f;
                    if (Alpha <= 0)
                    {
                        // The returned flag and the point's own flag both report death once alpha
                        // reaches 0.
                        ret.Alive = false;
                        LaserPoint.Alive = false;
                    }
                    break;
            }
            return ret;
        }
    }
}
