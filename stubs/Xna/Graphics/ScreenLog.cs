// Stand-in's record of what a frame draws (no XNA counterpart): the `screen` input line prints it; a render target's texture drawn in a later frame lists its lines, indented, under its sprite line.
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class ScreenLog
    {
        static readonly List<string> records = new List<string>();
        // Effects whose Begin was called and whose End was not yet; the last one is the one drawing.
        static readonly List<Effect> begun = new List<Effect>();

        // The device's render target 0 (null: the back buffer).
        internal static RenderTarget2D Target;

        internal static int Frame { get; private set; }

        internal static void Record(string line)
        {
            records.Add(line);
            if (Target != null)
                Target.Drawn.Add(line);
        }

        // What a render target's texture shows, when that was drawn in an earlier frame (this frame's draws are already listed).
        internal static void RecordContent(Texture2D texture)
        {
            if (texture == null || texture.Content == null || texture.ContentFrame == Frame)
                return;
            foreach (string line in texture.Content)
                Record("  " + line);
        }

        internal static void BeginFrame()
        {
            records.Clear();
            Frame++;
        }

        internal static void Print()
        {
            StandIn.WriteLine("screen:");
            foreach (string line in records)
                StandIn.WriteLine(line);
        }

        internal static void Reset()
        {
            records.Clear();
            begun.Clear();
            Target = null;
        }

        internal static void EffectBegun(Effect effect)
        {
            begun.Remove(effect);
            begun.Add(effect);
        }

        internal static void EffectEnded(Effect effect) { begun.Remove(effect); }

        internal static void RecordDraw(int primitiveCount)
        {
            string what = "-";
            if (begun.Count > 0)
            {
                Effect effect = begun[begun.Count - 1];
                if (effect is BasicEffect)
                    what = "BasicEffect";
                else
                    what = effect.Name + "/" + (effect.CurrentTechnique == null ? "-" : effect.CurrentTechnique.Name);
            }
            Record("draw " + what + " " + primitiveCount.ToString(CultureInfo.InvariantCulture));
        }

        internal static string Number(float value)
        {
            // Two decimals at most; adding 0 turns a rounded -0 into 0.
            double rounded = System.Math.Round((double)value, 2) + 0.0;
            return rounded.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
