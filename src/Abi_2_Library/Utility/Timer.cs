using Microsoft.Xna.Framework;

namespace Abi_2_Library.Utility
{
    /// <summary>
    /// A timer in milliseconds driven by game time: Tick advances it while it runs and tells when it has
    /// reached its end.
    /// </summary>
    public class Timer
    {
        float now;
        bool running;
        bool enabled;

        public Timer() : this(0f) { }

        public Timer(int endTime) : this((float)endTime) { }

        public Timer(float endTime)
        {
            EndTime = endTime;
        }

        /// <summary>Time run since the start, ms, at most EndTime.</summary>
        public float NowTime { get { return now < EndTime ? now : EndTime; } }

        /// <summary>Time at which the timer has ticked, ms.</summary>
        public float EndTime { get; set; }

        /// <summary>How far the timer has run past its end, ms (0 before it).</summary>
        public float OverEndTime { get { return now > EndTime ? now - EndTime : 0f; } }

        public void Start()
        {
            running = true;
            enabled = true;
        }

        /// <summary>Halts Tick; the timer stays enabled until Clear.</summary>
        public void Stop() { running = false; }

        /// <summary>Stops and disables the timer and puts it back to 0.</summary>
        public void Clear()
        {
            running = false;
            enabled = false;
            now = 0f;
        }

        /// <summary>Puts the time back to 0; a running timer keeps running.</summary>
        public void Reset() { now = 0f; }

        /// <summary>Sets the time and the end; a running timer keeps running.</summary>
        public void Reset(float nowTime, float endTime)
        {
            now = nowTime;
            EndTime = endTime;
        }

        /// <summary>Starts the next period, carrying over the time run past the end.</summary>
        public void ResetOver()
        {
            now = OverEndTime;
        }

        /// <summary>Advances a running timer; true while it runs and has reached its end (until stopped or reset).</summary>
        public bool Tick(GameTime gameTime)
        {
            if (!running)
                return false;
            now += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            return now >= EndTime;
        }

        /// <summary>True from Start until Clear.</summary>
        public bool CheckEnable() { return enabled; }

        /// <summary>True once the timer has reached its end.</summary>
        public bool CheckTicked() { return now >= EndTime; }
    }
}
