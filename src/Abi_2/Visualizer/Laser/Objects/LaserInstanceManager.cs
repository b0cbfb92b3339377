/*
 * Renders lasers through instancing on ParticleManagerBase with LineVertex, sized for rayNum rays.
 * Each ray's index pattern covers a 3×3 vertex grid split into four quads. LoadContent must run
 * before Draw, because it loads the effect and caches the technique and the parameter handles.
 * Draw pushes the public World, View, Projection and CameraDir fields into the effect and then
 * defers to the base draw.
 */
using Abi_2.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Laser.Objects
{
	/// <summary>
	/// インスタンシング描画を行うラインセンサークラス
	/// </summary>
	class LaserInstanceManager : ParticleManagerBase<LineVertex>
	{
		EffectTechnique effTechLaser;

		EffectParameter effPrmWorld;					//World
		EffectParameter effPrmView;						//View
		EffectParameter effPrmProjection;				//Projection
		EffectParameter effPrmCameraDir;				//カメラ方向

		public Matrix World;
		public Matrix View;
		public Matrix Projection;
		public Vector3 CameraDir;

		//--------------------------------------------------
		#region publicコンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="game">ゲーム</param>
		/// <param name="rayNum">同時に存在可能なレーザー本数</param>
		public LaserInstanceManager(Game game, int rayNum)
			: base(game, rayNum, 8, LineVertex.VertexElements, LineVertex.SizeInBytes)
		{
		}
		#endregion

		//--------------------------------------------------
		#region publicメソッド
		public void LoadContent(ContentManager content)
		{
			// The base loads the effect; the technique and the parameters are then looked up by
			// name and cached for Draw.
			base.LoadContent("Visualizer/Laser/Fx/Laser", content);
			//エフェクト情報の取得
			effTechLaser = this.Effect.Techniques["Laser"];

			effPrmWorld = this.Effect.Parameters["World"];
			effPrmView = this.Effect.Parameters["View"];
			effPrmProjection = this.Effect.Parameters[@"Projection"];
			effPrmCameraDir = this.Effect.Parameters[@"CameraDir"];
		}

		/// <summary>
		/// 1個分のポリゴンを生成する
		/// </summary>
		/// <param name="particleCount">インデックスの数</param>
		/// <returns></returns>
		protected override IndexBuffer CreateIndexBuffer(int particleCount)
		{
			// 24 indices per ray: four quads × two triangles × three indices.
			int count = particleCount * 24;
			IndexBuffer returnIB = new IndexBuffer(Game.GraphicsDevice, count * sizeof(ushort), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
			ushort[] indexies = new ushort[count];

			// The 16-bit indices can only address vertices up to 65535, so particleCount·9 must
			// stay within that.
			ushort index = 0;
			for (int i = 0; i < count; i += 24)
			{
				int wi = i;
				for (int z = 0; z < 2; ++z)
				{
					for(int x = 0; x < 2; ++x)
					{
						// Quad (x, z) in the 3×3 grid uses triangles (a, a+1, a+3) and (a+3, a+1,
						// a+4); e.g. for the first ray, x=1 and z=1 give a=4 and indices
						// 4,5,7,7,5,8.
						int a = index + z * 3 + x;
						indexies[wi+0] = (ushort)(0 + a);
						indexies[wi+1] = (ushort)(1 + a);
						indexies[wi+2] = (ushort)(3 + a);
						indexies[wi+3] = (ushort)(3 + a);
						indexies[wi+4] = (ushort)(1 + a);
						indexies[wi+5] = (ushort)(4 + a);
						wi += 6;
					}
				}

				// Each ray owns nine consecutive vertices.
				index += 9;
			}
			returnIB.SetData(indexies);
			return returnIB;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public override void Draw(GameTime gameTime)
		{
			this.Effect.CurrentTechnique = effTechLaser;
			// The fields are copied on every draw, so changes made since the last draw take effect
			// immediately.
			effPrmWorld.SetValue(World);
			effPrmView.SetValue(View);
			effPrmProjection.SetValue(Projection);
			effPrmCameraDir.SetValue(CameraDir);
			base.Draw(gameTime);
		}
		#endregion
	}
}
