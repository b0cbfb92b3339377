/*
 * Plays one of eight timed laser patterns on a small list of LaserSpot objects, driven by elapsed
 * milliseconds. Initialize resets the script and derives left and up vectors from the look
 * direction. Before StartScript, spots must be added up to the count GetSpotNumByType gives for
 * the type, because the script functions index them directly. StartScript calls the chosen
 * function with a zero time step so it can set up every spot. Each Update then calls the same
 * function with the elapsed time, advances frame, updates every spot and reports whether any spot
 * is still alive.
 */
using System;
using System.Collections.Generic;
namespace Abi_2.Visualizer.Laser.Objects
{
    class LaserSpotScript
    {
        /// <summary>
        /// Max counts the script kinds, sizes both lookup tables and marks a script with no type
        /// chosen.
        /// </summary>
        public enum Type
        {
            NormalLine,
            RandomLine,
            Test2,
            Test3,
            Valley,
            Curtain,
            FrontCircle,
            Star,
            Max
        }
        /// <summary>
        /// The float is the elapsed time in milliseconds, and a value of zero selects the setup
        /// branch of each function.
        /// </summary>
        private delegate void ScriptFunc(LaserSpotScript script, float d);

        private const int MaxUseSpotNum = 5;
        /// <summary>
        /// Spots each type indexes, in Type order: for example RandomLine and Valley use 4 and Star
        /// uses 5; no entry exceeds MaxUseSpotNum.
        /// </summary>
        private static int[] SpotNumByType = new int[(int)Type.Max] { 1, 4, 2, 3, 4, 4, 1, 5 };
        /// <summary>
        /// Entries follow the Type order, so scriptFuncs[(int)type] picks the function; a type of
        /// Max has no entry here.
        /// </summary>
        private static ScriptFunc[] scriptFuncs = new ScriptFunc[(int)Type.Max] 
        {
            NormalLineScript,
            RandomLineScript,
            Test2Script,
            Test3Script,
            ValleyScript,
            CurtainScript,
            FrontCircleScript,
            StarScript
        };

        protected Random rand;
        protected List<LaserSpot> spots;
        private bool alive;
        /// <summary>
        /// Milliseconds summed by Update since StartScript; each script's phases compare against
        /// it.
        /// </summary>
        private float frame;
        private Type type = Type.Max;

        /// <summary>
        /// at is the base point, look the view direction, and left and up are derived from look in
        /// Initialize.
        /// </summary>
        protected Microsoft.Xna.Framework.Vector3 at;
        protected Microsoft.Xna.Framework.Vector3 look;
        protected Microsoft.Xna.Framework.Vector3 left;
        protected Microsoft.Xna.Framework.Vector3 up;
        private LaserVisualizerParam visualizerParam;

        public LaserSpotScript(LaserVisualizerParam param, Random rand)
        {
            this.rand = rand;
            spots = new List<LaserSpot>(MaxUseSpotNum);
            // Starts with type Max and zero vectors, so Initialize with a real type must run
            // before StartScript or Update.
            Initialize(Type.Max, Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero);
            visualizerParam = param;
        }

        public void Initialize(Type type, Microsoft.Xna.Framework.Vector3 at, Microsoft.Xna.Framework.Vector3 look)
        {
            // Clears the spots so that they can be refilled for the new type, and resets frame so
            // the phases start from zero.
            spots.Clear();
            alive = true;
            frame = 0f;
            this.type = type;
            this.at = at;
            this.look = look;
            // Example: look (0,0,-1) gives left (-1,0,0) and up (0,1,0); neither result is
            // normalized, and both have zero length when look is parallel to the Y axis.
            this.left = Microsoft.Xna.Framework.Vector3.Cross(Microsoft.Xna.Framework.Vector3.UnitY, look);
            this.up = Microsoft.Xna.Framework.Vector3.Cross(look, left);
        }

        public bool Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            float d = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The script runs before d is added, so a check such as frame < 250 sees the time at
            // the start of this step.
            scriptFuncs[(int)type](this, d);
            frame += d;
            alive = false;
            for (int i = 0; i < spots.Count; i++)
            {
                // alive becomes true if any spot's Update returns true; with no spots it stays
                // false and the list is cleared.
                alive |= spots[i].Update(gameTime);
            }
            if (!alive)
            {
                spots.Clear();
            }
            return alive;
        }

