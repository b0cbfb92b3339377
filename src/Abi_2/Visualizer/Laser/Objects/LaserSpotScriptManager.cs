using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.Laser.Objects
{
    /// <summary>
    /// Runs the laser patterns. AddScript takes the spots a pattern needs from the visualizer's
    /// pool, starts the pattern on them and lights their beams; Update runs every live pattern and
    /// keeps the finished ones for reuse.
    /// </summary>
    class LaserSpotScriptManager
    {
        private LaserVisualizerParam visualizerParam;
        private Random rand = new Random();
        private List<LaserSpotScript> scripts = new List<LaserSpotScript>();
        private Stack<LaserSpotScript> freeScripts = new Stack<LaserSpotScript>();

        public LaserSpotScriptManager(LaserVisualizerParam param)
        {
            visualizerParam = param;
        }

        /// <summary>
        /// Starts a pattern on the spots from firstFree on, and returns how many spots it took
        /// (0 when the pool has too few left).
        /// </summary>
        public int AddScript(LaserSpotScript.Type type, LaserSpot[] spots, int firstFree, LaserManager laserManager, Vector3 lookAt, Vector3 cameraDir)
        {
            int spotNum = LaserSpotScript.GetSpotNumByType(type);
            if (spotNum == 0 || firstFree + spotNum > spots.Length)
            {
                return 0;
            }

            LaserSpotScript script = freeScripts.Count > 0 ? freeScripts.Pop() : new LaserSpotScript(visualizerParam, rand);
            script.Initialize(type, lookAt, cameraDir);
            for (int i = firstFree; i < firstFree + spotNum; i++)
            {
                spots[i].Initialize();
                script.AddSpot(spots[i]);
            }
            // The setup sets ActivePointNum, which AddLine reads, so the beams are lit after it.
            script.StartScript();
            for (int i = firstFree; i < firstFree + spotNum; i++)
            {
                laserManager.AddLine(spots[i]);
            }
            scripts.Add(script);
            return spotNum;
        }

        public void Update(GameTime gameTime)
        {
            for (int i = scripts.Count - 1; i >= 0; i--)
            {
                if (!scripts[i].Update(gameTime))
                {
                    freeScripts.Push(scripts[i]);
                    scripts.RemoveAt(i);
                }
            }
        }
    }
}
