using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

#if XBOX360
    using Abi_2_Library.Graphics;
#endif
using Abi_2_Library.Utility;

namespace Abi_2.Visualizer.Laser.Objects
{
    /// <summary>
    /// ラインの管理・更新・描画クラス
    /// </summary>
    class LaserManager : IDisposable
    {
        const int MaxRayObjectNum = 1000;

        Game game;

        /// <summary>ライン</summary>
        LaserObject[] rayObjects;

        System.Random rand;

        int activeLineNum;

        Timer addLaserTimer;

        /// <summary>ラインのインスタンシング</summary>
        LaserInstanceManager rayInstanceManager;

        /// <summary>ワールド行列</summary>
        public Matrix World;

        /// <summary>ビュー行列</summary>
        public Matrix View;

        /// <summary>プロジェクション</summary>
        public Matrix Projection;

        /// <summary>カメラの位置</summary>
        public Vector3 CameraPos;

        public Vector3 CameraDir;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LaserManager(Game game)
        {
            this.game = game;
        }

        /// <summary>
        /// コンテント読み込み
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            rand = new System.Random();

            rayObjects = new LaserObject[MaxRayObjectNum];
            for (int i = 0; i < MaxRayObjectNum; i++)
            {
                rayObjects[i] = new LaserObject();
            }

            // インスタンシング
            rayInstanceManager = new LaserInstanceManager(game, MaxRayObjectNum);
            rayInstanceManager.LoadContent(content);

            addLaserTimer = new Timer(150f);
            addLaserTimer.Start();
        }

        public void Dispose()
        {
            if (rayInstanceManager != null)
            {
                rayInstanceManager.Dispose();
                rayInstanceManager = null;
            }

            for (int i = 0; i < MaxRayObjectNum; i++)
            {
                if (rayObjects[i] != null)
                {
                    rayObjects[i].Dispose();
                    rayObjects[i] = null;
                }
            }
        }

        /// <summary>
        /// アップデート
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // 死んでいるオブジェクトの削除。先頭から死んでいるチェックをし、終端にあるオブジェクトと上書いていく
            for (int i = 0; i < activeLineNum; i++)
            {
                LaserObjectRet ret = rayObjects[i].Update(elapsedTime);
                if (!ret.Alive)
                {
                    if (i < activeLineNum - 1)
                    {
                        LaserObject cul = rayObjects[i];
                        rayObjects[i] = rayObjects[activeLineNum - 1];
                        rayObjects[activeLineNum - 1] = cul;
                        i--;
                    }

                    activeLineNum--;
                }
            }

        }

        /// <summary>
        /// 描画
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (activeLineNum == 0) return;

            LineVertex[] dataArray = rayInstanceManager.Particles;
            for (int i = 0; i < activeLineNum; i++)
            {
                SetLineVertex(dataArray, i);
            }
            rayInstanceManager.DrawParticleNum = activeLineNum;
            rayInstanceManager.World = World;
            rayInstanceManager.View = View;
            rayInstanceManager.Projection = Projection;
            rayInstanceManager.CameraDir = CameraDir;
            rayInstanceManager.Draw(gameTime);
        }

        public void AddLine(LaserSpot spot)
        {
            if (activeLineNum == MaxRayObjectNum) return;

            rayObjects[activeLineNum].Initialize();
            for (int i = 0; i < spot.ActivePointNum; ++i)
            {
                if (activeLineNum == MaxRayObjectNum) return;

                LaserPoint p = spot.LaserPoints[i];

                p.Alive = true;
                rayObjects[activeLineNum].Initialize();
                rayObjects[activeLineNum].LaserPoint = p;
                rayObjects[activeLineNum].Length = 1000f;
                activeLineNum++;
            }
        }

        void SetLineVertex(LineVertex[] vertexData, int index)
        {
            LaserObject obj = rayObjects[index];

            vertexData[index].Position = obj.Position;
            vertexData[index].Color0 = obj.LaserPoint.Color;
            vertexData[index].Color1 = obj.LaserPoint.Color.ToVector4();
            vertexData[index].Color1.W = 0;
            vertexData[index].Length = obj.Length;
            vertexData[index].LineNormal = obj.LaserPoint.Normal;
            vertexData[index].Alpha = obj.Alpha;
        }


    }
}
