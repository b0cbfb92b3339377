/*
 * Draws two textured quads that scroll a fixed region of a grid texture sideways. InitiaizeObject
 * must run first, because it loads the grid effect and builds both fill-rect primitives that
 * Update, Draw and Dispose index into. Material must also be set before Draw. Each Update shifts
 * both UV offsets, flips each primitive and rewrites its four vertices. Draw then renders the
 * first quad with an identity vp matrix, and the second quad, a parallelogram shaped by the grid
 * parameters, through a perspective camera.
 */
#region Using
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Effects;
using Abi_2_Library.Media;
#endregion

namespace Abi_2.Visualizer.Bone.Objects
{
	public class Grid : IDisposable
	{
		#region Implementation
		Game game;
		/// <summary>
		/// ビジュアライザーパラメータを取得または設定する
		/// </summary>
		BoneVisualizerParam visualizerParam;
		/// <summary>
		/// グリッドエフェクトを取得または設定する
		/// </summary>
		Effect gridEffect;
		/// <summary>
		/// マテリアルを取得または設定する
		/// </summary>
		public Texture2D Material
		{ 
			set { this.material = value; }
		}
		private Texture2D material = null;
		/// <summary>
		/// 右上のUVオフセットを取得または設定する
		/// </summary>
		Vector2 ofsRightUpUV;
		/// <summary>
		/// 左下のUVオフセットを取得または設定する
		/// </summary>
		Vector2 ofsLeftDownUV;
		/// <summary>
		/// 塗りつぶし矩形プリミティブを取得または設定する
		/// </summary>
		FillRectPrimitive[] fillRectPrims;
		/// <summary>
		/// 右下の頂点データ
		/// </summary>
		VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[4];

		public Grid(Game game, BoneVisualizerParam visualizerParam)
		{
			this.game = game;
			this.visualizerParam = visualizerParam;
		}

		public void InitiaizeObject(ContentManager content)
		{
			// エフェクトを作成する
			gridEffect = content.Load<Effect>("Visualizer/Bone/Fx/Grid");
			// 塗りつぶし矩形プリミティブを作成する
			CreateFillRectPrims();
		}

		/// <summary>
		/// 塗りつぶし矩形プリミティブを作成する
		/// </summary>
		private void CreateFillRectPrims()
		{
			fillRectPrims = new FillRectPrimitive[2];
			// 塗りつぶし矩形プリミティブを作成する
			for(int i = 0; i < fillRectPrims.Length; i++)
			{
				// Index 0 holds the upper-left quad and index 1 the lower-right one; Update and
				// the two draw helpers rely on this order.
				fillRectPrims[i] = new FillRectPrimitive(game, 3);
			}
		}
		/// <summary>
		/// 塗りつぶし矩形プリミティブの左上の頂点データを設定する
		/// </summary>
		/// <param name="prim">塗りつぶし矩形プリミティブ</param>
		private void SetFillRectPrimVertexDataLeftUp(FillRectPrimitive prim)
		{
			VertexPositionColorTexture[] vertices = prim.VertexData;

			// The corners cover x from 0.25 to 1 and y from 0.5 to 1. Alpha runs from 0 on the x =
			// 0.25 edge to 0.125 on the x = 1 edge. The texture coordinates span the same
			// sub-rectangle that DrawLeftUp passes as GridMinUV and GridMaxUV, shifted by the
			// scrolling offset.
			vertices[0] = new VertexPositionColorTexture(new Vector3(0.25f, 1.0f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 0.000f), new Vector2(0.625f, 0.0f) + ofsRightUpUV);
			vertices[1] = new VertexPositionColorTexture(new Vector3(1.00f, 1.0f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 0.125f), new Vector2(0.8276367f, 0.0f) + ofsRightUpUV);
			vertices[2] = new VertexPositionColorTexture(new Vector3(0.25f, 0.5f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 0.000f), new Vector2(0.625f, 0.20263672f) + ofsRightUpUV);
			vertices[3] = new VertexPositionColorTexture(new Vector3(1.00f, 0.5f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 0.125f), new Vector2(0.8276367f, 0.20263672f) + ofsRightUpUV);
			prim.SetData();
		}
		/// <summary>
		/// 塗りつぶし矩形プリミティブの右下の頂点データを設定する
		/// </summary>
		/// <param name="prim">塗りつぶし矩形プリミティブ</param>
		private void SetFillRectPrimVertexDataRightDown(FillRectPrimitive prim)
		{
			// The directions are normalised so that Length1 and Length2 alone set the edge
			// lengths. For example, Normal1 (0,-2,0) with Length1 0.5 puts vertices[2] at
			// (-1,-0.75,0).
			Vector3 normal1 = Vector3.Normalize(visualizerParam.GridParam.Normal1);
			Vector3 normal2 = Vector3.Normalize(visualizerParam.GridParam.Normal2);
			VertexPositionColorTexture[] vertices = prim.VertexData;

			vertices[0] = new VertexPositionColorTexture(new Vector3(-1.0f, -0.25f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 0.500f), new Vector2(0.6250f, 0.0f) + ofsLeftDownUV);
			// These writes go to prim.VertexData as in the upper-left case, and prim.SetData
			// then sends them.
			vertices[1] = new VertexPositionColorTexture(vertices[0].Position + normal2 * visualizerParam.GridParam.Length2, new Color(1.0f, 1.0f, 1.0f, 0.000f), new Vector2(0.8276367f, 0.0f) + ofsLeftDownUV);
			vertices[2] = new VertexPositionColorTexture(vertices[0].Position + normal1 * visualizerParam.GridParam.Length1, new Color(1.0f, 1.0f, 1.0f, 0.125f), new Vector2(0.6250f, 0.20263672f) + ofsLeftDownUV);
			// Built from vertices[2] plus the Normal2 edge, so the four corners form a
			// parallelogram anchored at (-1,-0.25,0). Alpha is 0.5 at the anchor and fades to 0 at
			// both Normal2-side corners.
			vertices[3] = new VertexPositionColorTexture(vertices[2].Position + normal2 * visualizerParam.GridParam.Length2, new Color(1.0f, 1.0f, 1.0f, 0.000f), new Vector2(0.8276367f, 0.20263672f) + ofsLeftDownUV);
			prim.SetData();
		}

