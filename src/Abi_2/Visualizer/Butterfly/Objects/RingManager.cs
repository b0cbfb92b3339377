/*
 * Runs a fixed pool of ten ring objects whose live entries always fill the front of the array.
 * LoadContent must run before Update or Draw, because it creates both the pool and the instanced
 * renderer. Update advances each live ring and swaps finished ones past the live range. It also
 * starts a new ring each time the timer fires. Draw copies each live ring into the renderer's
 * vertex array at the same index, then draws with the matrices set from outside.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Utility;

using Abi_2.Visualizer.Butterfly;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    class RingManager : IDisposable
    {
        /// <summary>
        /// Pool size, also passed as the instance manager's capacity.
        /// </summary>
        const int MaxRingNum = 10;

        Game game;
        ButterflyVisualizerParam visualizerParam;
        RingInstanceManager instanceManager;
        RingObject[] ringObjects;
        /// <summary>
        /// Count of live rings, held at indices 0 to activeObjectNum - 1.
        /// </summary>
        int activeObjectNum;
        Timer addRingTimer;

        /// <summary>
        /// These are write-only from outside and are handed to the instance manager in Draw.
        /// </summary>
        public Matrix World
        {
            private get;
            set;
        }
        public Matrix View
        {
            private get;
            set;
        }
        public Matrix Projection
        {
            private get;
            set;
        }

        public RingManager(Game game, ButterflyVisualizerParam visualizerParam)
        {
            this.game = game;
            this.visualizerParam = visualizerParam;
            addRingTimer = new Timer(5000.0f);
            addRingTimer.Start();
        }

        public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            instanceManager = new RingInstanceManager(game, MaxRingNum);
            instanceManager.LoadContent(content);

            ringObjects = new RingObject[MaxRingNum];
            for (int i = 0; i < MaxRingNum; i++)
            {
                ringObjects[i] = new RingObject();
            }


            // Four rings start at once, with start values 0, 5000, 10000 and 15000, filling four
            // of the ten slots.
            AddRing(0.0f);

            AddRing(5000.0f); // デバッグ
            AddRing(10000.0f); // デバッグ
            AddRing(15000.0f); // デバッグ
        }

        /// <summary>
        /// Each reference is nulled after disposal, so a repeated call skips it.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < MaxRingNum; i++)
            {
                if (ringObjects[i] != null)
                {
                    ringObjects[i].Dispose();
                    ringObjects[i] = null;
                }
            }

            if (instanceManager != null)
            {
                instanceManager.Dispose();
                instanceManager = null;
            }
        }

        public void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // 存在しているエフェクトの更新
            for (int i = 0 ; i < activeObjectNum ; i++)
			{
				// Update returns false for a finished ring. It is swapped with the last live ring,
				// and i steps back so the swapped-in ring is updated in this pass. For example,
				// with three live rings and ring 0 done, the slots become [2, 1, 0], the count
				// becomes 2, and index 0 is visited again.
				if (!ringObjects[i].Update(elapsedTime)) 
				{
                    // ラインナップを先頭に詰める
					if (i < activeObjectNum - 1)
					{
						RingObject ringObject = ringObjects[i];
						ringObjects[i] = ringObjects[activeObjectNum - 1];
						ringObjects[activeObjectNum - 1] = ringObject;
						i--;
					}
					activeObjectNum--;
				}
			}

            // When Tick reports true, the timer is reset and a ring starts, unless the pool is
            // full.
            if (addRingTimer.Tick(gameTime))
            {
                addRingTimer.ResetOver();
                AddRing(0.0f);
            }
        }

        public void Draw(GameTime gameTime)
        {
            // The particle count is rebuilt each frame to match the live rings.
            instanceManager.DrawParticleNum = 0;
            RingVertex[] vertexData = instanceManager.Particles;
            for (int i = 0; i < activeObjectNum; i++)
            {
                SetVertex(vertexData, i);
                instanceManager.DrawParticleNum += 1;
            }

            instanceManager.World = World;
            instanceManager.View = View;
            instanceManager.Projection = Projection;
            instanceManager.Draw(gameTime, "Ring");
        }

        void SetVertex(RingVertex[] vertexData, int index)
        {
            RingObject ringObject = ringObjects[index];

            vertexData[index].Position = ringObject.Position;
            vertexData[index].Color = new Color(0x50, 0x60, 0x00, 0x60);
            vertexData[index].RadiusW = visualizerParam.RingParam.RadiusW;
            vertexData[index].RadiusH = visualizerParam.RingParam.RadiusH;
            vertexData[index].Depth = ringObject.Depth;
        }

        void AddRing(float gameTime)
        {
			// When the pool is full, the request is dropped.
			if (activeObjectNum == MaxRingNum) return;

            // Slots are reused, so each one is reinitialised before it starts.
            ringObjects[activeObjectNum].Initialize();
            ringObjects[activeObjectNum].Start(gameTime);
            activeObjectNum++;
        }
    }
}
