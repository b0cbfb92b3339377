/*
 * Shows an animated loading indicator. The constructor builds a timeline of sprite-sheet frames,
 * Update moves a cursor through that timeline by elapsed time, and Draw renders the current frame
 * plus a fixed 256×40 region of the same texture. Initialize must run before Draw, because it
 * creates the sprite batch and loads the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Hound.Input;
using Hound.Scene;
using Hound.Graphics;

namespace Abi_2
{
	/// <summary>
	/// LoadingScene クラス
	/// </summary>
	public class LoadingScene : Scene
	{
		/// <summary>
		/// アニメーション情報構造体
		/// </summary>
		private struct AnimeInfo
		{
			/// <summary>
			/// Running time in ms at which this frame ends. Update moves past the entry once the
			/// accumulated timer exceeds it.
			/// </summary>
			public float Time;
			public Rectangle SrcRect;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="time">表示時間</param>
			/// <param name="rect">参照矩形</param>
			public AnimeInfo( float time, Rectangle rect )
			{
				Time    = time;
				SrcRect = rect;
			}
		};

		private ContentManager                     Content;    // コンテンツ管理用
		private SpriteBatch spritebatch;
		private Texture2D	loadimage;
		/// <summary>
		/// Holds the 64 frames of a 4×16 sheet of 64 px cells, plus one final entry that repeats
		/// the first cell.
		/// </summary>
		private AnimeInfo[] AnimeTable = new AnimeInfo[65]; // アニメーション用
		private int         animecursor;            // アニメーション情報参照用
		private int         animetimer;             // アニメーション時間参照用

        public LoadingScene( SceneManager manager ) : base( manager )
        {
			int idx = 0;
			float posX = 0.0f;
			// One frame step of about 16.67 ms, which is 60 steps per second.
			float time = 1.0f/60.0f*1000;

			for( int y = 0; y < 4; ++y )
			{
				for( int x = 0; x < 16; ++x )
				{
					AnimeTable[ idx ] = new AnimeInfo(
						posX,
						new Rectangle(x*64,y*64,64,64)
					);

					// After the 16th cell of each row the running time jumps by 1000 ms. Frame 15
					// ends at 250 ms, but frame 16 ends at 1250 ms, so the first cell of each
					// later row stays up about a second.
					if( x == 15 )
						posX += 1000.0f;
					else
						posX += time;
					
					idx++;
				}
			}
			// The extra entry ends at 5000 ms (four rows of 1250 ms each), after which Update
			// wraps back to the start.
			AnimeTable[ 64 ]	= new AnimeInfo( posX, new Rectangle(0,0,64,64) );
        }

        protected override void Initialize()
        {
			Content		= new ContentManager( Game.Services );
			Content.RootDirectory = Game.Content.RootDirectory;

			spritebatch	= new SpriteBatch( Game.GraphicsDevice );
			loadimage	= Content.Load<Texture2D>( "image/nowload" );
        }

        protected override void Dispose()
        {
			if( loadimage != null )
			{
				loadimage.Dispose();
				loadimage	= null;
			}

			if( spritebatch != null )
			{
				spritebatch.Dispose();
				spritebatch = null;
			}

			if( Content != null )
			{
				Content.Unload();
				Content.Dispose();
			}
        }

        protected override void Update( GameTime gametime )
        {
			animetimer	+= gametime.ElapsedGameTime.Milliseconds;
			// Advances at most one entry per update, even when the timer has passed several
			// thresholds.
			if( AnimeTable[ animecursor ].Time < animetimer )
			{
				animecursor+= 1;
				if( animecursor >= AnimeTable.Length )
				{
					// Resetting the timer together with the cursor restarts the timeline from 0
					// ms.
					animecursor   = 0;
					animetimer    = 0;
				}
			}
        }

        protected override void Draw( GameTime gametime )
        {
			spritebatch.Begin();
				spritebatch.Draw(
					loadimage,
					new Vector2(
						864.0f,
						602.0f
					),
					AnimeTable[ animecursor ].SrcRect,
					Color.White
				);

				spritebatch.Draw(
					loadimage,
					new Vector2(
						928.0f,
						620.0f
					),
					new Rectangle(0,256,256,40),
					Color.White
				);
			spritebatch.End();
        }
	}
}
