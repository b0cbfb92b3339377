/*
 * A drawable component that, each frame, fetches a texture from a caller-supplied delegate and
 * draws it untinted at the screen's top-left corner in its own SpriteBatch pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Help
{
	class UILayerComponent : DrawableGameComponent
	{
		SpriteBatch		spriteBatch;

		public delegate Texture2D	GetTextureFunc();
		
		public GetTextureFunc	TextureFunc
		{
			get;
			set;
		}

		public UILayerComponent( Game game )
		: base(game)
		{
			spriteBatch	= new SpriteBatch(game.GraphicsDevice);
		}

		protected override void Dispose(bool disposing)
		{
			if( spriteBatch!=null )
			{
				spriteBatch.Dispose();
				spriteBatch=null;
			}

			base.Dispose(disposing);
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			// TextureFunc is called without a null check, so it must be assigned before the first
			// Draw.
			Texture2D	tTexture	= TextureFunc();

			spriteBatch.Begin();
			spriteBatch.Draw( tTexture,new Vector2(0,0),Color.White );
			spriteBatch.End();

			base.Draw(gameTime);
		}
	}
}
