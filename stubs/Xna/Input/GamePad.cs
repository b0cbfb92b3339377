// Stand-in for XNA 3.1 GamePad: four pads driven by the input script; all plugged in at start.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        static readonly object padLock = new object();
        static readonly bool[] connected = { true, true, true, true };
        static readonly GamePadState[] held = new GamePadState[4];
        static readonly float[] leftMotor = new float[4];
        static readonly float[] rightMotor = new float[4];

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            lock (padLock)
            {
                int pad = (int)playerIndex;
                if (!connected[pad])
                    return new GamePadState();
                // This returns what SetHeld last stored, not hardware input. IsConnected is forced
                // true because the empty states that ReleaseAll stores read false.
                GamePadState state = held[pad];
                state.IsConnected = true;
                return state;
            }
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            lock (padLock)
            {
                int pad = (int)playerIndex;
                if (!connected[pad])
                    return false;
                // The speeds are only recorded for GetVibration and no motor runs; a speed of 1.5
                // reads back as 1.
                GamePad.leftMotor[pad] = Math.Clamp(leftMotor, 0f, 1f);
                GamePad.rightMotor[pad] = Math.Clamp(rightMotor, 0f, 1f);
                return true;
            }
        }

        /// <summary>Stand-in only: the motor speeds last set on the pad, for tests.</summary>
        public static void GetVibration(PlayerIndex playerIndex, out float leftMotor, out float rightMotor)
        {
            lock (padLock)
            {
                leftMotor = GamePad.leftMotor[(int)playerIndex];
                rightMotor = GamePad.rightMotor[(int)playerIndex];
            }
        }

        // What the pad holds from now on (the input script sets this each frame).
        internal static void SetHeld(PlayerIndex playerIndex, GamePadState state)
        {
            lock (padLock)
            {
                held[(int)playerIndex] = state;
            }
        }

        internal static void ReleaseAll()
        {
            lock (padLock)
            {
                for (int i = 0; i < held.Length; i++)
                    held[i] = new GamePadState();
            }
        }

        internal static void SetConnected(PlayerIndex playerIndex, bool isConnected)
        {
            lock (padLock)
            {
                int pad = (int)playerIndex;
                connected[pad] = isConnected;
                // Unplugging also drops held input and motor speeds, and plugging back in restores
                // neither.
                if (!isConnected)
                {
                    held[pad] = new GamePadState();
                    leftMotor[pad] = rightMotor[pad] = 0f;
                }
            }
        }

        internal static void Reset()
        {
            lock (padLock)
            {
                for (int i = 0; i < 4; i++)
                {
                    connected[i] = true;
                    held[i] = new GamePadState();
                    leftMotor[i] = rightMotor[i] = 0f;
                }
            }
        }
    }
}
