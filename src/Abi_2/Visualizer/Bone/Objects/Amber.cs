/*
 * Renders a full-screen refraction effect with the "Amber" shader. The constructor builds two
 * full-screen rectangle primitives and two 1280x720 HalfVector4 render surfaces. InitializeObject
 * then loads the effect, caches its parameters and loads the source normal and depth textures.
 * Each frame, Update derives camera vectors from CameraPositionMatrix and DrawFirst renders normal
 * and depth maps into the two surfaces. Draw then passes those maps, the caller-set textures and
 * the AmberParam values to the "Amber" technique. The order is constructor, InitializeObject, then
 * Update, DrawFirst and Draw each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Graphics;
using Abi_2_Library.Media;
using Abi_2.Visualizer.Bone;
using Abi_2.Effects;

// refraction shader

namespace Abi_2.Visualizer.Bone.Objects
{
	// アンバー クラス
	public class Amber : IDisposable
	{
		Game game;
		BoneVisualizerParam visualizerParam;

		Texture2D normalMap = null;
		Texture2D depthMap = null;

		Effect amberEffect = null;
		EffectParameter effPrmLightWVPos = null;
		EffectParameter effPrmAmbient = null;
		EffectParameter effPrmLightColor = null;
		EffectParameter effPrmWaveDiffuse = null;

		EffectParameter effPrmWorld = null;
		EffectParameter effPrmCamPosition = null;
		EffectParameter effPrmWorldCamPosition = null;
		EffectParameter effPrmCamUp = null;
		EffectParameter effPrmCamRight = null;
		EffectParameter effPrmReflectTexture = null;
		EffectParameter effPrmRefractTexture = null;
		EffectParameter effPrmNormalTexture = null;
		EffectParameter effPrmDepthTexture = null;
		EffectParameter effPrmWaveTexture = null;
		EffectParameter effPrmReflectPow = null;
		EffectParameter effPrmRefractPow = null;
		EffectParameter effPrmRefractRatio = null;
		EffectParameter effPrmHighLevelSampling = null;
		EffectParameter effPrmWaveEnable = null;

		/// <summary>
		/// Update places the local camera at camAt + camInvLook * camLength, which is (0,0,0) +
		/// (0,0,1) * 1000 = (0,0,1000).
		/// </summary>
		Vector3 camAt = new Vector3(0f, 0f, 0f);
		Vector3 cameraPosition;
		Vector3 worldCameraPosition;
		Vector3 cameraUp;
		Vector3 cameraRight;
		float camLength = 1000;
		Vector3 camInvLook = new Vector3(0, 0, 1);

		public Texture2D WaveMap { get; set; }
		/// <summary>
		/// Update uses this matrix to move the camera position, up and right vectors into world
		/// space, and Draw passes it to the shader as World.
		/// </summary>
		public Matrix CameraPositionMatrix { get; set; }

		public TextureCube ReflectTexture { private get; set; }  // 反射テクスチャ
		public Texture2D RefractTexture { private get; set; }	// リフラクトカラー
		public Texture2D BgSrcTexture { private get; set; }		// 背景テクスチャ
		
		public Vector3 LightPosition { get; set; }  // ライト位置

		// 各マップ用プリミティブ
		FillRectPrimitive fillRectPrim = null;
		FillRectPrimitive frpMap = null;

		RenderSurface rsNormalMap;
		RenderSurface rsDepthMap;

		/// <summary>
		/// Holds the Zoom that fillRectPrim was last built for; Draw compares it with the current
		/// AmberParam.Zoom to detect a change.
		/// </summary>
		float amberZoom;		// アンバーの Zoom パラメータ保存用

		public bool EnableFilter { get; set; }


		public Amber(Game game, BoneVisualizerParam visualizerParam)
		{
			this.game = game;
			this.visualizerParam = visualizerParam;
			this.amberZoom = visualizerParam.AmberParam.Zoom;

			CreateFillRectPrim();

			// Both surfaces have a fixed size and a half-float four-channel format, so the normal
			// and depth values they capture keep more precision than 8-bit colour.
			rsNormalMap = new RenderSurface(game.GraphicsDevice, 1280, 720, SurfaceFormat.HalfVector4);// NormalMapキャプチャ用サーフェイスを用意
			rsDepthMap  = new RenderSurface(game.GraphicsDevice, 1280, 720, SurfaceFormat.HalfVector4);// DepthMapキャプチャ用サーフェイス
		}

		private void CreateFillRectPrim()
		{
			// Disposes any earlier primitives first because Draw calls this again whenever Zoom
			// changes.
			if (fillRectPrim != null) { fillRectPrim.Dispose(); }
			if (frpMap != null) { frpMap.Dispose(); }
			fillRectPrim = new FillRectPrimitive(game, 1);
			SetFillRectPrimVertexData();

			frpMap = new FillRectPrimitive(game, 1);
			// frpMap spans clip space -1..1 and samples the whole 0..1 texture range, so the map
			// passes cover the full surface.
			frpMap.SetVertexData(-1, -1, 1, 1, 0, 0, 1, 1, Color.White);
		}

		/// <summary>
		/// Zoom に合わせてテクスチャまわりを張る
		/// </summary>
		private void SetFillRectPrimVertexData()
		{
			var param = visualizerParam.AmberParam;
			// The sampled region is a square of side Zoom centred on 0.5. Zoom 1 gives 0..1 (the
			// whole texture). Zoom 0.5 gives 0.25..0.75, which stretches the centre half over the
			// screen.
			var zoom = param.Zoom * 0.5f;

			float sampleX1, sampleY1, sampleX2, sampleY2;
			sampleX1 = 0.5f - zoom;
			sampleY1 = 0.5f - zoom;
			sampleX2 = 0.5f + zoom;
			sampleY2 = 0.5f + zoom;

			fillRectPrim.SetVertexData(
				-1f, -1f, 1, 1,
				sampleX1, sampleY1, sampleX2, sampleY2,
				Color.White
				);
		}

		public void InitializeObject(ContentManager content)
		{
			// Until this runs every effect parameter field is null, so DrawFirst and Draw need it
			// to have been called first.
			amberEffect = content.Load<Effect>("Visualizer/Bone/Fx/Amber");
			effPrmLightWVPos = amberEffect.Parameters["LightWVPos"];
			effPrmAmbient = amberEffect.Parameters["Ambient"];
			effPrmLightColor = amberEffect.Parameters["LightColor"];
			effPrmWaveDiffuse = amberEffect.Parameters["WaveDiffuse"];
			effPrmWorld = amberEffect.Parameters["World"];
			effPrmCamPosition = amberEffect.Parameters["CamPosition"];
			effPrmWorldCamPosition = amberEffect.Parameters["WorldCamPosition"];
			effPrmCamUp = amberEffect.Parameters["CamUp"];
			effPrmCamRight = amberEffect.Parameters["CamRight"];
			effPrmReflectTexture = amberEffect.Parameters["ReflectTexture"];
			effPrmRefractTexture = amberEffect.Parameters["RefractTexture"];
			effPrmNormalTexture = amberEffect.Parameters["NormalTexture"];
			effPrmDepthTexture = amberEffect.Parameters["DepthTexture"];
			effPrmWaveTexture = amberEffect.Parameters["WaveTexture"];
			effPrmReflectPow = amberEffect.Parameters["ReflectPow"];
			effPrmRefractPow = amberEffect.Parameters["RefractPow"];
			effPrmRefractRatio = amberEffect.Parameters["RefractRatio"];
			effPrmHighLevelSampling = amberEffect.Parameters["HighLevelSampling"];
			effPrmWaveEnable = amberEffect.Parameters["WaveEnable"];

			normalMap = content.Load<Texture2D>("Visualizer/Bone/Texture/normal");
			depthMap = content.Load<Texture2D>("Visualizer/Bone/Texture/depth");
		}

		//リソースを破棄するメソッド
		public void Dispose()
		{
			if (depthMap != null) { depthMap.Dispose(); depthMap = null; }
			if (normalMap != null) { normalMap.Dispose(); normalMap = null; }

			if (amberEffect != null) { amberEffect.Dispose(); }

			if (frpMap != null) { frpMap.Dispose(); frpMap = null; }
			if (fillRectPrim != null) { fillRectPrim.Dispose(); fillRectPrim = null; }

			if (rsDepthMap != null) { rsDepthMap.Dispose(); rsDepthMap = (null); }
			if (rsNormalMap != null) { rsNormalMap.Dispose(); rsNormalMap = (null); }
		}

		// 更新
		public void Update(GameTime gameTime, VisualizationData visualizationData)
		{
			// The camera is computed in local space first and then transformed, so only
			// CameraPositionMatrix moves it.
			cameraPosition = camAt + camInvLook * camLength;
			worldCameraPosition = Vector3.Transform(cameraPosition, CameraPositionMatrix);
			// Vector3.Transform applies the whole matrix, including any translation, to these unit
			// axes.
			cameraUp = Vector3.Transform(new Vector3(0, 1, 0), CameraPositionMatrix);
			cameraRight = Vector3.Transform(new Vector3(1, 0, 0), CameraPositionMatrix);
		}

		public void DrawFirst()
		{
			// ## 法線マップを取得
			rsNormalMap.Begin();
			// These source textures are set here on every call because Draw later rebinds the same
			// two parameters to the surface outputs. The DepthMap pass below sets no textures
			// itself and relies on these values.
			effPrmNormalTexture.SetValue(normalMap);          // 法線マップ適用
			effPrmDepthTexture.SetValue(depthMap);          // 深度マップ適用
			// Each surface is cleared to transparent black so that pixels the pass does not write
			// read as zero.
			game.GraphicsDevice.Clear(new Color((byte)0, (byte)0, (byte)0, (byte)0));
			frpMap.Draw(amberEffect, amberEffect.Techniques["NormalMap"], 0);
			rsNormalMap.End();

			rsDepthMap.Begin();
			game.GraphicsDevice.Clear(new Color((byte)0, (byte)0, (byte)0, (byte)0));
			frpMap.Draw(amberEffect, amberEffect.Techniques["DepthMap"], 0);
			rsDepthMap.End();
		}

		// 描画
		public void Draw(GameTime gameTime, VisualizationData visualizationData)
		{
			var param = visualizerParam.AmberParam;

			// パラメータ設定
			effPrmLightWVPos.SetValue(LightPosition);
			effPrmAmbient.SetValue(new Vector4(0));
			effPrmLightColor.SetValue(new Vector3(1));
			effPrmWaveDiffuse.SetValue(new Vector4(1, 1, 1, 0.5f));

			effPrmWorld.SetValue(CameraPositionMatrix);

			effPrmCamPosition.SetValue(cameraPosition);
			effPrmWorldCamPosition.SetValue(worldCameraPosition);
			effPrmCamUp.SetValue(cameraUp);
			effPrmCamRight.SetValue(cameraRight);

			effPrmReflectTexture.SetValue(ReflectTexture);
			effPrmRefractTexture.SetValue(RefractTexture);
			// These read what DrawFirst captured this frame, so DrawFirst must run before Draw.
			effPrmNormalTexture.SetValue(rsNormalMap.GetTexture());
			effPrmDepthTexture.SetValue(rsDepthMap.GetTexture());
			effPrmWaveTexture.SetValue(WaveMap);

			effPrmReflectPow.SetValue(param.ReflectPow);
			effPrmRefractPow.SetValue(param.RefractPow);
			effPrmRefractRatio.SetValue(param.RefractRatio);
			effPrmHighLevelSampling.SetValue(param.HighLevelSampling);
			effPrmWaveEnable.SetValue(param.WaveEnable);

			// Unlike the other parameters, these two are looked up by name on every call rather
			// than cached in InitializeObject.
			amberEffect.Parameters["BgSrcTexture"].SetValue(BgSrcTexture);
			amberEffect.Parameters["EnableFilter"].SetValue(EnableFilter);

			// A changed Zoom rebuilds both primitives before drawing, so the new sampling
			// rectangle takes effect in the same frame.
			if (amberZoom != visualizerParam.AmberParam.Zoom)
			{
				amberZoom = visualizerParam.AmberParam.Zoom;
				CreateFillRectPrim();
			}

			// 描画
			fillRectPrim.Draw(amberEffect, amberEffect.Techniques["Amber"], 0);
		}
	}
}
