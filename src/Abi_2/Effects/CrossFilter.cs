/*
 * Builds a star-shaped glare from a source texture. For each of shaftNum directions, the image is
 * smeared along that direction over passCount passes. The passes alternate between two
 * intermediate surfaces, and the last pass lands in that direction's own shaft surface. A
 * composition technique then merges all shaft surfaces into backBuffer, which GetTexture returns.
 * Generate does all of this in one call. BeginScreen, DrawScreen and EndScreen split the same work
 * into steps, and must be called in that order before GetTexture. Per-pass sample weights come
 * from tint colors precomputed in the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Scene;
using Abi_2_Library.Graphics;

namespace Abi_2.Effects
{
	public class CrossFilter : IDisposable
	{
		/// <summary>
		/// Sizes the weight and offset arrays, so SampleCount must not exceed 15. Tints are filled
		/// only for the first 8 samples, so any higher samples get zero weight.
		/// </summary>
		public const int MaxSampleCount = 15;
		/// <summary>
		/// The effect exposes six shaft texture slots, so shaftNum must not exceed 6. Composition
		/// indexes effPrmShaftTextures by shaft.
		/// </summary>
		public const int MaxShaftCount = 6;
		private const string PathEffectFile = "Effects/CrossFilter";

		/// <summary>
		/// 色収差で使用される色の設定
		/// </summary>
		static Vector3[] chromaticAberrationColor = new Vector3[]
		{
			new Vector3(0.50f, 0.50f, 0.50f), 
			new Vector3(0.80f, 0.30f, 0.30f), 
			new Vector3(1.00f, 0.20f, 0.20f), 
			new Vector3(0.50f, 0.20f, 0.60f), 
			new Vector3(0.20f, 0.20f, 1.00f), 
			new Vector3(0.20f, 0.30f, 0.70f), 
			new Vector3(0.20f, 0.60f, 0.20f), 
			new Vector3(0.30f, 0.50f, 0.30f), 
		};

		// ==================================

		GraphicsDevice graphicsDevice;
		ContentManager content;
		int shaftNum;
		/// <summary>
		/// Must be at least 1. With a single pass, the source is written straight into the shaft
		/// surface.
		/// </summary>
		int passCount;
		Effect effectCrossFilter;
		EffectTechnique effTechCrossFilter;
		EffectTechnique effTechComposition;
		EffectParameter effPrmSampleWeights;
		EffectParameter effPrmSampleOffsets;
		EffectParameter effPrmTexture;
		EffectParameter effPrmSampleCount;
		EffectParameter effPrmShaftNum;
		EffectParameter[] effPrmShaftTextures;
		/// <summary>
		/// Intermediate passes alternate between two surfaces: pass p writes sampleBackBuffers[p %
		/// 2] and reads [(p - 1) % 2], so a pass never samples the surface it is drawing into.
		/// HalfVector4 lets intermediate values exceed 1, since the weights can sum above it.
		/// </summary>
		RenderSurface[] sampleBackBuffers;
		RenderSurface[] shaftBackBuffers;
		RenderSurface backBuffer;
		RenderTarget2D rtOld;
		DepthStencilBuffer dbOld;

		Vector3[] sampleWeights;
		Vector2[] sampleOffesets;
		/// <summary>
		/// Tint for each pass and sample, indexed [pass, sample].
		/// </summary>
		Vector3[,] aaColor;

		FillRectPrimitive fillRectPrim;

		public int SampleCount { get; set; }

		public float ShaftPow { get; set; }
		public float StartShaftRadian { get; set; }

		public CrossFilter(Game game, int width, int height, int shaftNum, int passNum)
		{
			this.graphicsDevice = game.GraphicsDevice;
			this.shaftNum = shaftNum;
			this.passCount = passNum;

			// The default of 8 matches the number of tint colors that are filled in.
			SampleCount = 8;

			ShaftPow = 1.0f;
			// With 4 shafts, the directions fall at 45, 135, 225 and 315 degrees, forming an X.
			StartShaftRadian = (float)Math.PI / 4.0f;

			// エフェクトの読み込み  ============================
			// コンテントマネージャ
			content = new ContentManager(game.Services, game.Content.RootDirectory);
			effectCrossFilter = content.Load<Effect>(PathEffectFile);

			// テクニック
			effTechCrossFilter = effectCrossFilter.Techniques["CrossFilter"];
			effTechComposition = effectCrossFilter.Techniques["Composition"];

			// エフェクトパラメタ
			effPrmSampleWeights = effectCrossFilter.Parameters["SampleWeights"];
			effPrmSampleOffsets = effectCrossFilter.Parameters["SampleOffsets"];
			effPrmTexture = effectCrossFilter.Parameters["Texture"];
			effPrmSampleCount = effectCrossFilter.Parameters["SampleCount"];

			effPrmShaftNum = effectCrossFilter.Parameters["ShaftNum"];

			effPrmShaftTextures = new EffectParameter[MaxShaftCount];
			effPrmShaftTextures[0] = effectCrossFilter.Parameters["ShaftTexture0"];
			effPrmShaftTextures[1] = effectCrossFilter.Parameters["ShaftTexture1"];
			effPrmShaftTextures[2] = effectCrossFilter.Parameters["ShaftTexture2"];
			effPrmShaftTextures[3] = effectCrossFilter.Parameters["ShaftTexture3"];
			effPrmShaftTextures[4] = effectCrossFilter.Parameters["ShaftTexture4"];
			effPrmShaftTextures[5] = effectCrossFilter.Parameters["ShaftTexture5"];

			// レンダーターゲット ===========================

			// サンプル画像生成用のレンダーターゲット
			sampleBackBuffers = new RenderSurface[2];

			for (int i = 0; i < sampleBackBuffers.Length; i++)
			{
				sampleBackBuffers[i] = new RenderSurface(graphicsDevice, width, height, SurfaceFormat.HalfVector4);
			}


			// 光った画像を生成するためのシャフト用のレンダーターゲット
			shaftBackBuffers = new RenderSurface[shaftNum];

			for (int i = 0; i < shaftBackBuffers.Length; i++)
			{
				shaftBackBuffers[i] = new RenderSurface(graphicsDevice, width, height, SurfaceFormat.Color);
			}

			backBuffer = new RenderSurface(graphicsDevice, width, height);


			// 変数初期化
			sampleWeights = new Vector3[MaxSampleCount];
			sampleOffesets = new Vector2[MaxSampleCount];

			// 計算しておく
			aaColor = new Vector3[passCount, MaxSampleCount];

			for (int pass = 0; pass < passCount; pass++)
			{
				// Later passes move toward neutral gray. With passCount 3, the pass-0 ratio is
				// 1/3, so sample 2 (1.0, 0.2, 0.2) becomes (0.833, 0.3, 0.3). Pulling it 70% of
				// the way from gray gives (0.733, 0.36, 0.36). The last pass has ratio 1, so every
				// sample is (0.5, 0.5, 0.5).
				float passRatio = (float)(1 + pass) / passCount;

				for (int s = 0; s < 8; s++)
				{
					// 1.0に近づくにつれ、文字通り色成分の色収差が現れる。

					Vector3 color = Vector3.Lerp(chromaticAberrationColor[s], new Vector3(0.5f, 0.5f, 0.5f), passRatio);
					aaColor[pass, s] = Vector3.Lerp(new Vector3(0.5f, 0.5f, 0.5f), color, 0.7f);
				}
			}

			fillRectPrim = new FillRectPrimitive(game, 1);
			// A clip-space quad from -1 to 1 with UVs from 0 to 1 covers the whole render target.
			fillRectPrim.SetVertexData(-1, -1, 1, 1, 0, 0, 1, 1, Color.White);
		}

		public void Dispose()
		{
			fillRectPrim.Dispose();

			//  backBuffer
			if (backBuffer != null)
			{
				backBuffer.Dispose();
				backBuffer = null;
			}

			// shaftBackBuffers
			for (int i = 0; i < shaftBackBuffers.Length; i++)
			{
				shaftBackBuffers[i].Dispose();
			}

			// sampleBackBuffers
			for (int i = 0; i < sampleBackBuffers.Length; i++)
			{
				if (sampleBackBuffers[i] != null)
				{
					sampleBackBuffers[i].Dispose();
					sampleBackBuffers[i] = null;
				}
			}

			// エフェクト
			effectCrossFilter.Dispose();

			// コンテントマネージャ
			if (content != null)
			{
				content.Unload();
				content.Dispose();
				content = null;
			}
		}

		#region インスタンス生成で画像を生成する
		/// <summary>
		/// 生成したデータをテクスチャで返す場合に使用
		/// </summary>
		/// <param name="texture"></param>
		public void Generate(Texture2D texture)
		{
			// シャフト数分描写を行う
			for (int shaft = 0; shaft < this.shaftNum; shaft++)
			{
				// Shafts are spaced evenly around the circle from StartShaftRadian. For example,
				// with 6 shafts, shaft k sits at 45 + 60k degrees.
				float radian = this.StartShaftRadian +
					(float)Math.PI * 2.0f * shaft / this.shaftNum;

				float sin = (float)Math.Sin(radian);
				float cos = (float)Math.Cos(radian);

				for (int pass = 0; pass < this.passCount; pass++)
				{
					RenderSurface nowRT = null;

					// With passCount 3: pass 0 writes sample surface 0, pass 1 reads it and writes
					// sample surface 1, and pass 2 reads that and writes this shaft's surface.
					if (pass < passCount - 1)
					{
						nowRT = sampleBackBuffers[pass % 2];
					}
					else
					{
						nowRT = shaftBackBuffers[shaft];
					}

					nowRT.Begin(true);
					graphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

					Texture2D nowTex;

					if (pass == 0)
					{
						nowTex = texture;
					}
					else
					{
						nowTex = sampleBackBuffers[(pass - 1) % 2].GetTexture();
					}

					float width = nowTex.Width;
					float height = nowTex.Height;

					#region SampleOffsetの計算
					// One texel along the shaft direction, scaled by ShaftPow and expressed in UV
					// units. Sin drives X and cos drives Y, so the angle is measured from the
					// vertical axis.
					Vector2 step = new Vector2(
							ShaftPow * sin / width,
							ShaftPow * cos / height
							);

					// 次に取るサンプルの距離を求める
					float stepPow = (float)(Math.Atan(Math.PI / 4.0) + 0.1f) * 280 / (width + height);

					for (int s = 0; s < this.SampleCount; s++)
					{
						float weigPow = (float)Math.Pow(0.95f, stepPow * s);

						// Scaled by (1 + pass) * 0.5, so pass 0 halves its weights, pass 1 keeps
						// them and pass 2 multiplies them by 1.5. Later passes grow brighter as
						// the image spreads.
						sampleWeights[s] = aaColor[pass, s] * weigPow * (1.0f + pass) * 0.5f;


						// Offsets grow linearly with the sample number. With ShaftPow 1 they reach
						// only a few texels, so the 0.9 UV cutoff below applies only when ShaftPow
						// is large.
						sampleOffesets[s] = step * s;
						//Vector2をテクスチャの幅, テクスチャの高さの大きさで割っているのでオフセットの値はuvである。テクスチャの外の座標が指定された時、未定義になる。見やすさの為、画像が半分見えなくなってきたらオフセットの値を強制的に0にする。また、ウエイトの値を0にする。

						if (0.9f <= Math.Abs(sampleOffesets[s].X) || 0.9f <= Math.Abs(sampleOffesets[s].Y))
						{
							sampleOffesets[s] = new Vector2(0, 0);
							sampleWeights[s] = new Vector3(0, 0, 0);
						}
					}
					#endregion

					effPrmSampleWeights.SetValue(sampleWeights);
					effPrmSampleOffsets.SetValue(sampleOffesets);
					effPrmSampleCount.SetValue(this.SampleCount);

					if (pass == 0)
					{
						effPrmTexture.SetValue(texture);
					}
					else
					{
						effPrmTexture.SetValue(sampleBackBuffers[(pass - 1) % 2].GetTexture());
					}

					fillRectPrim.Draw(effectCrossFilter, effTechCrossFilter, 0);

					nowRT.End(true);
				}
			}


			// Composition runs only after every shaft has been rendered, because it samples all
			// the shaft surfaces at once.
			backBuffer.Begin();
			graphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

			effPrmShaftNum.SetValue(this.shaftNum);

			for (int i = 0; i < shaftNum; i++)
			{
				effPrmShaftTextures[i].SetValue(shaftBackBuffers[i].GetTexture());
			}

			fillRectPrim.Draw(effectCrossFilter, effTechComposition, 0);

			backBuffer.End();
		}
		#endregion

		#region スクリーン用の描画
		/// <summary>
		/// Only records the current render target and depth-stencil buffer in rtOld and dbOld.
		/// </summary>
		public void BeginScreen()
		{
			// レンダーターゲットのバックアップ
			rtOld = (RenderTarget2D)graphicsDevice.GetRenderTarget(0);
			dbOld = graphicsDevice.DepthStencilBuffer;
		}

		/// <summary>
		/// Does the same per-shaft passes as Generate, except that Begin and End take no argument.
		/// The shaft surfaces are not merged until EndScreen runs.
		/// </summary>
		public void DrawScreen(Texture2D texture)
		{
			for (int shaft = 0; shaft < this.shaftNum; shaft++)
			{
				float radian = this.StartShaftRadian +
					(float)Math.PI * 2.0f * shaft / this.shaftNum;

				float sin = (float)Math.Sin(radian);
				float cos = (float)Math.Cos(radian);

				for (int pass = 0; pass < this.passCount; pass++)
				{
					RenderSurface nowRT = null;

					if (pass < passCount - 1)
					{
						nowRT = sampleBackBuffers[pass % 2];
					}
					else
					{
						nowRT = shaftBackBuffers[shaft];
					}

					nowRT.Begin();
					graphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

					Texture2D nowTex;

					if (pass == 0)
					{
						nowTex = texture;
					}
					else
					{
						nowTex = sampleBackBuffers[(pass - 1) % 2].GetTexture();
					}

					float width = nowTex.Width;
					float height = nowTex.Height;

					// SampleOffsetの計算
					Vector2 step = new Vector2(ShaftPow * sin / width, ShaftPow * cos / height);

					float stepPow = (float)(Math.Atan(Math.PI / 4.0) + 0.1f) * 280 / (width + height);


					for (int s = 0; s < this.SampleCount; s++)
					{
						float weigPow = (float)Math.Pow(0.95f, stepPow * s);

						sampleWeights[s] = aaColor[pass, s] * weigPow * (1.0f + pass) * 0.5f;

						sampleOffesets[s] = step * s;

						if (0.9f <= Math.Abs(sampleOffesets[s].X) || 0.9f <= Math.Abs(sampleOffesets[s].Y))
						{
							sampleOffesets[s] = new Vector2(0, 0);
							sampleWeights[s] = new Vector3(0, 0, 0);
						}
					}


					effPrmSampleWeights.SetValue(sampleWeights);
					effPrmSampleOffsets.SetValue(sampleOffesets);
					effPrmSampleCount.SetValue(this.SampleCount);

					if (pass == 0)
					{
						effPrmTexture.SetValue(texture);
					}
					else
					{
						effPrmTexture.SetValue(sampleBackBuffers[(pass - 1) % 2].GetTexture());
					}

					fillRectPrim.Draw(effectCrossFilter, effTechCrossFilter, 0);

					nowRT.End();
				}
			}
		}

		public void EndScreen()
		{
			backBuffer.Begin();
			graphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

			effPrmShaftNum.SetValue(this.shaftNum);

			for (int i = 0; i < shaftNum; i++)
			{
				effPrmShaftTextures[i].SetValue(shaftBackBuffers[i].GetTexture());
			}

			fillRectPrim.Draw(effectCrossFilter, effTechComposition, 0);

			backBuffer.End();
		}
		#endregion

		/// <summary>
		/// XFilterが生成した画像を返す
		/// </summary>
		public Texture2D GetTexture()
		{
			// Holds the result of the most recent Generate or EndScreen call.
			return backBuffer.GetTexture();
		}
	}
}