		public void Dispose()
		{
			for(int i = 0; i < fillRectPrims.Length; i++)
			{
				if(fillRectPrims[i] != null)
				{
					fillRectPrims[i].Dispose();
					fillRectPrims[i] = null;
				}
			}
            // Entries are set to null after disposal, so a second Dispose call skips them.
            if (gridEffect != null)
            {
                gridEffect.Dispose();
                gridEffect = null;
            }
		}
		#endregion

		#region Method
		/// <summary>
		/// 更新する
		/// </summary>
		/// <param name="gameTime">タイミング</param>
		/// <param name="visualizationdata">ビジュアライザーデータ</param>
		public void Update(GameTime gameTime, VisualizationData visualizationdata)
		{
			// 左上
			ofsRightUpUV += new Vector2(-0.001f, 0.0f);
			// The primitive is flipped before its vertices are rewritten. The UV offset above
			// moves by a fixed -0.001 per call rather than by elapsed time, so at 60 calls a
			// second it moves 0.06 each second.
			fillRectPrims[0].Flip();
			SetFillRectPrimVertexDataLeftUp(fillRectPrims[0]);
			// 右下
			ofsLeftDownUV += new Vector2(-0.001f, 0.0f);
			fillRectPrims[1].Flip();
			SetFillRectPrimVertexDataRightDown(fillRectPrims[1]);
		}

		/// <summary>
		/// 描画する
		/// </summary>
		/// <param name="gameTime">タイミング</param>
		/// <param name="visualizationdata">ビジュアライザーデータ</param>
		public void Draw(GameTime gameTime, VisualizationData visualizationdata)
		{
			DrawLeftUp();
			DrawRightDown();
		}

		private void DrawLeftUp()
		{
			gridEffect.Parameters["vp"].SetValue(Matrix.Identity);
			gridEffect.Parameters["GridTex"].SetValue(material);
			gridEffect.Parameters["GridMinUV"].SetValue(new Vector2(0.625f, 0.0f));
			gridEffect.Parameters["GridMaxUV"].SetValue(new Vector2(0.8276367f, 0.20263672f));
			// These two counts are swapped (1 and 2) for the lower-right quad.
			gridEffect.Parameters["HCount"].SetValue(2.0f);
			gridEffect.Parameters["VCount"].SetValue(1.0f);
			fillRectPrims[0].Draw(gridEffect, gridEffect.Techniques["Grid"], 0);
		}

		private void DrawRightDown()
		{
			// The camera sits one unit in front of the origin, looking down -Z with +Y up. The
			// aspect ratio comes from the current viewport; for example, 1280x720 gives about
			// 1.78.
			Matrix view = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 1.0f), new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f));
			Matrix proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), (float)game.GraphicsDevice.Viewport.Width / (float)game.GraphicsDevice.Viewport.Height, 0.1f, 10000.0f);

			// With XNA's row-vector convention, view is applied first and projection second.
			gridEffect.Parameters["vp"].SetValue(view * proj);
			gridEffect.Parameters["GridTex"].SetValue(material);
			gridEffect.Parameters["GridMinUV"].SetValue(new Vector2(0.625f, 0.0f));
			gridEffect.Parameters["GridMaxUV"].SetValue(new Vector2(0.8276367f, 0.20263672f));
			gridEffect.Parameters["HCount"].SetValue(1.0f);
			gridEffect.Parameters["VCount"].SetValue(2.0f);
			fillRectPrims[1].Draw(gridEffect, gridEffect.Techniques["Grid"], 0);
		}
		#endregion
	}
}
