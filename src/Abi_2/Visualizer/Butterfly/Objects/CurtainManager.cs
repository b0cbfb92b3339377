/*
 * Owns every curtain of the butterfly visualizer and draws them all in a single call. LoadContent
 * loads the effect, sums PrimNum over CurtainParam.CurtainInfos and allocates one shared primitive
 * with three vertices per triangle. Each Curtain then writes its own vertex range, and the data is
 * uploaded once. Update spins each curtain, and Draw combines each curtain's rotation with the
 * manager's World and passes the whole matrix array to the effect. LoadContent must run before
 * Update, Draw or Dispose, since they index curtains and curtainWorld. World, View, Projection and
 * AlphaChannel are assigned from outside before each Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// 幕の管理クラス
    /// </summary>
    internal class CurtainManager : IDisposable
    {
        // ゲームアプリケーションインスタンス
        private Game game;

        // Visualizer設定パラメータ
        private ButterflyVisualizerParam visualizerParam;

        // 乱数生成器
        private Random rand;

        // 幕オブジェクト配列
        private Curtain[] curtains;

        // プリミティブ
        private CustomSimplePrimitive<CurtainVertex> prim;

        // エフェクトファイル
        private Effect effect;

        // 描画テクニック
        private EffectTechnique effTechCurtain;

        // 各エフェクトパラメータ
        private EffectParameter effPrmWorld;
        private EffectParameter effPrmView;
        private EffectParameter effPrmProjection;
        private EffectParameter effPrmAlphaChannel;

        // ワールド変換行列
        public Matrix World { private get; set; }

        // ビュー変換行列
        public Matrix View { private get; set; }

        // プロジェクション変換行列
        public Matrix Projection { private get; set; }

        // アルファチャンネルテクスチャ
        public Texture2D AlphaChannel { private get; set; }

        // 扱うプリミティブの総数
        private int primNum;

        // 各幕オブジェクトのワールド変換行列
        private Matrix[] curtainWorld;


        /// <summary>
        /// 初期化メソッド
        /// </summary>
        /// <param name="game">ゲームアプリケーションインスタンスの参照</param>
        /// <param name="visualizerParam">Visualizer設定パラメータの参照</param>
        public CurtainManager(Game game, ButterflyVisualizerParam visualizerParam)
        {
            this.game = game;
            this.visualizerParam = visualizerParam;

            // primNum stays 0 until LoadContent sums the triangle counts from the curtain
            // settings.
            primNum = 0;
        }


        /// <summary>
        /// コンテンツ読込みメソッド
        /// </summary>
        /// <param name="content"></param>
        public void LoadContent(ContentManager content)
        {
            CurtainParam curtainParam = visualizerParam.CurtainParam;

            // 乱数生成器を生成
            rand = new Random();

            // エフェクトファイル読み込み
            effect = content.Load<Effect>("Visualizer/Butterfly/Fx/Curtain");

            // 各要素の参照取得
            effTechCurtain = effect.Techniques["Curtain"];
            // In Draw, World receives an array with one matrix per curtain; each is
            // curtains[i].World * World, so the curtain's own Z rotation is applied before the
            // manager's World.
            effPrmWorld = effect.Parameters["World"];
            effPrmView = effect.Parameters["View"];
            effPrmProjection = effect.Parameters["Projection"];
            effPrmAlphaChannel = effect.Parameters["AlphaChannel"];

            // データ数（プリミティブの総数）を計算
            primNum = 0;
            // n is the number of configured curtains; each one gets a Curtain object and a slot in
            // curtainWorld.
            int n = curtainParam.CurtainInfos.Count;
            for (int i = 0; i < n; i++)
                primNum += curtainParam.CurtainInfos[i].PrimNum;

            // プリミティブを生成
            prim = new CustomSimplePrimitive<CurtainVertex>(game,
                1, CurtainVertex.VertexElements,
                CurtainVertex.SizeInBytes, primNum * 3);

            // 幕オブジェクトを初期化
            int remain = 0;    // 残りのプリミティブ数
            curtains = new Curtain[n];
            // Curtains are built from last to first, while remain counts the triangles already
            // placed, so the vertex ranges are consecutive and never overlap. With PrimNum [4, 2,
            // 3], curtain 2 writes vertices 0–8, curtain 1 writes 9–14 and curtain 0 writes 15–26.
            // SetData comes after this loop so the upload includes every curtain's vertices.
            for (int i = n - 1; i >= 0; i--)
            {
                curtains[i] = new Curtain(
                    curtainParam.CurtainInfos[i].PrimNum,
                    prim.VertexData, remain * 3,
                    curtainParam.CurtainInfos[i].Layer, rand,
                    curtainParam.CurtainInfos[i]);
                remain += curtainParam.CurtainInfos[i].PrimNum;
            }

            // 作成した頂点座標データを転送
            prim.SetData();

            // 各幕オブジェクトのワールド変換行列を格納する配列を初期化
            curtainWorld = new Matrix[n];
        }


        // 破棄処理
        public void Dispose()
        {
            if (prim != null)
            {
                prim.Dispose();
                prim = null;
            }

            // curtains is created in LoadContent, so this loop requires LoadContent to have run;
            // each disposed slot is nulled so a repeated call skips it.
            for (int i = 0; i < curtains.Length; i++)
            {
                if (curtains[i] != null)
                {
                    curtains[i].Dispose();
                    curtains[i] = null;
                }
            }

            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
        }


        /// <summary>
        /// 更新メソッド
        /// </summary>
        /// <param name="gameTime">ゲーム時間情報</param>
        public void Update(GameTime gameTime)
        {
            // 各幕オブジェクトの更新処理
            for (int i = 0; i < curtains.Length; i++)
                curtains[i].Update(gameTime);
        }


        /// <summary>
        /// 描画メソッド
        /// </summary>
        /// <param name="gameTime">ゲーム時間情報</param>
        public void Draw(GameTime gameTime)
        {
            // 幕のワールド変換行列を描画直前に計算
            for (int i = 0; i < curtains.Length; i++)
                curtainWorld[i] = curtains[i].World * World;

            // エフェクトパラメータのセット
            effPrmWorld.SetValue(curtainWorld);
            effPrmView.SetValue(View);
            effPrmProjection.SetValue(Projection);
            effPrmAlphaChannel.SetValue(AlphaChannel);

            // 幕を描画
            prim.Draw(effect, effTechCurtain,
                0, PrimitiveType.TriangleList, primNum);

        }
    }
}
