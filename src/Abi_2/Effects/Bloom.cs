/*
 * Blurs a texture with a separable Gaussian-weighted filter, run as repeated full-screen passes
 * that alternate between two render surfaces. Each pass samples horizontally (even passes) or
 * vertically (odd passes) and recomputes normalized weights. The first pass reads the caller's
 * texture and offset, and each later pass reads the surface the previous pass wrote. Generate and
 * DrawScreen run the same passes and differ only in the arguments they pass to the surfaces' Begin
 * and End. GetTexture returns the last pass's surface. The constructor creates the effect,
 * surfaces and quad, and Dispose releases them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Abi_2_Library.Graphics;


using System;

namespace Abi_2.Effects
{

	public class Bloom : IDisposable
	{
		private const string PathEffectFile = "Effects/Bloom";


		/// <summary>
		/// Capacity of the offset and weight arrays; SampleCount must not exceed it, because the
		/// sample loops index these arrays directly.
		/// </summary>
		private const int MaxSampleCount = 15;

		private GraphicsDevice graphicsDevice;
		private ContentManager content;
		/// <summary>
		/// Ping-pong pair: pass i writes backBuffers[i % 2] and reads backBuffers[(i - 1) % 2].
		/// </summary>
		private RenderSurface[] backBuffers;

		private Vector2[] bloomSampleOffset;
		private float[]   bloomSampleWeight;

		private Effect effectBloom;
		private EffectTechnique effTechBloom;
		private EffectParameter effPrmSampleCount;
		private EffectParameter effPrmSampleOffset;
		private EffectParameter effPrmSampleWeight;
		private EffectParameter effPrmInputTexture;
		private EffectParameter effPrmOffset;

		private FillRectPrimitive fillRectPrim;

		/// <summary>
		/// ブルームをかける回数(値が大きいほど強い)
		/// </summary>
		public int BloomCount { get; set; }

		/// <summary>
		/// ブルーム用のサンプル数(値が小さいほど効果が弱い)
		/// </summary>
		public int SampleCount { get; set; }

		/// <summary>
		/// サンプル点の間隔(値が大きいほど効果が強い)
		/// </summary>
		public float SampleRangeScale { get; set; }

		public Bloom(Game game, int width, int height )
		{
			graphicsDevice = game.GraphicsDevice;

			bloomSampleOffset = new Vector2[MaxSampleCount];
			bloomSampleWeight = new float[MaxSampleCount];

			// ブルーム用変数初期化
			SampleRangeScale = 0.01f;
			BloomCount = 5;
			SampleCount = 5;

			// ブルーム用エフェクト読み込み
			content = new ContentManager( game.Services, game.Content.RootDirectory );
			// Loaded through a ContentManager of its own, which Dispose disposes together with the
			// effect.
			effectBloom = content.Load<Effect>(PathEffectFile);

			effTechBloom = effectBloom.Techniques["Bloom"];
			effPrmSampleCount    = effectBloom.Parameters["SampleCount"];
			effPrmSampleOffset   = effectBloom.Parameters["SampleOffset"];
			effPrmSampleWeight   = effectBloom.Parameters["SampleWeight"];
			effPrmInputTexture   = effectBloom.Parameters["InputTexture"];
			effPrmOffset     = effectBloom.Parameters["Offset"];

			// レンダリングターゲットを作る
      backBuffers = new RenderSurface[2];
			for ( int i = 0; i < backBuffers.Length; i++ )
			{
				backBuffers[i] = new RenderSurface( graphicsDevice, width, height );
			}


			fillRectPrim = new FillRectPrimitive( game, 1 );
			fillRectPrim.SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f, 0.0f, 0.0f, 1.0f, 1.0f, Color.White);
		}


		/// <summary>
		/// ブルームエフェクトを解放します。
		/// </summary>
		public void Dispose()
		{
			if ( fillRectPrim != null )
			{
				fillRectPrim.Dispose();
			}
			for ( int i = 0; i < backBuffers.Length; i++ )
			{
				if ( backBuffers[i] != null )
				{
					backBuffers[i].Dispose();
					backBuffers[i] = null;
				}
			}
			if ( effectBloom != null )
			{
				effectBloom.Dispose();
				effectBloom = null;
			}

			if ( content != null )
			{
				content.Dispose();
				content = null;
			}
		}

		/// <summary>
		/// ブラースケールのぼかし処理を開始します。
		/// </summary>
		public void Generate(Texture2D texture, Vector2? offset )
		{
			for ( int i = 0; i < BloomCount; i++ )
			{
				// Even passes render into surface 0 and odd passes into surface 1.
				backBuffers[i % 2].Begin( true );
				graphicsDevice.Clear( ClearOptions.Target, Color.Black, 1f, 0 );

				// サンプリング点とウエイトを作る
				float totalweight = 0f;
				for ( int s = 0; s < SampleCount; s++ )
				{
					// Offsets are centred on the pixel: with SampleCount 5 and SampleRangeScale
					// 0.01, s = 0..4 gives -0.02, -0.01, 0, 0.01, 0.02.
					float value = (s - (SampleCount - 1) * 0.5f) * SampleRangeScale;
					if ( i % 2 == 0 )
					{	// 水平方向
						bloomSampleOffset[s].X = value;
						bloomSampleOffset[s].Y = 0f;
					}
					else
					{	// 垂直方向
						bloomSampleOffset[s].X = 0f;
						bloomSampleOffset[s].Y = value;
					}
					// ガウス関数の式
					bloomSampleWeight[s] = (float)(Math.Exp( -value * value / 2f ) / Math.Sqrt(2 * Math.PI));
					totalweight += bloomSampleWeight[s];
				}
				// ウエイトを正規化
				for ( int s = 0; s < SampleCount; s++ )
				{
					// Weights then sum to 1, so a pass does not brighten or darken the image.
					bloomSampleWeight[s] /= totalweight;
				}

				// ブルームパラメータを設定
				effPrmSampleCount.SetValue(SampleCount);
				effPrmSampleOffset.SetValue(bloomSampleOffset);
				effPrmSampleWeight.SetValue(bloomSampleWeight);

				// オフセットの設定
				if ( i == 0 )
				{
					if ( offset != null )
					{	// オフセットが渡されたら新しいオフセットに更新する
						effPrmOffset.SetValue( offset.Value );
					}
					else
					{	// オフセットがないときはゼロ
						effPrmOffset.SetValue(new Vector2( 0f, 0f ));
					}
					effPrmInputTexture.SetValue(texture);
				}
				else
				{ // 2回目以降は前回の結果を入力にする
					effPrmOffset.SetValue(new Vector2(0f, 0f));
					// The previous pass wrote this surface, so the blur accumulates: horizontal,
					// then vertical, and so on.
					effPrmInputTexture.SetValue(backBuffers[(i-1) % 2].GetTexture());
				}
				fillRectPrim.Draw(effectBloom, effTechBloom, 0);

				backBuffers[i % 2].End(true);
			}
		}

		public void BeginScreen()
		{
		}

		/// <summary>
		/// Runs the same passes as Generate, but calls Begin and End on the surfaces without the
		/// true argument.
		/// </summary>
		public void DrawScreen(Texture2D texture, Vector2? offset)
		{
			
			// With BloomCount 0 nothing is drawn and the surfaces keep their previous contents.
			for (int i = 0; i < BloomCount; i++)
			{
				backBuffers[i % 2].Begin();
				graphicsDevice.Clear(ClearOptions.Target, Color.Black, 1f, 0);

				// サンプリング点とウエイトを作る
				float totalweight = 0f;
				for (int s = 0; s < SampleCount; s++)
				{
					float value = (s - (SampleCount - 1) * 0.5f) * SampleRangeScale;
					if (i % 2 == 0)
					{	// 水平方向
						bloomSampleOffset[s].X = value;
						bloomSampleOffset[s].Y = 0f;
					}
					else
					{	// 垂直方向
						bloomSampleOffset[s].X = 0f;
						bloomSampleOffset[s].Y = value;
					}
					// ガウス関数の式
					bloomSampleWeight[s] = (float)(Math.Exp(-value * value / 2f) / Math.Sqrt(2 * Math.PI));
					totalweight += bloomSampleWeight[s];
				}
				// ウエイトを正規化
				for (int s = 0; s < SampleCount; s++)
				{
					bloomSampleWeight[s] /= totalweight;
				}

				// ブルームパラメータを設定
				effPrmSampleCount.SetValue(SampleCount);
				effPrmSampleOffset.SetValue(bloomSampleOffset);
				effPrmSampleWeight.SetValue(bloomSampleWeight);

				// オフセットの設定
				if (i == 0)
				{
					if (offset != null)
					{	// オフセットが渡されたら新しいオフセットに更新する
						effPrmOffset.SetValue(offset.Value);
					}
					else
					{	// オフセットがないときはゼロ
						effPrmOffset.SetValue(new Vector2(0f, 0f));
					}
					effPrmInputTexture.SetValue(texture);
				}
				else
				{ // 2回目以降は前回の結果を入力にする
					effPrmOffset.SetValue(new Vector2(0f, 0f));
					effPrmInputTexture.SetValue(backBuffers[(i - 1) % 2].GetTexture());
				}
				fillRectPrim.Draw(effectBloom, effTechBloom, 0);

				backBuffers[i % 2].End();
			}

		}

		public void EndScreen()
		{
		}

		public Texture2D GetTexture()
		{
			// With no passes, no surface holds a result, so this throws.
			if ( BloomCount <= 0 )
			{
				throw new ArgumentOutOfRangeException();
			}
			// For example, BloomCount 5 ends with pass 4, which wrote surface 0.
			return backBuffers[(BloomCount-1) % 2].GetTexture();
		}


	}

}
