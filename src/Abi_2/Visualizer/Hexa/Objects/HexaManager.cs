/*
 * Drives the hexa visualizer's floating textured quads. Each configured rectangle gets a
 * sample-texture slot, which is spawned at random, drifts along Z and is drawn as a particle
 * through the Structural effect. Two Alpha8 surfaces are used in turn: one is sampled while the
 * other is rebuilt from it, so each alpha image is derived from the previous one. Initialize must
 * run before LoadContent, which loads into the permeater that Initialize creates. Update,
 * AddStructural, Draw and DrawSwapAlphaChannel then share the slot array and the surface index
 * target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Hound.Debug;
using Hound.Utility;
using Abi_2_Library.Graphics;

namespace Abi_2.Visualizer.Hexa.Objects
{
	class HexaManager
	{
		/// <summary>
		/// Sizes the index buffer, the vertex buffer and the particles array.
		/// </summary>
		const	int		MaxParticleCount	= 32;

		Game	game;	// インスタンス設定用.

		HexaVisualizerParam	visualizerParam;

		Random					rand;			// 乱数.

		SpriteBatch				spriteBatch;

		Texture2D				material;
		RenderSurface[]			canvasAlphaChannels;

		AlphaChannelPermeater	alphaChannelPermeater;

		Effect					effStructural;

		/// <summary>
		/// Index (0 or 1) of the surface that feeds the next alpha rebuild; Draw flips it.
		/// </summary>
		int						target;
		SampleTextureInfo[]		smpTexInfos;


		WritableVertexBuffer	vertexBuffer;
		StructuralParticle[]	particles;
		VertexDeclaration		particleVDecl;

		IndexBuffer	primitiveIndexBuffer;

		bool	drawFirst=true;

		public Matrix View;
		public Matrix Projection;

		/// <summary>
		/// Four destination points 500 units away in Z; only their Z ends up in Move, since X and Y
		/// are zeroed after spawning.
		/// </summary>
		Vector3[] NextTbl={
			new Vector3(-100, -100, -500),
			new Vector3(-100,  100, -500),
			new Vector3( 100, -100, -500),
			new Vector3( 100,  100, -500),
		};
		public HexaManager(Game game,HexaVisualizerParam visualizerParam)
		{
			this.game	= game;
			this.visualizerParam=visualizerParam;

			// 使用する表示面のインデックス.
			target	= 0;

			// 乱数.
			rand	= new Random();
		}


		//------------
		// 初期化.
		//------------
		public void Initialize()
		{
			StructuralsParam	sp	= visualizerParam.StructuralsParam;

			// 転送用テクスチャ情報.
			smpTexInfos	= new SampleTextureInfo[sp.Rects.Count];

			// Points is read with the same index as Rects, so it needs at least as many entries.
			for( int i=0;i<smpTexInfos.Length;i++ )
			{
				Point	p	= sp.Points[i];
				smpTexInfos[i]	=
					new SampleTextureInfo( sp.Rects[i],
									new Vector2[1]{ new Vector2((float)p.X,(float)p.Y) },
									false																);
			}

			alphaChannelPermeater	= new AlphaChannelPermeater(game,smpTexInfos.Length);

			// インデックスバッファ.
			primitiveIndexBuffer	= CreateIndexBuffer(MaxParticleCount);

			int	size	= MaxParticleCount*StructuralParticle.SizeInBytes;

			vertexBuffer	= new WritableVertexBuffer(	game.GraphicsDevice, size, 3);

			particleVDecl	= new VertexDeclaration(
										game.GraphicsDevice,
										StructuralParticle.VertexElements );


			particles		= new StructuralParticle[MaxParticleCount];
		}

		IndexBuffer CreateIndexBuffer(int particleCount)
		{
			// Six indices per particle describe one quad as two triangles; 32 particles give 192
			// ushorts, 384 bytes.
			int	indexCount	= particleCount*6;

			IndexBuffer	indexBuffer	= new IndexBuffer(	game.GraphicsDevice,
															indexCount*sizeof(ushort),
															BufferUsage.WriteOnly,
															IndexElementSize.SixteenBits	);

			ushort[]	indices	= new ushort[indexCount];

			ushort		start	= 0;
			for( int i=0;i<indexCount;i+=6 )
			{
				// For the second quad start is 4, giving triangles 4,5,6 and 6,5,7, which share
				// the 5–6 edge.
				indices[i  ]	= start;
				indices[i+1]	= (ushort)(start + 1);
				indices[i+2]	= (ushort)(start + 2);
				indices[i+3]	= (ushort)(start + 2);
				indices[i+4]	= (ushort)(start + 1);
				indices[i+5]	= (ushort)(start + 3);

				start+=4;
			}

			indexBuffer.SetData(indices);

			return	indexBuffer;
		}

		//------------
		// コンテンツ.
		//------------
		public void LoadContent(ContentManager content)
		{
			spriteBatch	= new SpriteBatch( game.GraphicsDevice );

			material	= content.Load<Texture2D>( "Visualizer/Hexa/Texture/material" );

			effStructural		= content.Load<Effect>( "Visualizer/Hexa/Fx/Structural" );

			// Two Alpha8 surfaces at half the material's size: a 512x512 material gives 256x256
			// each.
			canvasAlphaChannels	= new RenderSurface[2];
			for( int i=0;i<canvasAlphaChannels.Length;i++ )
			{
				canvasAlphaChannels[i]	=
					new RenderSurface(	game.GraphicsDevice,
										material.Width/2, material.Height/2,
										SurfaceFormat.Alpha8								);
			}

			// alphaChannelPermeater is created in Initialize, so this call needs Initialize to
			// have run.
			alphaChannelPermeater.LoadContent(content);
		}

		//--------------
		// 開放.
		//--------------
		public void Dispose()
		{
			if( alphaChannelPermeater!=null )
			{
				alphaChannelPermeater.Dispose();
				alphaChannelPermeater=null;
			}

			// canvasAlphaChannels is created only in LoadContent and is indexed without a null
			// check, so Dispose expects LoadContent to have run.
			for( int i=0;i<canvasAlphaChannels.Length;i++ )
			{
				if( canvasAlphaChannels[i]!=null )
				{
					canvasAlphaChannels[i].Dispose();
					canvasAlphaChannels[i]	= null;
				}
			}

			if( effStructural!=null )
			{
				effStructural.Dispose();
				effStructural	= null;
			}

			if( material!=null )
			{
				material.Dispose();
				material	= null;
			}

			if( spriteBatch!=null )
			{
				spriteBatch.Dispose();
				spriteBatch	= null;
			}

			if( particleVDecl!=null )
			{
				particleVDecl.Dispose();
				particleVDecl	= null;
			}

			if( vertexBuffer!=null )
			{
				vertexBuffer.Dispose();
				vertexBuffer	= null;
			}

			if( primitiveIndexBuffer!=null )
			{
				primitiveIndexBuffer.Dispose();
				primitiveIndexBuffer	= null;
			}
		}

		//--------------
		// 更新.
		//--------------
		public void Update( GameTime gameTime )
		{
			for( int i=0;i<smpTexInfos.Length;i++ )
			{
				SampleTextureInfo	si	= smpTexInfos[i];
				if( si.Enable )
				{
					// Move is scaled by elapsed milliseconds, so drift speed is per millisecond
					// regardless of frame rate.
					si.Position		+= si.Move*(float)gameTime.ElapsedGameTime.TotalMilliseconds;
					si.Rotate		+= si.AddRotate;

					// A slot retires once it crosses Z = 0, which frees it for AddStructural.
					if( si.Position.Z<0.0f )
					{
						si.Enable	= false;
					}
				}
			}
		}

		//------------
		// 描画.
		//------------
		public void Draw( GameTime gameTime , Texture2D fogNear,Texture2D fogFar )
		{
			// Both surfaces start transparent, so the first rebuild and the first particle draw
			// read defined contents.
			if( drawFirst )
			{
				drawFirst	= false;
				for( int i=0;i<canvasAlphaChannels.Length;i++ )
				{
					canvasAlphaChannels[i].Begin(true);
					{
						game.GraphicsDevice.Clear(
												ClearOptions.Target,
												new Color(0,0,0,0),
												0,0													);
					}
					canvasAlphaChannels[i].End(true);
				}
			}

			// Particles sample canvasAlphaChannels[1-target] before target flips. A
			// DrawSwapAlphaChannel call after this reads the surface just sampled and writes the
			// other, which the next Draw samples.
			DrawParticles(fogNear,fogFar);

			// 表示面を一個飛ばしで使う( 現在の面を更新に使用するため ).
			target	= 1-target;

		}
		//---------
		// 描画. ( アルファチャンネルの入れ替え描画).
		//---------
		public void DrawSwapAlphaChannel()
		{
			// Rebuilds the non-source surface: it is cleared to black, filled by the permeater
			// from the source surface, and then newly spawned slots are stamped on top.
			canvasAlphaChannels[1-target].Begin(true);
			{
				game.GraphicsDevice.Clear(
										ClearOptions.Target,
										Color.Black,
										0,0													);

				alphaChannelPermeater.AlphaSpeed		= 0.25f;
				alphaChannelPermeater.AlphaInfPixPow	= 0.00025f;
				alphaChannelPermeater.DrawPermeater(	smpTexInfos,
														canvasAlphaChannels[target].GetTexture(),
														material												);

				// アルファチャンネルに新規描画.
				for( int i=0;i<smpTexInfos.Length;i++ )
				{
					if( smpTexInfos[i].EnableTrg )
					{
						// Clearing EnableTrg makes each spawned slot's alpha get stamped only
						// once.
						smpTexInfos[i].EnableTrg	= false;
						alphaChannelPermeater.DrawAlphaChannel(	smpTexInfos[i],
																material								);
					}
				}
			}
			canvasAlphaChannels[1-target].End(true);
		}

		void DrawParticles( Texture2D fogNear,Texture2D fogFar )
		{
			// Flip runs once per draw before SetData, whose returned offset becomes the stream
			// offset.
			vertexBuffer.Flip();


			int	count	= 0;

			for( int i=0;i<smpTexInfos.Length;i++ )
			{
				SampleTextureInfo	si	= smpTexInfos[i];
				if( si.Enable )
				{
					Rectangle	rect	= si.Rect;
					// uv座標.
					float	r0	= (float)rect.X/(float)material.Width;
					float	r1	= (float)rect.Y/(float)material.Height;
					float	r2	= (float)(rect.X+rect.Width )/(float)material.Width;
					float	r3	= (float)(rect.Y+rect.Height)/(float)material.Height;

					particles[count].Position	= si.Position;

					particles[count].Scale		= si.Scale;
					particles[count].Texcoord0	= new Vector4(r0,r1,r2,r3);
					particles[count].Texcoord1	= new Vector4(si.Rotate,0,0,0);;
					count++;
				}
			}

			// With no enabled slots nothing is submitted and effect and device state are left
			// untouched.
			if( count==0 )
			{
				return;
			}

			int	vertexOffset	=
				vertexBuffer.SetData<StructuralParticle>(particles,0,count);

			game.GraphicsDevice.VertexDeclaration	= particleVDecl;
			game.GraphicsDevice.Vertices[0].SetSource(	vertexBuffer.VertexBuffer,
														vertexOffset,
														StructuralParticle.SizeInBytes	);

			// エフェクト.
			effStructural.CurrentTechnique	= effStructural.Techniques["WriteStructural"];

			effStructural.Parameters["View"]			.SetValue(View);
			effStructural.Parameters["Projection"]		.SetValue(Projection);
			effStructural.Parameters["Texture"]			.SetValue(material);

			effStructural.Parameters["AlphaTexture"]	.SetValue(canvasAlphaChannels[1-target].GetTexture());

			effStructural.Parameters["TexFogNear"]		.SetValue(fogNear);
			effStructural.Parameters["TexFogFar"]		.SetValue(fogFar);

			effStructural.Parameters["TexWidth"]		.SetValue(material.Width);
			effStructural.Parameters["TexHeight"]		.SetValue(material.Height);

			effStructural.Parameters["FogScale"]		.SetValue(visualizerParam.DefaultParam.FogScale);

			effStructural.Begin();
			{
				effStructural.CurrentTechnique.Passes[0].Begin();
				{
					game.GraphicsDevice.Indices	= primitiveIndexBuffer;
					// Each particle uses two triangles of the shared index buffer, hence count*2
					// primitives.
					game.GraphicsDevice.DrawIndexedPrimitives(
											PrimitiveType.TriangleList,
											0,0,count,0,count*2				);
				}
				effStructural.CurrentTechnique.Passes[0].End();
			}
			effStructural.End();
		}


		public void AddStructural()
		{
			// Counts the free slots, then picks one uniformly by drawing a random index and
			// counting it down while walking the free slots again.
			int	count=0;
			for( int i=0;i<smpTexInfos.Length;i++ )
			{
				if( !smpTexInfos[i].Enable )
				{
					count++;
				}
			}
			if( count==0 )
			{
				return;
			}

			int	index	= rand.Next(count);

			for( int i=0;i<smpTexInfos.Length;i++ )
			{
				SampleTextureInfo	si=smpTexInfos[i];
				if( !si.Enable )
				{
					if( index==0 )
					{
					int	x		= rand.Next(NextTbl.Length);
					Vector3 next	= NextTbl[x]
											+ new Vector3(
												((float)rand.NextDouble()-0.5f)*2.0f*10.0f,
												((float)rand.NextDouble()-0.5f)*2.0f*10.0f,0.0f )
											;


						si.Enable		= true;
						// Spawn point: x in [-12,12), y in [-6.75,6.75), z in [65,75).
						si.Position	= new Vector3(
											((float)rand.NextDouble()-0.5f)*1.5f*16.0f,
											((float)rand.NextDouble()-0.5f)*1.5f*9.0f,
											((float)rand.NextDouble()      )*10.0f + 65.0f
											);
						// Only Move.Z survives. Example: z=70 and divisor 6000*16=96000 give
						// Move.Z ≈ -0.0059 per ms, so Update retires the slot after about 11.8 s.
						si.Move		= (next - si.Position)*(1.0f/(rand.Next(5400,7200)*16));
						si.Move.X	= 0.0f;
						si.Move.Y	= 0.0f;
						si.EnableTrg	= true;
						si.Rotate		= 0.0f;
						// Spin per Update call lies in [-0.005, 0.005).
						si.AddRotate	= (((float)rand.NextDouble()-0.5f))*0.01f;
						si.Scale		= 2.5f;

						return;
					}
					index--;
				}
			}
		}
	}
}
