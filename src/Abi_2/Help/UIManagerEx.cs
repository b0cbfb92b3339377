/*
 * Extends the UI manager so it renders into a 1280x720 offscreen surface rather than the screen,
 * and only on frames where DrawRequest is set. Between requests the surface keeps its last image,
 * which GetTexture returns.
 */
using Microsoft.Xna.Framework;
using Hound;
using Hound.UI;
using Abi_2_Library.Graphics;

using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Help
{
	public class UIManagerEx : UIManager
	{
		RenderSurface	rsBackBuffer;

		public bool	DrawRequest
		{
			get;
			set;
		}


		bool	drawFirst=true;

		public UIManagerEx( Game game )
		: base(game)
		{
			rsBackBuffer	= new RenderSurface(game.GraphicsDevice,1280,720);

			DrawRequest		= false;
		}

		protected override void Dispose(bool disposing)
		{
			if( rsBackBuffer!=null )
			{
				rsBackBuffer.Dispose();
			}
			base.Dispose(disposing);
		}

		public override void Draw(GameTime gametime)
		{
			// On the very first frame the surface is cleared to transparent, so GetTexture returns
			// defined contents before any request.
			if( drawFirst )
			{
				drawFirst	= false;
				rsBackBuffer.Begin();
				base.Game.GraphicsDevice.Clear( new Color(0,0,0,0) );
				rsBackBuffer.End();
			}

			if( DrawRequest )
			{
				// The flag is reset here, so one request yields exactly one redraw.
				DrawRequest	= false;
				rsBackBuffer.Begin();
				base.Game.GraphicsDevice.Clear( new Color(0,0,0,0) );
				base.Draw(gametime);
				rsBackBuffer.End();
			}
		}

		public Texture2D GetTexture()
		{
			return	rsBackBuffer.GetTexture();
		}
	}
}