        private static void NormalLineScript(LaserSpotScript script, float d)
        {
            // LaserSpot is a reference type, since its fields are assigned through list elements,
            // so writes to spot change the stored object.
            LaserSpot spot = script.spots[0];
            if (d == 0f)
            {
                spot.ActivePointNum = 1;
                spot.AxisRotRadian = 0f;
                spot.AxisRotRadianSpeed = 0f;
                spot.Color = script.GetRandColor();
                spot.MaxLength = 1000f;
                spot.Mode = LaserSpot.MODE.Rotate;
                spot.MaxCornRadian = 0f;
                // X spans -100 to 100 and Y spans -50 to 50 around at; for example NextDouble 0.75
                // gives (0.75-0.5)·2·100 = 50.
                spot.Position = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f * 100f, ((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, 0f) + script.at;
                Microsoft.Xna.Framework.Vector3 v = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, ((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, 0f) + script.at;
                // Points the beam from its start toward a second random point within 50 of at.
                spot.Axis = Microsoft.Xna.Framework.Vector3.Normalize(v - spot.Position );
                spot.Speed = 20f;
            }
            else if (script.frame < 2000f)
            {
                // Each timed step before 2000 ms sets Stop; nothing is changed after that.
                spot.Stop = true;
            }
        }
        private static void RandomLineScript(LaserSpotScript script, float d)
        {
            if (d == 0f)
            {
                // All spots share one start point, and each gets its own random direction below.
                Microsoft.Xna.Framework.Vector3 pos = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f * 100f, ((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, 0f) + script.at;
                for (int i = 0; i < script.spots.Count; i++)
                {
                    LaserSpot spot = script.spots[i];
                    spot.ActivePointNum = 1;
                    spot.AxisRotRadian = 0f;
                    spot.AxisRotRadianSpeed = 0f;
                    spot.Color = script.GetRandColor();
                    spot.MaxLength = 500f;
                    spot.Mode = LaserSpot.MODE.Normal;
                    spot.MaxCornRadian = 0f;
                    spot.Position = pos;
                    Microsoft.Xna.Framework.Vector3 pos2 = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, ((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, 0f) + script.at;
                    spot.Axis = Microsoft.Xna.Framework.Vector3.Normalize(pos2 - spot.Position);
                }
            }
            else if (script.frame < 2000f)
            {
                // Each 500 ms window drives one spot: at frame 1230, spot 2 is chosen and 1230 %
                // 500 = 230 ≥ 200, so it is stopped; in the first 200 ms of a window the spot
                // moves.
                int spotNum = (int)script.frame / 500;
                LaserSpot spot = script.spots[spotNum];
                if (script.frame % 500f < 200f)
                {
                    spot.Speed = 20f;
                }
                else
                {
                    spot.Stop = true;
                }
            }
        }
        private static void Test2Script(LaserSpotScript script, float d)
        {
            if (d == 0f)
            {
                Microsoft.Xna.Framework.Graphics.Color color = script.GetRandColor();
                // Only the first two spots are used, with one shared colour and fixed positions
                // 200 apart on X.
                for (int i = 0; i < 2; i++)
                {
                    script.spots[i].ActivePointNum = 16;
                    script.spots[i].Axis = new Microsoft.Xna.Framework.Vector3(0f, 1f, 0f);
                    script.spots[i].AxisRotRadian = 0f;
                    script.spots[i].Color = color;
                    script.spots[i].MaxLength = 1000f;
                    script.spots[i].Mode = LaserSpot.MODE.Rotate;
                    script.spots[i].MaxCornRadian = Microsoft.Xna.Framework.MathHelper.ToRadians(30f);
                    script.spots[i].Speed = 20f;
                }
                script.spots[0].Position = new Microsoft.Xna.Framework.Vector3(-100f, -50f, -100f);
                script.spots[1].Position = new Microsoft.Xna.Framework.Vector3(100f, -50f, -100f);
            }
            else if (script.frame < 250f)
            {
                // Phases: the angle grows before 250 ms, holds until 500, shrinks until 750, and
                // both spots are stopped until 1000.
                script.spots[0].CornRadianSpeed = 0.001f;
                script.spots[1].CornRadianSpeed = 0.001f;
            }
            else if (script.frame < 500f)
            {
            }
            else if (script.frame < 750f)
            {
                script.spots[0].CornRadianSpeed = -0.001f;
                script.spots[1].CornRadianSpeed = -0.001f;
            }
            else if (script.frame < 1000f)
            {
                script.spots[0].Stop = true;
                script.spots[1].Stop = true;
            }
        }
        private static void Test3Script(LaserSpotScript script, float d)
        {
            if (d == 0f)
            {
                Microsoft.Xna.Framework.Graphics.Color color = script.GetRandColor();
                // Three spots with a shared colour, each also turning its axis at 0.005.
                for (int i = 0; i < 3; i++)
                {
                    script.spots[i].ActivePointNum = 8;
                    script.spots[i].Axis = new Microsoft.Xna.Framework.Vector3(0f, 1f, 0f);
                    script.spots[i].AxisRotRadian = 0f;
                    script.spots[i].AxisRotRadianSpeed = 0.005f;
                    script.spots[i].Color = color;
                    script.spots[i].MaxLength = 1000f;
                    script.spots[i].Mode = LaserSpot.MODE.Rotate;
                    script.spots[i].MaxCornRadian = Microsoft.Xna.Framework.MathHelper.ToRadians(30f);
                }
                script.spots[0].Position = new Microsoft.Xna.Framework.Vector3(-100f, -50f, -100f);
                script.spots[1].Position = new Microsoft.Xna.Framework.Vector3(0f, -50f, -100f);
                script.spots[2].Position = new Microsoft.Xna.Framework.Vector3(100f, -50f, -100f);
            }
            else if (script.frame < 250f)
            {
                script.spots[0].Speed = 20f;
                script.spots[0].CornRadianSpeed = 0.001f;
                script.spots[1].Speed = 20f;
                script.spots[1].CornRadianSpeed = 0.001f;
                script.spots[2].Speed = 20f;
                script.spots[2].CornRadianSpeed = 0.001f;
            }
            else if (script.frame < 500f)
            {
            }
            else if (script.frame < 750f)
            {
                // Reversal and stopping are staggered by 250 ms per spot: spot 0 reverses at 500
                // and stops at 750, spot 1 follows at 750 and 1000, and spot 2 at 1000 and 1250.
                script.spots[0].CornRadianSpeed = -0.001f;
            }
            else if (script.frame < 1000f)
            {
                script.spots[1].CornRadianSpeed = -0.001f;
                script.spots[0].Stop = true;
            }
            else if (script.frame < 1250f)
            {
                script.spots[2].CornRadianSpeed = -0.001f;
                script.spots[1].Stop = true;
            }
            else if (script.frame < 1500f)
            {
                script.spots[2].Stop = true;
            }
        }
        private static void ValleyScript(LaserSpotScript script, float d)
        {
            if (d == 0f)
            {
                Microsoft.Xna.Framework.Graphics.Color color = script.GetRandColor();
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].ActivePointNum = 8;
                    // The axis starts at zero and gets its direction once the sweep phase begins
                    // at 500 ms.
                    script.spots[i].Axis = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
                    script.spots[i].AxisRotRadian = 0f;
                    script.spots[i].AxisRotRadianSpeed = 0.005f;
                    script.spots[i].Color = color;
                    script.spots[i].MaxLength = 1000f;
                    script.spots[i].Mode = LaserSpot.MODE.Rotate;
                    script.spots[i].MaxCornRadian = Microsoft.Xna.Framework.MathHelper.ToRadians(5f);
                }
                script.spots[0].Position = new Microsoft.Xna.Framework.Vector3(-100f, 75f, -100f);
                script.spots[1].Position = new Microsoft.Xna.Framework.Vector3(-100f, 25f, -100f);
                script.spots[2].Position = new Microsoft.Xna.Framework.Vector3(-100f, -25f, -100f);
                script.spots[3].Position = new Microsoft.Xna.Framework.Vector3(-100f, -75f, -100f);
            }
            else if (script.frame < 500f)
            {
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].Speed = 20f;
                    script.spots[i].CornRadianSpeed = 0.001f;
                }
            }
            else if (script.frame < 3500f)
            {
                // One full sweep takes 3000 ms: at frame 1250, t = 2π·750/3000 = π/2, giving X 0.5
                // and Z 0, so after normalizing, even spots point along +X.
                float t = Microsoft.Xna.Framework.MathHelper.TwoPi * (script.frame - 500f) / 3000f;
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].Axis.X = (float)System.Math.Sin((double)t) * 0.5f;
                    script.spots[i].Axis.Z = (float)System.Math.Abs(System.Math.Cos((double)t)) * 0.5f;
                    if (i % 2 == 1)
                    {
                        // Odd spots mirror the even ones, so the stacked beams alternate
                        // direction; Y stays zero.
                        script.spots[i].Axis = -script.spots[i].Axis;
                    }
                    script.spots[i].Axis.Normalize();
                }
            }
            else if (script.frame < 4000f)
            {
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].CornRadianSpeed = -0.001f;
                }
            }
            else if (script.frame < 4500f)
            {
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].Stop = true;
                }
            }
        }
        private static void CurtainScript(LaserSpotScript script, float d)
        {
            if (d == 0f)
            {
                Microsoft.Xna.Framework.Graphics.Color color = script.GetRandColor();
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].ActivePointNum = 8;
                    // Aims down and backward: with look (0,0,-1) and up (0,1,0), -up - 2·look is
                    // (0,-1,2), about (0,-0.447,0.894) once normalized.
                    script.spots[i].Axis = Microsoft.Xna.Framework.Vector3.Normalize(-script.up + script.look * -2f);
                    script.spots[i].AxisRotRadian = 0f;
                    script.spots[i].AxisRotRadianSpeed = 0.005f;
                    script.spots[i].Color = color;
                    script.spots[i].MaxLength = 1000f;
                    script.spots[i].Mode = LaserSpot.MODE.Rotate;
                    script.spots[i].MaxCornRadian = Microsoft.Xna.Framework.MathHelper.ToRadians(2.5f);
                }
                // The four spots sit 200 along look and 100 up from at, spread along left at 50,
                // 17, -17 and -50.
                Microsoft.Xna.Framework.Vector3 pos = script.at + script.look * 200f + script.up * 100f;
                script.spots[0].Position = pos + script.left * 50f;
                script.spots[1].Position = pos + script.left * 17f;
                script.spots[2].Position = pos + script.left * -17f;
                script.spots[3].Position = pos + script.left * -50f;
            }
            else if (script.frame < 1000f)
            {
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].Speed = 20f;
                    script.spots[i].CornRadianSpeed = 0.001f;
                }
            }
            else if (script.frame < 2000f)
            {
                // The angle scales with d, so between 1000 and 2000 ms the axes turn about
                // 0.0005·1000 = 0.5 radians around left in total.
                Microsoft.Xna.Framework.Matrix m = Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(script.left, 0.0005f * d);
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].Axis = Microsoft.Xna.Framework.Vector3.Transform(script.spots[i].Axis, m);
                }
            }
            else if (script.frame < 2500f)
            {
                for (int i = 0; i < script.spots.Count; i++)
                {
                    script.spots[i].Stop = true;
                }
            }
        }
        private static void FrontCircleScript(LaserSpotScript script, float d)
        {
            LaserSpot spot = script.spots[0];
            if (d == 0f)
            {
                spot.ActivePointNum = 3;
                spot.AxisRotRadian = 0f;
                spot.AxisRotRadianSpeed = 0.01f;
                spot.Color = script.GetRandColor();
                spot.MaxLength = 1000f;
                spot.Mode = LaserSpot.MODE.Rotate;
                spot.MaxCornRadian = Microsoft.Xna.Framework.MathHelper.ToRadians(45f);
                spot.CornRadianSpeed = 0.01f;
                spot.Position = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f * 100f, ((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, 0f) + script.at;
                // A single beam aimed opposite the look direction, with three points and a 45°
                // limit.
                spot.Axis = -script.look;
                spot.Speed = 20f;
            }
            else if (script.frame < 5000f)
            {
            }
            else
            {
                // The beam keeps running for 5000 ms, after which every step sets Stop.
                spot.Stop = true;
            }
        }
        private static void StarScript(LaserSpotScript script, float d)
        {
            if (d == 0f)
            {
                // Each component lies in [-1, 1) before normalizing; with the random angle below,
                // it gives the star a random orientation.
                Microsoft.Xna.Framework.Vector3 axis = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f, ((float)script.rand.NextDouble() - 0.5f) * 2f, ((float)script.rand.NextDouble() - 0.5f) * 2f);
                axis.Normalize();
                Microsoft.Xna.Framework.Matrix m = Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(axis, (float)script.rand.NextDouble() * Microsoft.Xna.Framework.MathHelper.TwoPi);
                Microsoft.Xna.Framework.Vector3 u = Microsoft.Xna.Framework.Vector3.Transform(script.up, m);
                Microsoft.Xna.Framework.Vector3 w = Microsoft.Xna.Framework.Vector3.Transform(script.left, m);

                Microsoft.Xna.Framework.Vector3 pos = new Microsoft.Xna.Framework.Vector3(((float)script.rand.NextDouble() - 0.5f) * 2f * 100f, ((float)script.rand.NextDouble() - 0.5f) * 2f * 50f, 0f) + script.at;
                for (int i = 0; i < 5; i++)
                {
                    float angle = i * Microsoft.Xna.Framework.MathHelper.TwoPi / 5f;
                    // Connecting each corner to the one two places ahead traces a five-pointed
                    // star: for i = 4, angle2 is 6·72° mod 360° = 72°.
                    float angle2 = (i + 2) * Microsoft.Xna.Framework.MathHelper.TwoPi / 5f % Microsoft.Xna.Framework.MathHelper.TwoPi;
                    float x0 = (float)System.Math.Sin((double)angle);
                    float x2 = (float)System.Math.Sin((double)angle2);
                    float y0 = (float)System.Math.Cos((double)angle);
                    float y2 = (float)System.Math.Cos((double)angle2);
                    LaserSpot spot = script.spots[i];
                    spot.ActivePointNum = 1;
                    spot.MaxLength = 1000f;
                    spot.Mode = LaserSpot.MODE.Rotate;
                    Microsoft.Xna.Framework.Vector3 pos0 = pos + u * x0 * 20f + w * y0 * 20f;
                    // Corners lie 20 units from the centre, measured along the rotated up and left
                    // vectors.
                    Microsoft.Xna.Framework.Vector3 pos2 = pos + u * x2 * 20f + w * y2 * 20f;
                    spot.Axis = Microsoft.Xna.Framework.Vector3.Normalize(pos2 - pos0);
                    // Each beam starts 100 units behind its corner, along its own direction.
                    spot.Position = pos0 - spot.Axis * 100f;
                }
            }
            else if (script.frame < 2500f)
            {
                // One more spot gets speed every 500 ms, spot 0 to spot 4, before 2500 ms; after
                // that every spot is stopped.
                int spotNum = (int)script.frame / 500;
                LaserSpot spot = script.spots[spotNum];
                spot.Speed = 20f;
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    script.spots[i].Stop = true;
                }
            }
        }

        public static int GetSpotNumByType(Type type)
        {
            // Max and any type after it report zero spots.
            return (type < Type.Max) ? SpotNumByType[(int)type] : 0;
        }
        public void AddSpot(LaserSpot spot)
        {
            // The limit of five holds for every type, whatever the type's own count.
            if (spots.Count >= MaxUseSpotNum)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            this.spots.Add(spot);
        }

        public void StartScript()
        {
            // frame stays at zero here, so the first Update's phase checks start from the
            // beginning.
            scriptFuncs[(int)type](this, 0f);
        }

        protected Microsoft.Xna.Framework.Graphics.Color GetRandColor()
        {
            // rand.Next(3) returns 0, 1 or 2, so each of the three configured colours is equally
            // likely.
            switch (rand.Next(3))
            {
            case 0: return visualizerParam.LaserColor0;
            case 1: return visualizerParam.LaserColor1;
            case 2: return visualizerParam.LaserColor2;
            default: return Microsoft.Xna.Framework.Graphics.Color.Black;
            }
        }
    }
}
