/*
 * Converts a hue, saturation and value colour with alpha into a byte RGBA Color: hue wraps into
 * one turn, saturation and value are clamped, then the six-sector hue formula picks each channel.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// A colour given as hue, saturation and value (all 0 to 1) with alpha, turned into an RGBA Color.
    /// </summary>
    public struct HSVColor
    {
        public float H;
        public float S;
        public float V;
        public float A;

        /// <param name="h">Hue, 0 to 1 (one turn; wraps).</param>
        public HSVColor(float h, float s, float v, float a)
        {
            H = h;
            S = s;
            V = v;
            A = a;
        }

        public Color ToRgba()
        {
            // Wraps hue into [0, 1), so -0.25 becomes 0.75.
            float h = H - (float)Math.Floor(H);
            float s = Math.Clamp(S, 0f, 1f);
            float v = Math.Clamp(V, 0f, 1f);
            float sector = h * 6f;
            int i = (int)sector % 6;
            float f = sector - (float)Math.Floor(sector);
            float p = v * (1f - s);
            float q = v * (1f - s * f);
            float t = v * (1f - s * (1f - f));
            float r, g, b;
            // For example H 0.5, S 1, V 1 gives sector 3 and f 0, so case 3 yields r 0, g 1, b 1
            // (cyan).
            switch (i)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return new Color(ToByte(r), ToByte(g), ToByte(b), ToByte(A));
        }

        static byte ToByte(float value)
        {
            // Clamps, scales to 0-255 and rounds half to even, so 0.5 gives 127.5 and then 128.
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }
}
