/*
 * Renders a music-driven mirror-ball scene. Update moves the scene centre and yaw from sample
 * averages and rebuilds the camera matrices. It then picks a visible layout slot for each of five
 * ball types and advances the lights and both ball sets. Draw uses those results in two passes:
 * ball set 1 goes into one face of the solar system's reflection cube, then the solar system and
 * ball set 0 go into a 960x540 surface that the scale-up filter draws to the screen. LoadContent
 * creates the balls, lights and layout, so it must run before Update, and Update must run before
 * Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Abi_2.Visualizer.MirrorBall.Objects;
using Abi_2.Effects;
using Abi_2_Library.Visualizer;
using Abi_2_Library.Media;
using Abi_2_Library.Graphics;
using Abi_2.Stage;

namespace Abi_2.Visualizer.MirrorBall {
	/// <summary>
	/// A point light that circles basePos around a fixed axis at a random per-instance speed.
	/// </summary>
	class Light {
		private Vector3 basePos;
		private Vector3 axis;
		private Vector3 pos;
		private float speed;
		private float radian;

		public Light(Vector3 pos, Vector3 axis, Random rand) {
			this.basePos = pos;
			this.axis = axis;

			// NextDouble is in [0,1), so speed is in [0.001, 0.002) radians per millisecond. At
			// 0.001, one full turn takes about 6283 ms.
			this.speed = (((float)rand.NextDouble() / 2.0f) + 0.5f) * 0.002f;
		}

		public void Update(GameTime gameTime) {
			float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			radian += time * speed;

			// Rotates the original base position by the total angle so far, so no rounding drift
			// builds up. pos stays at zero until the first Update.
			pos = Vector3.Transform(basePos, Matrix.CreateFromAxisAngle(axis, radian));
		}

		public Vector3 GetPosition() {
			return pos;
		}

		public Color GetColor() {
			Color color = new Color();
			return color;
		}
	}

	/// <summary>
	/// 配置構造体
	/// </summary>
	class MirrorBallLayout {
		/// <summary>
		/// 配置座標
		/// </summary>
		public Vector3 Position { get; set; }

		/// <summary>
		/// ミラーボールインデックス
		/// </summary>
		public int MirrorBallID { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="id"></param>
		public MirrorBallLayout(Vector3 pos, int id) {
			// Binds a world position to the ball type (0 to 4) that may be placed there.
			Position = pos;
			MirrorBallID = id;
		}
	}

	public class MirrorBallVisualizer : Abi_2.Stage.Visualizer {
		/// <summary>
		/// シーンの初期バッファ幅
		/// </summary>
		const int SceneBackBufferWidth = 960;
		/// <summary>
		/// シーンの初期バッファ高さ
		/// </summary>
		const int SceneBackBufferHeight = 540;

		private enum BallType : int {
			High = 0,
			Low,
			Max
		}

		/// <summary>
		/// センタリングの最大値(水平方向)
		/// </summary>
		const float MaxCenterLenH = 75.0f * 2.0f;
		/// <summary>
		/// センタリングの最大値(垂直方向)
		/// </summary>
		const float MaxCenterLenV = 75.0f;
		/// <summary>
		/// コンテンツ
		/// </summary>
		private ContentManager content;

		/// <summary>
		/// ランダムオジェクト
		/// </summary>
		private Random rand;

		/// <summary>
		/// 音楽情報
		/// </summary>
		private VisualizationData visualizationdata;
		/// <summary>
		/// スプライトバッチ
		/// </summary>
		private SpriteBatch spriteBatch;


		/// <summary>
		/// ミラーボール
		/// </summary>
		private Ball[][] balls;

		/// <summary>
		/// ミラーボールのパーティクルマネジャー
		/// </summary>
		private CommonParticleManager[] particleManagers;

		/// <summary>
		/// ビュー空間へのカメラ座標
		/// </summary>
		private Vector3 camAt;
		/// <summary>
		/// ビュー空間への逆視線ベクトル
		/// </summary>
		private Vector3 camInvLook;
		/// <summary>
		/// ビュー空間への上ベクトル
		/// </summary>
		private Vector3 camUp;

		/// <summary>
		/// カメラ座標
		/// </summary>
		private Vector3 camPos;


		/// <summary>
		/// ビュー行列
		/// </summary>
		private Matrix view;
		/// <summary>
		/// プロジェクション行列
		/// </summary>
		private Matrix projection;
		/// <summary>
		/// リフレクト用プロジェクション行列
		/// </summary>
		private Matrix reflectProj;

		/// <summary>
		/// ワールド行列
		/// </summary>
		private Matrix world = Matrix.Identity;


		/// <summary>
		/// マテリアルテクスチャ
		/// </summary>
		private Texture2D material;
		/// <summary>
		/// キューブマテリアルテクスチャ
		/// </summary>
		private TextureCube cubeMaterial;

		/// <summary>
		/// デバッグコンソール
		/// </summary>
		private VisualizerDebugConsole debugConsole;

		/// <summary>
		/// ビジュアライザーパラメータ
		/// </summary>
		private MirrorBallVisualizerParam visualizerParam;

		/// <summary>
		/// シーンの描画バッファ
		/// </summary>
		private RenderSurface sceneBackBuffer;

		/// <summary>
		/// 出力照明
		/// </summary>
		private Light[] lights;

		/// <summary>
		/// 配置
		/// </summary>
		private MirrorBallLayout[] mirrorBallLayout;

		/// <summary>
		/// 背景エフェクト
		/// </summary>
		private SolarSystem solarSystem;

		/// <summary>
		/// nextCenterRad is the target angle set by the music. centerRad creeps toward it.
		/// centerLen scales the centre offset from 0 up to 1.
		/// </summary>
		private float nextCenterRad;
		private float centerRad;
		private float centerLen;

		/// <summary>
		/// 拡大緩和フィルタ
		/// </summary>
		private ScaleUp scaleUp;
		/// <summary>
		/// Yaw target and current yaw. These follow the same chase-and-snap scheme as the centre
		/// angle.
		/// </summary>
		private float nextYawRad;
		private float nowYawRad;

		/// <summary>
		/// Before LoadContent creates visualizerParam, these fall back to white and zero.
		/// </summary>
		public override Color WireColor {
			get { return visualizerParam != null ? visualizerParam.WireColor : Color.White; }
		}
		public override float MgfLevel {
			get { return visualizerParam != null ? visualizerParam.MGFLevel : 0.0f; }
		}

		private float specularPow = 10.0f;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MirrorBallVisualizer(Game game)
			: base(game) {
			// One particle manager per ball set. Draw uses index 1 for the reflection cube pass
			// and index 0 for the main scene.
			particleManagers = new CommonParticleManager[2];
			for (int i = 0; i < 2; i++) {
				particleManagers[i] = new CommonParticleManager(game);
			}
			this.camAt = new Vector3(0, 0, 0);
			// The camera targets the origin. camInvLook points from the target toward the eye, so
			// the eye sits on +Z, and -camInvLook is the look direction.
			this.camInvLook = new Vector3(0, 0, 1.0f);
			this.camUp = new Vector3(0, 1.0f, 0);
		}

	   
		/// <summary>
		/// コンテンツを読み込みます。
		/// </summary>
		protected override void LoadContent() {
			// Create a new content manager to load content used just by this level.
			content = new ContentManager(base.Game.Services,
				base.Game.Content.RootDirectory);

			// 乱数の初期化
			rand = new Random();

			Viewport viewport = GraphicsDevice.Viewport;

			// パラメータのロード
			VisualizerParam param = content.Load<VisualizerParam>("Visualizer/MirrorBall/Param/VisualizerParam");
			visualizerParam = new MirrorBallVisualizerParam(param);

			spriteBatch = new SpriteBatch(Game.GraphicsDevice);

			// テクスチャのロード
			material = content.Load<Texture2D>("Visualizer/MirrorBall/Texture/test_bg02");
			cubeMaterial = content.Load<TextureCube>("Visualizer/MirrorBall/Texture/flex-bar1");

			// パーティクルマネージャロード
			for (int i = 0; i < particleManagers.Length; i++) {
				particleManagers[i].LoadContent(content);
			}
			// Pushes ReflectPow into both particle managers. Update calls this again every frame,
			// so later parameter changes take effect.
			ReflectVisualizerParam();

			// デバッグコンソール作成
			debugConsole = new VisualizerDebugConsole(Game, visualizerParam);

			// Fixed-size offscreen surface, independent of the viewport. scaleUp stretches it to
			// the screen in Draw.
			sceneBackBuffer = new RenderSurface(GraphicsDevice, MirrorBallVisualizer.SceneBackBufferWidth, MirrorBallVisualizer.SceneBackBufferHeight, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

			balls = new Ball[2][];
			for (int j = 0; j < balls.Length; j++) {
				balls[j] = new Ball[5];
				// pow is 1.0 for set 0 and 1.5 for set 1, so the 7.5 argument becomes 7.5 and
				// 11.25. Each set holds ball 0 at the origin plus balls 1 to 4 at starting
				// positions that SetDrawBall later overwrites.
				float pow = MathHelper.Lerp(1.0f, 1.5f, (float)j / (float)(balls.Length - 1));
				balls[j][0] = new Ball(Game, 0, MirrorBallVisualizer.MaxCenterLenV, 7.5f * pow, visualizerParam, new Vector3());
				balls[j][1] = new Ball(Game, 1, 50, 7.5f * pow, visualizerParam, new Vector3(-300, 100, -500));
				balls[j][2] = new Ball(Game, 2, 50, 7.5f * pow, visualizerParam, new Vector3(300, 100, -500));
				balls[j][3] = new Ball(Game, 3, 50, 7.5f * pow, visualizerParam, new Vector3(-300, -100, -500));
				balls[j][4] = new Ball(Game, 4, 50, 7.5f * pow, visualizerParam, new Vector3(300, -100, -500));
			}

			// Three lights, each 10000 units or more from the origin, circling around a different
			// axis.
			lights = new Light[3];
			lights[0] = new Light(new Vector3(0.0f, 10000.0f, 10000.0f), Vector3.Normalize(new Vector3(1.0f, 0.0f, 0.0f)), rand);
			lights[1] = new Light(new Vector3(-10000.0f, -10000.0f, 10000), Vector3.Normalize(new Vector3(1.0f, 1.0f, 0.0f)), rand);
			lights[2] = new Light(new Vector3(10000.0f, -10000.0f, 10000), Vector3.Normalize(new Vector3(-1.0f, 1.0f, 0.0f)), rand);

			// Slot 0 is the origin, for type 0. The other 16 slots sit on a ring of radius 750 in
			// XZ at eight angles: pi/8, then steps of 45 degrees. Each angle has one slot at y=150
			// and one at y=-150. Upper types run 1,2,3,4,1,2,3,4 and lower types run
			// 3,4,1,2,3,4,1,2. So every type 1 to 4 owns four slots; for example, i=0 gives upper
			// type 1 and lower type 3.
			mirrorBallLayout = new MirrorBallLayout[17];
			mirrorBallLayout[0] = new MirrorBallLayout(new Vector3(), 0);
			for (int i = 0; i < 8; i++) {
				float rad = MathHelper.Pi / 8.0f + MathHelper.TwoPi * (float)i / 8;
				float x = (float)Math.Sin(rad);
				float z = (float)Math.Cos(rad);
				float len = 750.0f;
				mirrorBallLayout[1 + i * 2 + 0] = new MirrorBallLayout(new Vector3(x * len, MirrorBallVisualizer.MaxCenterLenV * 2.0f, z * len), i % 4 + 1);
				mirrorBallLayout[1 + i * 2 + 1] = new MirrorBallLayout(new Vector3(x * len, -MirrorBallVisualizer.MaxCenterLenV * 2.0f, z * len), (i + 2) % 4 + 1);
			}

			solarSystem = new SolarSystem(Game);

			scaleUp = new ScaleUp(Game);
			scaleUp.EnableFilter = false;
		}

		public void ReflectVisualizerParam() {
			for (int i = 0; i < particleManagers.Length; i++) {
				particleManagers[i].ReflectScale = visualizerParam.ReflectPow;
			}
		}

		/// <summary>
		/// Each release is null-checked and the field cleared, so later null checks skip it. The
		/// content manager is unloaded after the assets it loaded have been disposed, and
		/// base.Dispose comes last.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (scaleUp != null) {
				scaleUp.Dispose();
				scaleUp = null;
			}
			if (solarSystem != null) {
				solarSystem.Dispose();
				solarSystem = null;
			}
			for (int i = 0; i < balls.Length; i++) {
				for (int j = 0; j < balls[i].Length; j++) {
					if (balls[i][j] != null) {
						balls[i][j].Dispose();
						balls[i][j] = null;
					}
				}
			}

			// 描画バッファがあれば廃棄
			if (sceneBackBuffer != null) {
				sceneBackBuffer.Dispose();
				sceneBackBuffer = null;
			}
			if (debugConsole != null) {
				debugConsole.Dispose();
				debugConsole = null;
			}

			for (int i = 0; i < particleManagers.Length; i++) {
				if (particleManagers[i] != null) {
					particleManagers[i].Dispose();
					particleManagers[i] = null;
				}
			}
			if (cubeMaterial != null) {
				cubeMaterial.Dispose();
				cubeMaterial = null;
			}
			if (material != null) {
				material.Dispose();
				material = null;
			}
			if (spriteBatch != null) {
				spriteBatch.Dispose();
				spriteBatch = null;
			}

			if (content != null) {
				content.Unload();
				content.Dispose();
				content = null;
			}

			base.Dispose(disposing);
		}

		public override void Update(GameTime gameTime, VisualizationData visualizationdata) {
			// While the Guide overlay is open, nothing advances, so the scene freezes.
			if (Guide.IsVisible) {
				return;
			}

			// 中心位置をゆっくり変える
			Vector3 sceneCenter = Update_CenterPos(gameTime, visualizationdata);
			// sceneCenter lies in the XY plane, so crossing its direction with UnitZ gives an
			// in-plane axis perpendicular to it. That axis is used to tilt the world.
			Vector3 sceneNormal = Vector3.Normalize(sceneCenter);
			Vector3 sceneNormalZ = Vector3.Cross(sceneNormal, Vector3.UnitZ);

			Update_WorldRot(gameTime, visualizationdata);
			// XNA uses row vectors, so the leftmost factor applies first. The scene spins about Y
			// by nowYawRad, then tilts 345 degrees (-15) about sceneNormalZ, then moves to
			// sceneCenter.
			world = Matrix.CreateFromAxisAngle(Vector3.UnitY, nowYawRad) * Matrix.CreateFromAxisAngle(sceneNormalZ, MathHelper.ToRadians(345)) * Matrix.CreateTranslation(sceneCenter);

			//// このタイミングでパラメータを反映
			ReflectVisualizerParam();

			// カメラの更新
			camPos = camAt + camInvLook * visualizerParam.CamEyeLength;
			view = Matrix.CreateLookAt(camPos,
				camAt,
				camUp);
			projection = Matrix.CreatePerspectiveFieldOfView(
				MathHelper.ToRadians(30.0f), GraphicsDevice.Viewport.AspectRatio,
				0.1f, 10000.0f);

			// Uses a square aspect and a 45-degree field of view for the cube-face pass, unlike
			// the 30-degree main projection with the viewport aspect.
			reflectProj = Matrix.CreatePerspectiveFieldOfView(
				MathHelper.ToRadians(45.0f), 1.0f,
				0.1f, 10000.0f);

			// ボールの位置更新
			SetDrawBall();

			// ライトの更新
			for (int i = 0; i < lights.Length; i++) {
				lights[i].Update(gameTime);
			}

			// ボールの更新
			for (int j = 0; j < balls.Length; j++) {
				for (int i = 0; i < balls[j].Length; i++) {
					balls[j][i].Update(gameTime, visualizationdata);
				}
			}


			solarSystem.CameraEye = camPos;
			solarSystem.Update(gameTime, visualizationdata);

			this.visualizationdata = visualizationdata;
		}

		/// <summary>
		/// Moves the scene yaw toward a music-driven target at a fixed rate, taking the shorter way
		/// round.
		/// </summary>
		private void Update_WorldRot(GameTime gameTime, VisualizationData visualizationdata) {
			float ave = VisualizationDataAnalyzer.AverageByAbs(visualizationdata.Samples);
			const float speed = 0.15f;
			ave *= speed;

			// ave is scaled by 0.15 before it advances the target. Adding TwoPi before the modulo
			// keeps the angle in [0, 2π) for any step above -2π.
			nextYawRad = (nextYawRad + ave + MathHelper.TwoPi) % MathHelper.TwoPi;
			Vector3 norm = new Vector3((float)Math.Sin(nowYawRad), (float)Math.Cos(nowYawRad), 0.0f);
			Vector3 norm2 = new Vector3((float)Math.Sin(nextYawRad), (float)Math.Cos(nextYawRad), 0.0f);
			// The Z of cross(target, current) gives the side. For example, now=0 and next=0.5
			// gives z = sin 0.5 ≈ 0.48 > 0, so nowYawRad grows by 0.001. When the two are aligned,
			// the sign is zero and nothing moves.
			Vector3 rv = Vector3.Cross(norm2, norm);
			nowYawRad = (nowYawRad + Math.Sign(rv.Z) * 0.001f + MathHelper.TwoPi) % MathHelper.TwoPi;

			Vector3 norm3 = new Vector3((float)Math.Sin(nowYawRad), (float)Math.Cos(nowYawRad), 0.0f);
			Vector3 rv2 = Vector3.Cross(norm2, norm3);
			// If the side flips after the 0.001 step, the current yaw has passed the target, so it
			// snaps to it.
			if (Math.Sign(rv.Z) != Math.Sign(rv2.Z)) {
				nowYawRad = nextYawRad;
			}
		}

		/// <summary>
		/// Returns the scene centre on an ellipse with a horizontal radius of 150 and a vertical
		/// radius of 75. The signed sample average ×100 lets the target angle move either way.
		/// </summary>
		private Vector3 Update_CenterPos(GameTime gameTime, VisualizationData visualizationdata) {
			float ave = VisualizationDataAnalyzer.Average(visualizationdata.Samples);
			float angleAdjustSpeed = 100.0f;
			ave *= angleAdjustSpeed;
			nextCenterRad = (nextCenterRad + ave + MathHelper.TwoPi) % MathHelper.TwoPi;

			// ベクトル計算には、Normal化した単位ベクトルを用いる
			Vector3 norm = new Vector3((float)Math.Sin(centerRad), (float)Math.Cos(centerRad), 0.0f);
			Vector3 norm2 = new Vector3((float)Math.Sin(nextCenterRad), (float)Math.Cos(nextCenterRad), 0.0f);

			Vector3 rv = Vector3.Cross(norm2, norm);

			float oldCenterRad = centerRad;
			centerRad = (centerRad + Math.Sign(rv.Z) * 0.001f + MathHelper.TwoPi) % MathHelper.TwoPi;
			if (Math.Sign(oldCenterRad) != Math.Sign(centerRad)) {
				centerRad = nextCenterRad;
			}

			// centerLen rises by 0.01 per call, capped at 1, so the offset grows in over the first
			// 100 frames. For example, centerRad = π/2 with centerLen = 1 gives (150, 0, 0).
			centerLen = Math.Max(0, Math.Min(1.0f, centerLen + 0.01f));
			float x = (float)Math.Sin(centerRad) * MaxCenterLenH * centerLen;
			float y = (float)Math.Cos(centerRad) * MaxCenterLenV * centerLen;
			return new Vector3(x, y, 0);
		}

		/// <summary>
		/// 表示されていないボールを探して表示
		/// </summary>
		private void SetDrawBall() {
			Viewport viewport = GraphicsDevice.Viewport;

			// それぞれのタイプで画面内にある配置からボールの位置を選ぶ
			for (int i = 0; i < 5; i++) {
				float bestZ = float.MinValue;
				for (int j = 0; j < mirrorBallLayout.Length; j++) {
					if (mirrorBallLayout[j].MirrorBallID == i) {
						Vector3 screenPos = viewport.Project(mirrorBallLayout[j].Position, projection, view, world);
						if (screenPos.X < -64 || screenPos.X > (960 + 384) ||
							screenPos.Y < -64 || screenPos.Y > (540 + 244)) {
							continue;
						}
						if (screenPos.Z < 1 && screenPos.Z > bestZ) {
							bestZ = screenPos.Z;
							// 描画するタイプのボールをバッファに入れる
							for (int k = 0; k < balls.Length; k++) {
								balls[k][i].BasePos = mirrorBallLayout[j].Position;
							}
						}
					}
				}
			}
		}

		public override void Draw(GameTime gameTime, VisualizationData visualizationdata) {
			// アルファブレンドの設定
			GraphicsDevice.RenderState.AlphaBlendEnable = true;
			GraphicsDevice.RenderState.DepthBufferEnable = true;

			// SourceAlpha with InverseDestinationAlpha means pixels already written with higher
			// alpha show through later draws more.
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseDestinationAlpha;
			GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;

			// Pass 1 renders ball set 1 into the PositiveZ face of the solar system's reflection
			// cube. The face is cleared to transparent black first.
			solarSystem.ReflectBackBufferCube.Begin(CubeMapFace.PositiveZ);
			GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 1.0f, 0);

			int idx = 1;
			particleManagers[idx].DrawParticleNum = 0;
			// Balls are packed back to front by index: ball 4's pixels land first. DrawParticleNum
			// is the running offset, and each SetParticle call returns how many it wrote.
			for (int i = balls[idx].Length - 1; i >= 0; i--) {
				particleManagers[idx].DrawParticleNum += balls[idx][i].SetParticle(particleManagers[idx].Particles, particleManagers[idx].DrawParticleNum, -camInvLook);
			}
			for (int i = 0; i < balls[idx].Length; i++) {
				// Each particle carries its ball index, and PixelWorld[i] supplies that ball's own
				// world matrix on top of the shared World.
				particleManagers[idx].PixelWorld[i] = balls[idx][i].World;
			}

			particleManagers[idx].Material = material;
			particleManagers[idx].CubeCanvasTexture = cubeMaterial;
			particleManagers[idx].World = world;
			// This pass views from the solar system's base position toward the camera target,
			// using the square reflection projection.
			particleManagers[idx].View = Matrix.CreateLookAt(solarSystem.BasePosition, camAt, camUp);
			particleManagers[idx].Projection = reflectProj;
			particleManagers[idx].CameraPosition = camPos;
			particleManagers[idx].ViewCameraPosition = Vector3.Transform(solarSystem.BasePosition, view);
			for (int i = 0; i < lights.Length; i++) {
				particleManagers[idx].LightPoss[i] = lights[i].GetPosition();
			}
			particleManagers[idx].SpecularPow = specularPow;
			particleManagers[idx].LightCol0 = visualizerParam.LightColor0;
			particleManagers[idx].LightCol1 = visualizerParam.LightColor1;
			particleManagers[idx].LightCol2 = visualizerParam.LightColor2;
			particleManagers[idx].Draw(gameTime);

			solarSystem.ReflectBackBufferCube.End();


			// Pass 2 fills the offscreen scene. The solar system draws first as the background,
			// then ball set 0 on top with the main camera.
			sceneBackBuffer.Begin();

			GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Color(0, 0, 0, 0), 1.0f, 0);

			solarSystem.World = Matrix.Identity;
			solarSystem.SpaceWorld = world;
			solarSystem.View = view;
			solarSystem.Projection = projection;
			solarSystem.CameraEye = camPos;
			solarSystem.Draw(gameTime);

			int idx2 = 0;
			particleManagers[idx2].DrawParticleNum = 0;
			for (int i = balls[idx2].Length - 1; i >= 0; i--) {
				particleManagers[idx2].DrawParticleNum += balls[idx2][i].SetParticle(particleManagers[idx2].Particles, particleManagers[idx2].DrawParticleNum, -camInvLook);
			}
			for (int i = 0; i < balls[idx2].Length; i++) {
				particleManagers[idx2].PixelWorld[i] = balls[idx2][i].World;
			}

			particleManagers[idx2].Material = material;
			particleManagers[idx2].CubeCanvasTexture = cubeMaterial;
			particleManagers[idx2].World = world;
			particleManagers[idx2].View = view;
			particleManagers[idx2].Projection = projection;
			particleManagers[idx2].CameraPosition = camPos;
			particleManagers[idx2].ViewCameraPosition = Vector3.Transform(camPos, view);
			for (int i = 0; i < lights.Length; i++) {
				particleManagers[idx2].LightPoss[i] = lights[i].GetPosition();
			}
			particleManagers[idx2].SpecularPow = specularPow;
			particleManagers[idx2].LightCol0 = visualizerParam.LightColor0;
			particleManagers[idx2].LightCol1 = visualizerParam.LightColor1;
			particleManagers[idx2].LightCol2 = visualizerParam.LightColor2;
			particleManagers[idx2].Draw(gameTime);

			sceneBackBuffer.End();

			// The offscreen texture is drawn to the screen through scaleUp, whose filter is
			// disabled in LoadContent.
			GraphicsDevice.Clear(Color.Black);
			scaleUp.Texture = sceneBackBuffer.GetTexture();
			scaleUp.Draw();
		}


		// ビジュアライザーの生成関数
		public static Abi_2.Stage.Visualizer CreateVisualizer(Game game) {
			// Factory that returns a new instance. Its content is loaded later through
			// LoadContent.
			MirrorBallVisualizer v = new MirrorBallVisualizer(game);
			return v;
		}

	}
}
