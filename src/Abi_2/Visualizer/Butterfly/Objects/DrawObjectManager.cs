/*
 * Keeps a fixed pool of animated sprite objects and feeds the live ones to an instanced renderer.
 * The first activeObjectNum entries of drawObjects are live. Add claims the next free slot, Update
 * advances each live object and moves finished ones out of the live range, and Draw copies the
 * live objects into DrawObjectInstanceManager's vertex array before forwarding the matrices,
 * camera direction and material. LoadContent must run before Add or Dispose, as it creates both
 * the pool and the renderer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    class DrawObjectManager : IDisposable
    {
        Game game;
        Random rand;
        AnimeParam animeParam;
        DrawObject[] drawObjects;
        /// <summary>
        /// Number of live objects; indices below it are live, and the rest are free for reuse.
        /// </summary>
        int activeObjectNum;
        DrawObjectInstanceManager drawObjectInstanceManager;
        int objectNum;
        /// <summary>
        /// Forwarded unchanged to the instance manager on each Draw.
        /// </summary>
        public Vector3 CameraDir;

        public Matrix World { private get; set; }
        public Matrix View { private get; set; }
        public Matrix Projection { private get; set; }
        public Texture2D Material { private get; set; }
        public Color StemColor { private get; set; }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">ゲームインスタンス</param>
        /// <param name="animeParam">アニメーションパラメーター</param>
        /// <param name="objectNum">オブジェクト数</param>
        public DrawObjectManager(Game game, AnimeParam animeParam, int objectNum)
        {
            this.game = game;
            this.animeParam = animeParam;
            this.objectNum = objectNum;
        }

        /// <summary>
        /// リソースの読み込み
        /// </summary>
        /// <param name="content">コンテンツ管理者</param>
        public void LoadContent(ContentManager content)
        {
            rand = new Random();
            // Every object is allocated once here and shares one Random; Add reuses these objects
            // rather than allocating new ones.
            drawObjects = new DrawObject[objectNum];
            for (int i = 0; i < objectNum; i++)
            {
                drawObjects[i] = new DrawObject(rand);
            }
            drawObjectInstanceManager = new DrawObjectInstanceManager(game, objectNum);
            drawObjectInstanceManager.LoadContent(content);
        }

        /// <summary>
        /// リソースの開放処理
        /// </summary>
        public void Dispose()
        {
            // Disposes only the instance manager, which exists only after LoadContent has run.
            drawObjectInstanceManager.Dispose();
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Elapsed time is passed to each object in milliseconds.
            float elamsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            for(int i = 0; i < activeObjectNum; i++)
            {
                // Swap-remove: a finished object trades places with the last live one, and i--
                // re-checks the slot. E.g. with 3 live and slot 0 finished, slots 0 and 2 swap and
                // the count drops to 2; slot 0 then holds an object not yet updated this frame.
                // The order of live objects is not kept.
                if (!drawObjects[i].Update(elamsed))
                {
                    if(i < activeObjectNum - 1)
                    {
                        //入れ替え
                        DrawObject tmp = drawObjects[i];
                        drawObjects[i] = drawObjects[activeObjectNum-1];
                        drawObjects[activeObjectNum-1] = tmp;
                        i--;
                    }
                    activeObjectNum--;
                }

            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        /// <param name="tech">テクニック</param>
        public void Draw(GameTime gameTime, string tech)
        {
            if (activeObjectNum == 0) return;

            // Vertex slot i mirrors pool slot i, so only the first activeObjectNum entries are
            // rewritten, and DrawParticleNum limits drawing to them.
            DrawObjectVertex[] vd = drawObjectInstanceManager.Particles;
            for (int i = 0; i < activeObjectNum; i++)
            {
                SetVertex(vd, i);
            }
            drawObjectInstanceManager.DrawParticleNum = activeObjectNum;

            // These properties are forwarded on every Draw, so they must be set before Draw is
            // called.
            drawObjectInstanceManager.World = World;
            drawObjectInstanceManager.View = View;
            drawObjectInstanceManager.Projection = Projection;
            drawObjectInstanceManager.CameraDir = CameraDir;
            drawObjectInstanceManager.Material = Material;
            drawObjectInstanceManager.Draw(gameTime,tech);

        }

        /// <summary>
        /// 頂点情報にセット
        /// </summary>
        /// <param name="vertexData">設定先頂点配列</param>
        /// <param name="index">インデックス</param>
        void SetVertex(DrawObjectVertex[] vertexData, int index)
        {
            DrawObject os = drawObjects[index];
            // The rendered position is the object's base position plus its offset.
            vertexData[index].Position = os.Position + os.PosOfs;
            vertexData[index].Uv0 = os.Uv0;
            vertexData[index].Uv1 = os.Uv1;
            vertexData[index].Layer = os.Layer;
            vertexData[index].Size = os.Size;
            vertexData[index].RotRadian = os.RotationRadian;
            vertexData[index].Scale = os.Scale;
            vertexData[index].Alpha = os.Alpha;
            // A horizontal flip is done by negating the X scale, e.g. 1.5 becomes -1.5.
            if (os.RevH)
            {
                vertexData[index].Scale.X = -vertexData[index].Scale.X;
            }
        }

        /// <summary>
        /// オブジェクトの追加
        /// </summary>
        /// <param name="animeType">アニメーションタイプ</param>
        /// <param name="pos">位置</param>
        /// <param name="size">サイズ</param>
        /// <param name="layer">レイヤ</param>
        /// <param name="rotRad">回転角(ラジアン)</param>
        public void Add(ANIMETYPE animeType, Vector3 pos, Vector2 size, int layer, float rotRad)
        {
            // When the pool is full, the request is dropped without notice.
            if (activeObjectNum == objectNum) return;
            //使用していないオブジェクトから使用する
            DrawObject os = drawObjects[activeObjectNum];
            //初期化
            os.Initialize();
            // The enum value is used as an index into AnimeList, so each ANIMETYPE used here needs
            // an entry there.
            os.animeKeys = animeParam.AnimeList[(int)animeType];
            os.Position = pos;
            os.Size = size;
            os.Layer = layer;
            os.AnimeType = animeType;
            os.RotationRadian = rotRad;
            //開始(有効化)
            os.Start();
            // Incrementing the count makes the slot live, so Update advances it from the next call
            // on.
            activeObjectNum++;
        }
    }
}
