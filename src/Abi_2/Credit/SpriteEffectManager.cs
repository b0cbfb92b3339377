/*
 * Plays named sprite animation sequences from a fixed pool of 100 effect slots, rendered through a
 * GPU particle system. SetEffect claims the first slot whose Sequence is null, fills it and
 * returns it to the caller. Each Update copies the camera matrices to the particle system and
 * renderer, then walks every slot: an enabled slot has its timer advanced and is queued with the
 * renderer, and a slot whose IsEnable has turned false is freed. LoadContent must run before
 * Update, Draw or SetEffect, because it creates the particle system, the effect data and the
 * renderer. Camera must also be assigned before Update, since Update reads its View and
 * Projection.
 */
using Hound.Graphics;
using Hound.Graphics.SceneGraph;
using Hound.Graphics.SpriteEffect;
using Hound.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Credit
{
    /// <summary>
    /// エフェクト表示マネージャー
    /// </summary>
    public class SpriteEffectManager : HierarchicalDrawableComponent
    {
        /// <summary>最大同時表示可能数</summary>
        private const int maxeffect = 100;

        /// <summary>ステージ情報</summary>
        private Stage stage;

        /// <summary>フィールド生成パラメータ</summary>
        private Abi_2_Library.Stage.FieldCreationParameters paramater;

        /// <summary>粒子</summary>
        private GpuParticle Particlesystem;

        /// <summary>テクスチャ</summary>
        private Texture2D ParticleTex;

        /// <summary>Content管理クラス</summary>
        private ContentManager content;

        /// <summary>エフェクトリスト</summary>
        private SpriteEffect[] Effectlist;

        /// <summary>描画</summary>
        private SpriteEffectRender Render;

        /// <summary>エフェクトデータ</summary>
        private SpriteEffectData effectdata;

        /// <summary>
        /// カメラ
        /// </summary>
        public SceneGraphCamera Camera { set { this.camera = value; } }

        /// <summary>カメラ</summary>
        private SceneGraphCamera camera;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">Game</param>
        /// <param name="stage">Stage</param>
        public SpriteEffectManager(Game game, Stage stage)
            : base(game)
        {
            // The stage must be non-null here, because its field parameters are read at once.
            this.stage = stage;
            paramater = stage.StageData.FieldParameters;
            // Every slot is created up front and reused. A slot counts as free exactly when its
            // Sequence is null, which is the test SetEffect uses.
            Effectlist = new SpriteEffect[maxeffect];
            for (int i = 0; i < Effectlist.Length; i++)
            {
                Effectlist[i] = new SpriteEffect();
            }
        }

        /// <summary>
        /// コンテンツ割当
        /// </summary>
        protected override void LoadContent()
        {
            // A private ContentManager with the game's root directory lets UnloadContent unload
            // only these assets without touching the game's shared content.
            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;
            ParticleTex = content.Load<Texture2D>("image/effect_set01");

            // The particle system gets the loaded texture and is added to this component's
            // Components collection. UnloadContent removes it from that collection before
            // disposing it.
            Particlesystem = new GpuParticle(Game, 1024);
            Particlesystem.Texture = ParticleTex;

            Components.Add(Particlesystem);

            effectdata = content.Load<SpriteEffectData>("Effect/Animation");
            // The renderer is sized with the same maxeffect count as the slot array, so every slot
            // can be queued in one frame.
            Render = new SpriteEffectRender(effectdata, Particlesystem, maxeffect);


            
            Particlesystem.DrawOrder = 0;



            base.LoadContent();
        }

        /// <summary>
        /// 割当終了
        /// </summary>
        protected override void UnloadContent()
        {
            // Dependent objects are released before what they use: the renderer, then the effect
            // data, then the particle system (removed from Components first), then the texture.
            // The content manager is unloaded last. Each field is nulled, so a repeated call skips
            // what is already gone.
            if (Render != null)
            {
                Render.Dispose();
                Render = null;
            }
            if (effectdata != null)
            {
                effectdata.Dispose();
                effectdata = null;
            }

            if (Particlesystem != null)
            {
                Components.Remove(Particlesystem);
                Particlesystem.Dispose();
                Particlesystem = null;
            }
            if (ParticleTex != null)
            {
                ParticleTex.Dispose();
                ParticleTex = null;
            }
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }

            base.UnloadContent();
        }

        /// <summary>
        /// 開放
        /// </summary>
        /// <param name="disposing">Explicit Disposeであるか</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gameTime">ゲーム時間情報</param>
        public override void Update(GameTime gameTime)
        {
            // The camera matrices are pushed every frame, so camera movement takes effect on the
            // next Update.
            Particlesystem.View = this.camera.View;
            Particlesystem.Projection = this.camera.Projection;

            Render.View = this.camera.View;
            Render.Projection = this.camera.Projection;


            for (int i = 0; i < Effectlist.Length; i++)
            {
                if (Effectlist[i].Sequence != null)
                {
                    if (Effectlist[i].IsEnable)
                    {
                        // TimeSpan.Milliseconds is the whole-millisecond component of the elapsed
                        // time. For example, a 16.7 ms frame adds 16 to the timer.
                        Effectlist[i].Timer += gameTime.ElapsedGameTime.Milliseconds;
                        // Active slots are handed to the renderer again on every Update. They are
                        // not kept between frames.
                        Render.Add(Effectlist[i]);
                    }
                    else
                    {
                        // Clearing Sequence returns the slot to the free pool for the next
                        // SetEffect.
                        Effectlist[i].Sequence = null;
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime">ゲーム時間情報</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // The renderer draws after the base class has drawn its child components.
            Render.Draw(gameTime);
        }

        /// <summary>
        /// 指定座標、指定角度にエフェクトを表示する
        /// </summary>
        /// <param name="position">座標</param>
        /// <param name="angle">角度</param>
        /// <param name="scale">スケール</param>
        /// <param name="Sequence">シーケンスの名前</param>
        public SpriteEffect SetEffect(Vector3 position, float angle, float scale, string Sequence)
        {
            // The sequence is looked up by name. If the lookup yields null, no slot is claimed and
            // null is returned.
            Sequence ef = effectdata.Sequence[Sequence];
            if(ef != null)
            for (int i = 0; i < Effectlist.Length; i++)
            {
                if (Effectlist[i].Sequence == null)
                {
                    Effectlist[i].Sequence = ef;
                    Effectlist[i].Position = position;
                    Effectlist[i].Angle = angle;
                    Effectlist[i].Scale = scale;
                    // Resetting the timer makes a reused slot start its sequence from the
                    // beginning.
                    Effectlist[i].Timer = 0;
                    return Effectlist[i];
                }
            }
            // Null also comes back when all 100 slots are in use.
            return null;
        }
    }
}
