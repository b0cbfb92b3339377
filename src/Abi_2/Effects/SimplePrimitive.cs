/*
 * Draws screen-space quads and user primitive lists through an XNA Effect, using one
 * VertexPositionColorTexture declaration made in the constructor. The three DrawRect overloads
 * lead into the pass-index version, which fills a reused four-vertex buffer as a triangle strip.
 * DrawPrims draws the caller's array once per pass. DrawBox first copies four caller vertices into
 * the buffer. Each draw assigns the declaration to the device before Effect.Begin, so it must not
 * run after Dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Hound;
using Hound.Utility;
using Hound.Audio;

namespace Abi_2.Effects
{
	/// <summary>
	/// 衝撃エフェクト最初のほう。
	/// </summary>
	public class SimplePrimitive
	{
		private Game game;

		private VertexDeclaration vertexDeclaration;

		/// <summary>
		/// Scratch buffer used by both DrawRect and DrawBox; each call overwrites all four entries,
		/// so its contents only matter during that one draw.
		/// </summary>
		private VertexPositionColorTexture[] vertices;

		public Game Game
		{
			get
			{
				return game;
			}
		}

		public SimplePrimitive(Game game)
		{
			this.game = game;
			vertexDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexPositionColorTexture.VertexElements);
			vertices = new VertexPositionColorTexture[4];
		}

		public virtual void Dispose()
		{
			// Nulling the field makes a second Dispose call do nothing.
			if (vertexDeclaration != null)
			{
				vertexDeclaration.Dispose();
				vertexDeclaration = null;
			}
		}

		public void DrawRect(Effect effect, string tech, Rectangle plane, Rectangle uv, Color diffuse)
		{
			// Converts the rectangles to min/max edges, e.g. plane (10,20,30,40) becomes x 10..40
			// and y 20..60.
			DrawRect(effect, tech, plane.X, plane.Y, plane.X + plane.Width, plane.Y + plane.Height, uv.X, uv.Y, uv.X + uv.Width, uv.Y + uv.Height, diffuse);
		}

		public void DrawRect(Effect effect, string tech, float minx, float miny, float maxx, float maxy, float u0, float v0, float u1, float v1, Color diffuse)
		{
			// Uses the technique's first pass only.
			DrawRect(effect, tech, 0, minx, miny, maxx, maxy, u0, v0, u1, v1, diffuse);
		}

		public void DrawRect(Effect effect, string tech, int passIdx, float minx, float miny, float maxx, float maxy, float u0, float v0, float u1, float v1, Color diffuse)
		{
			// Vertex 0 takes the max-y edge with v0, so v0 maps to the larger y. The strip order
			// (left/maxy, right/maxy, left/miny, right/miny) forms two triangles that cover the
			// rectangle.
			float luX = minx;
			float luY = maxy;
			float ruX = maxx;
			float ruY = maxy;
			float ldX = minx;
			float ldY = miny;
			float rdX = maxx;
			float rdY = miny;
			game.GraphicsDevice.VertexDeclaration = vertexDeclaration;
			effect.CurrentTechnique = effect.Techniques[tech];

			vertices[0].Position.X = luX;
			vertices[0].Position.Y = luY;
			vertices[1].Position.X = ruX;
			vertices[1].Position.Y = ruY;
			vertices[2].Position.X = ldX;
			vertices[2].Position.Y = ldY;
			vertices[3].Position.X = rdX;
			vertices[3].Position.Y = rdY;

			vertices[0].TextureCoordinate.X = u0;
			vertices[0].TextureCoordinate.Y = v0;
			vertices[1].TextureCoordinate.X = u1;
			vertices[1].TextureCoordinate.Y = v0;
			vertices[2].TextureCoordinate.X = u0;
			vertices[2].TextureCoordinate.Y = v1;
			vertices[3].TextureCoordinate.X = u1;
			vertices[3].TextureCoordinate.Y = v1;

			for (int i = 0; i < 4; i++)
			{
				vertices[i].Position.Z = 0f;
				vertices[i].Color = diffuse;
			}

			effect.Begin();
			EffectPass pass = effect.CurrentTechnique.Passes[passIdx];
			pass.Begin();
			// Only the pass at passIdx is drawn, while DrawPrims and DrawBox run every pass.
			effect.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vertices, 0, 2);
			pass.End();
			effect.End();
		}


		/// <summary>
		/// primNum counts primitives, not vertices; a TriangleStrip of n triangles reads n+2
		/// vertices from the array.
		/// </summary>
		public void DrawPrims(Effect effect, EffectTechnique tech, PrimitiveType type, VertexPositionColorTexture[] vertices, int primNum)
		{
			game.GraphicsDevice.VertexDeclaration = vertexDeclaration;

			effect.CurrentTechnique = tech;

			effect.Begin();
			for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
			{
				EffectPass pass = effect.CurrentTechnique.Passes[i];
				pass.Begin();

				effect.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(type, vertices, 0, primNum);

				pass.End();
			}
			effect.End();
		}




		protected void DrawBox(Effect effect, string tech, VertexPositionColorTexture[] _vertices)
		{
			game.GraphicsDevice.VertexDeclaration = vertexDeclaration;
			effect.CurrentTechnique = effect.Techniques[tech];


			// Copies as many entries as the internal buffer holds, which is four, so _vertices
			// needs at least four.
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = _vertices[i];
			}




			effect.Begin();
			for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
			{
				EffectPass pass = effect.CurrentTechnique.Passes[i];
				pass.Begin();

				game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vertices, 0, 2);

				pass.End();
			}
			effect.End();
		}

	}
}
