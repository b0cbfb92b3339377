// Stand-in for XNA 3.1 MathHelper: float constants and helpers.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// XNA's MathHelper also has Barycentric, CatmullRom and Hermite. This stub has none of them.
    /// </summary>
    public static class MathHelper
    {
        public const float E = MathF.E;
        public const float Log10E = 0.4342945f;
        public const float Log2E = 1.442695f;
        public const float Pi = MathF.PI;
        public const float PiOver2 = MathF.PI / 2f;
        public const float PiOver4 = MathF.PI / 4f;
        public const float TwoPi = MathF.PI * 2f;

        public static float ToRadians(float degrees) => degrees * (Pi / 180f);
        public static float ToDegrees(float radians) => radians * (180f / Pi);
        public static float Lerp(float value1, float value2, float amount) => value1 + (value2 - value1) * amount;
        public static float Min(float value1, float value2) => MathF.Min(value1, value2);
        public static float Max(float value1, float value2) => MathF.Max(value1, value2);
        public static float Clamp(float value, float min, float max) => value > max ? max : value < min ? min : value;
        public static float Distance(float value1, float value2) => MathF.Abs(value1 - value2);

        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0f, 1f);
            return Lerp(value1, value2, t * t * (3f - 2f * t));
        }

        /// <summary>The angle brought into -Pi..Pi.</summary>
        public static float WrapAngle(float angle)
        {
            angle = MathF.IEEERemainder(angle, TwoPi);
            if (angle <= -Pi) angle += TwoPi;
            else if (angle > Pi) angle -= TwoPi;
            return angle;
        }
    }
}
