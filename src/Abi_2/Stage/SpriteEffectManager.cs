/*
 * Keeps a fixed pool of 100 sprite effect slots and a GPU particle system for a stage, and draws
 * both through the stage camera. LoadContent must run before Update, Draw or SetEffect, because it
 * creates the particle system, loads the effect data and builds the renderer they use. The Camera
 * setter must be given a camera before the first Update. SetEffect claims a free slot by giving it
 * a sequence; each Update advances the timers of enabled slots, hands them to the renderer, and
 * frees slots that are no longer enabled. SetParticleEffect emits eight particle bursts from a
 * rotated point.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Abi_2.Stage;
using Hound.Graphics;
using Hound.Graphics.SpriteEffect;
using Hound;
using Hound.Utility;
using Hound.Debug; 

namespace Abi_2.Stage
{
    public class SpriteEffectManager : HierarchicalDrawableComponent
    {


		private Stage  stage;
		private Abi_2_Library.Stage.FieldCreationParameters paramater;
        private GpuParticle       Particlesystem;  // パーティクルシステム
        private Texture2D         ParticleTex;
		private ContentManager	  content;//コンテンツマネージャ

        /// <summary>
        /// A slot is free while its Sequence is null; SetEffect and Update use that as the only
        /// occupancy marker.
        /// </summary>
        private SpriteEffect[]    Effectlist;  // スプライトエフェクトのリスト
        private SpriteEffectRender    Render;        // レンダリングを行うす
        private SpriteEffectData      effectdata;    // エフェクトデータ

        /// <summary>
        /// Size of the slot pool, also passed to SpriteEffectRender as its capacity.
        /// </summary>
        private const int         maxeffect = 100;  // スプライトエフェクトの登録最大数

		private Hound.Graphics.SceneGraph.SceneGraphCamera camera;
		/// <summary>
		/// Write-only; Update reads View and Projection from this camera every frame.
		/// </summary>
		public Hound.Graphics.SceneGraph.SceneGraphCamera Camera
		{
			set { this.camera = value; } 
		}

		public SpriteEffectManager(Game game, Stage stage) : base(game)
        { 
			this.stage  = stage;
			this.paramater = stage.StageData.FieldParameters;

            // エフェクトのテーブル作成
			Effectlist = new SpriteEffect[maxeffect];
			// Every slot gets an instance up front, so later code indexes slots without null
			// checks and SetEffect reuses these objects instead of allocating.
			for (int i = 0; i < Effectlist.Length; i++)
			{
				Effectlist[i] = new SpriteEffect();
			}
		}

        protected override void LoadContent()
        {
			// A private content manager lets UnloadContent release just this component's assets
			// while sharing the game's root directory.
			content = new ContentManager(Game.Services);

			content.RootDirectory = Game.Content.RootDirectory;

			ParticleTex = content.Load<Texture2D>("image/effect_set01");

			// スプライトエフェクトのレンダラー、パーティクルシステム、エフェクトデータ作成
			Particlesystem = new GpuParticle(Game, 1024);
			Particlesystem.Texture = ParticleTex;
			// Added to this component's Components collection; UnloadContent removes it again
			// before disposing it.
			Components.Add(Particlesystem);
			effectdata = content.Load<SpriteEffectData>("Effect/Animation");
			// Built last because it takes both the loaded effect data and the particle system.
			Render = new SpriteEffectRender(effectdata, Particlesystem, maxeffect);
			Particlesystem.DrawOrder = 0; 

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // Each resource is released only if present and then set to null, so a second unload
            // does nothing; the renderer goes first because it was built from the effect data and
            // particle system.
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

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
			// パーティクルシステムの更新のに行列情報を渡す
			Particlesystem.View = camera.View;
			// The matrices are copied every frame, so camera movement reaches the particles and
			// effects before they update.
			Particlesystem.Projection = camera.Projection; 
			// スプライトエフェクトの更新前に行列情報を渡す
			Render.View = camera.View;
			Render.Projection = camera.Projection;

            // スプライトエフェクトの更新
            for (int i = 0; i < Effectlist.Length; i++)
            {
                // フレーム経過時間計算
                if (Effectlist[i].Sequence != null)
                {
                    // A slot that still has a sequence but is no longer enabled is freed by
                    // clearing its sequence; it is neither timed nor drawn.
                    if (Effectlist[i].IsEnable == true)
                    {
						// Counts whole milliseconds only: ElapsedGameTime.Milliseconds is the
						// millisecond component, so a 16.67 ms frame adds 16.
						Effectlist[i].Timer += gameTime.ElapsedGameTime.Milliseconds;
                        // 描画リストに追加
                        Render.Add(Effectlist[i]);
                    }
                    else
                    {
                        // 終了したエフェクトは解放する
                        Effectlist[i].Sequence = null;
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // The renderer draws after base.Draw, using the effects collected in the preceding
            // Update.
            Render.Draw(gameTime);
        }

        /** スプライトエフェクト生成 */
        public SpriteEffect SetEffect(Vector3 position, float angle, float scale, string Sequence)
        {
            // Looks the sequence up by name in the loaded effect data; a null result returns null
            // without claiming a slot.
            Sequence seq = effectdata.Sequence[Sequence];

            if (seq != null)
            {
                // 最初のインスタンスにセットして返す
                for (int i = 0; i < Effectlist.Length; i++)
                {
                    // 空いてるリストが見つかったら登録
                    if (Effectlist[i].Sequence == null)
                    {
                        // シーケンスを登録
                        Effectlist[i].Sequence = seq;
                        Effectlist[i].Position = position;
                        Effectlist[i].Angle = angle;
                        Effectlist[i].Scale = scale;
                        Effectlist[i].Timer = 0;

                        // The returned object stays in the pool, so SetEffect can hand it out
                        // again once Update has freed it.
                        return Effectlist[i];
                    }
                }
            }

            // Null when the sequence is missing or when all 100 slots hold a sequence.
            return null;
        }

		public void SetParticleEffect(float position, float angle)
		{
			Particle_Parameters param;

			param = new Particle_Parameters();

			// The position argument sets only Z; the point is rotated about Z by angle minus 45
			// degrees, so an angle of 45 degrees in radians leaves it at (0, -1, position).
			Vector3 pos = new Vector3(0f, -1f, position);

			Matrix matrot = Matrix.CreateRotationZ(angle - MathHelper.ToRadians(45.0f));

			param.position = Vector3.Transform(pos, matrot);
			param.life = 2.5f;
			param.anglemax = new Vector2(MathHelper.ToRadians(90.0f), MathHelper.ToRadians(180.0f));
			param.anglemin = new Vector2(MathHelper.ToRadians(270.0f), MathHelper.ToRadians(90.0f));
			param.randomrot = true;
			param.cut = new Vector2(0.0f, 256f);
			param.cutsize = 128f;
			param.scale = 0.2f;
			param.speedmin = 0.005f;
			param.speedmax = 0.05f;
			param.count = 10;
			// The same parameters are emitted eight times with only cut changing: x steps 0, 128,
			// 256, 384 over y 256 and 384, spaced by the cutsize of 128.
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(128.0f, 256f);
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(256.0f, 256f);
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(384.0f, 256f);
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(0.0f, 384f);
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(128.0f, 384f);
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(256.0f, 384f);
			Particlesystem.Emit(ref param);
			param.cut = new Vector2(384.0f, 384f);
			Particlesystem.Emit(ref param);
		}
    }
}
