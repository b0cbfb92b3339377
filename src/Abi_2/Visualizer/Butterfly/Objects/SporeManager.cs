/*
 * Spawns three kinds of particles into a DrawObjectManager on independent random schedules and
 * draws them all with one loaded texture. Dot circles are paced by a Timer, while Keseran and
 * Spark use millisecond accumulators fed by elapsed game time. LoadContent must run before Update
 * or Draw, because it creates the random generator and the manager. Draw copies the camera values,
 * which the owner sets through the write-only properties, onto the manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Utility;


namespace Abi_2.Visualizer.Butterfly.Objects
{
	/// <summary>
	/// 斑を管理するクラス
	/// </summary>
	class SporeManager : IDisposable
	{
		// 最大オブジェクト数
		private const int MaxObjectNum = 10000;



		// Meta情報

		Game game;                                  // ゲーム
		GraphicsDevice graphicsDevice;              // グラフィックデバイス
		Random rand;                                // 乱数


		// 描画部品

		private ButterflyVisualizerParam visualizerParam;       // バタフライのエフェクトパラメータ
		private DrawObjectManager drawObjectManager;            // 描画オブジェクト管理クラス
		/// <summary>
		/// Callers can set these but not read them; they are forwarded to the manager on each Draw,
		/// so they must be set before drawing.
		/// </summary>
		public Matrix World { private get; set; }           // ワールド変換行列
		public Matrix View { private get; set; }            // ビュー変換行列
		public Matrix Projection { private get; set; }      // プロジェクション変換行列
		public Vector3 CameraDir { private get; set; }      // カメラの向き
		public Texture2D Material { private get; set; }     // マテリアル
		Texture2D material;							// 斑のマテリアル

		#region Add
		public Vector3 HeadPosition { get; private set; }       // 先頭位置
		/// <summary>
		/// Started in the constructor with a first length of 500; each later length is random.
		/// </summary>
		private Timer addDotCircleTimer;            // 心臓周りのドットの出力タイマー
		/// <summary>
		/// Starts at 0, so the first UpdateKeseran call adds one Keseran at once and then picks a
		/// random interval.
		/// </summary>
		private float addKeseranTime;               // 足跡追加間隔時間
		private float addKeseranTick;               // 足跡追加時間の加算値
		private float addSparkTime;                 // 燐光追加間隔時間
		private float addSparkTick;                 // 燐光追加時間の加算値
		#endregion



		#region Method
		public SporeManager( Game game, ButterflyVisualizerParam visualizerParam )
		{
			this.game = game;
			this.graphicsDevice = game.GraphicsDevice;
			this.visualizerParam = visualizerParam;
			this.addDotCircleTimer = new Timer(500f);
			addDotCircleTimer.Start();
		}


		/// <summary>
		/// コンテンツのロード
		/// </summary>
		/// <param name="content"></param>
		public void LoadContent(ContentManager content)
		{
			this.rand = new Random();

			// マネージャの読み込み
			this.drawObjectManager = new DrawObjectManager(game, visualizerParam.AnimeParam, MaxObjectNum);
			this.drawObjectManager.LoadContent(content);
			this.material = content.Load<Texture2D>("Visualizer/Butterfly/Texture/flower");
		}


		/// <summary>
		/// リリース
		/// </summary>
		public void Dispose()
		{
			// Fields are nulled after disposal, so a second Dispose call does nothing.
			if ( material != null ) {
				material.Dispose();
				material = null;
			}

			if ( drawObjectManager != null ) {
				drawObjectManager.Dispose();
				drawObjectManager = null;
			}
		}


		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="gameTime"></param>
		public void Update( GameTime gameTime )
		{
			float d = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			// マネージャの更新
			drawObjectManager.Update(gameTime);

			// 心臓周りのドットの追加
			if ( addDotCircleTimer.Tick(gameTime) ) {
				// Reset receives the timer's OverEndTime and a new random length from 250 to 499.
				addDotCircleTimer.Reset(addDotCircleTimer.OverEndTime, (float)rand.Next(250, 500));
				AddDotCircle();
			}

			// 足跡の更新
			UpdateKeseran(d);

			// 燐光の更新
			UpdateSpark(d);
		}


		/// <summary>
		/// 描画処理
		/// </summary>
		public void Draw( GameTime gameTime )
		{
			this.drawObjectManager.World = this.World;
			this.drawObjectManager.View = this.View;
			this.drawObjectManager.Projection = this.Projection;
			this.drawObjectManager.CameraDir = this.CameraDir;
			this.drawObjectManager.Material = this.material;
			this.drawObjectManager.Draw(gameTime, "Image");
		}
		#endregion



		#region Process - Add

		/// <summary>
		/// ドットの円の追加
		/// </summary>
		void AddDotCircle()
		{
			// x and y fall in [-50, 50) and z is 10; the size is 3 to 6, the same on both axes.
			Vector3 p = new Vector3(((float)rand.NextDouble() - 0.5f) * 100f,
									((float)rand.NextDouble() - 0.5f) * 100f,
									10f);		// 心臓から少し前に追加

			float t = (float)rand.NextDouble() * 3f + 3f;
			drawObjectManager.Add(ANIMETYPE.DotCircle, p, new Vector2(t, t), 0, 0f);
		}


		/// <summary>
		/// 足跡の更新
		/// </summary>
		/// <param name="d"></param>
		void UpdateKeseran( float d )
		{
			this.addKeseranTick += d;
			// A loop rather than an if, so a long frame adds one Keseran per elapsed interval. For
			// example, tick 100 with intervals 40 then 30 adds two Keseran and carries 30.
			while ( this.addKeseranTick >= this.addKeseranTime ) {
				this.addKeseranTick -= this.addKeseranTime;
				this.addKeseranTime = rand.Next(25, 57);
				AddKeseran();
			}
		}


		/// <summary>
		/// 足跡の追加
		/// </summary>
		void AddKeseran()
		{
			var p = new Vector3(0f, 0f, 0f);
			// Keseran scale is uniform from 0.25 to 0.75, placed at the origin.
			var t = MathHelper.Lerp(0.25f, 0.75f, (float)rand.NextDouble());
			drawObjectManager.Add(ANIMETYPE.Keseran, p, new Vector2(t, t), 0, 0f);
		}


		/// <summary>
		/// 燐光の更新
		/// </summary>
		/// <param name="d"></param>
		void UpdateSpark( float d )
		{
			this.addSparkTick += d;
			while ( this.addSparkTick >= this.addSparkTime ) {
				this.addSparkTick -= this.addSparkTime;
				// Sparks come far less often than Keseran: 500 to 749 ms between spawns against 25
				// to 56.
				this.addSparkTime = rand.Next(500, 750);
				AddSpark();
			}
		}


		/// <summary>
		/// 燐光の追加
		/// </summary>
		void AddSpark()
		{
			var p = new Vector3(0f, 0f, 0f);
			// Spark size is 4 to 6, the same on both axes.
			var t = (float)rand.NextDouble() * 2f + 4f;
			drawObjectManager.Add(ANIMETYPE.Spark, p, new Vector2(t, t), 0, 0f);
		}
		#endregion
	}
}
