/*
 * Lets player one enter a name one character at a time from a scrolling strip of letters, digits,
 * '.', '-', a backspace entry and an end entry. Update first reads the pad, using an initial delay
 * and then repeats. It then slides the strip 3 px per update before committing the new position,
 * and finally rebuilds the display text with a blinking underscore. A appends the entry under the
 * cursor and B removes the last character. Choosing the end entry disables and hides the
 * component, and Value keeps the entered text. LoadContent needs the player manager that
 * Initialize fetches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Hound.Graphics;
using Hound.Input;
using Hound.Audio;
using Hound.Utility;

using Abi_2.Player;

namespace Abi_2.Ranking
{
	/// <summary>
	/// 文字入力
	/// </summary>
	public class EntryComponent : HierarchicalDrawableComponent
	{
#region 定数

		/// <summary>
		/// Delay in ms after a fresh press before held input starts repeating.
		/// </summary>
		private const int keyrepeateFirst	= 100;	//キー入力判定（先行入力）
		/// <summary>
		/// Countdown in ms between repeats once held input repeats.
		/// </summary>
		private const int keyrepeateInterval= 10;	//キー入力判定（リピート間隔）
		/// <summary>
		/// Number of visible slots: 10 left of the cursor, the cursor slot, and 10 to its right.
		/// </summary>
		private const int displaychar	= 21;	//表示文字数
		/// <summary>
		/// Slot index of the cursor inside the visible strip.
		/// </summary>
		private const int cursorchar	= 10;	//カーソルの位置（インデックス）
		private const int charspaceing	= 34;	//文字間隔
		/// <summary>
		/// Pixels the strip slides per update. 12 updates give 36 px, which first reaches the 34 px
		/// slot width.
		/// </summary>
		private const int movesize		= 3;	//移動間隔
		/// <summary>
		/// Blink cycle of the underscore in ms: shown for the first 250, hidden for the next 250.
		/// </summary>
		private const int flashinterval	= 500;	//点滅　[ms]

#endregion

#region メンバ変数

		//表示文字列
		private ContentManager	content;	//本クラスの管理
		private SpriteBatch		sprite;

		private Texture2D		tex;
		private SpriteFontEx	font;
		private PlayerManager	playermanager;		//プレイヤーマネージャ
		private AudioManager	audioManager;		//オーディオマネージャ
		private PadTrigger		padtrigger;			//操作したコントローラー

		private int				keyrepeate;			//キー入力判定用
		/// <summary>
		/// Direction requested this update. UpdateMove starts a slide from it only while the strip
		/// is at rest.
		/// </summary>
		private InputType		State;				//移動のベクトル
		/// <summary>
		/// True while the strip slides. UpdateKeyInput reads nothing during a slide.
		/// </summary>
		private bool			ismove;				//移動中か？

		private InputType		MoveDir;			//移動方向
		private string[]		CharTable;			//文字リスト
		/// <summary>
		/// Index in CharTable of the leftmost visible slot. The selected entry lies cursorchar
		/// further on, wrapping.
		/// </summary>
		private int				CurrentChar;		//現在表示している文字
		/// <summary>
		/// Positive while sliding left, negative while sliding right, and reset to 0 when the slide
		/// ends.
		/// </summary>
		private int				drawoffset;			//表示オフセット値（移動時の滑らかさのために使用）[px単位]

		private	int				flashcount;			//入力カーソル点滅用

		//入力文字列
		private int				stringlength = 3;
		/// <summary>
		/// Characters entered so far. AddChar never lets it grow past stringlength.
		/// </summary>
		private StringBuilder	resultstr;
		/// <summary>
		/// Text shown to the user: resultstr plus the blinking underscore while room remains.
		/// </summary>
		private StringBuilder	displaystr;
		public int Length
		{
			get{ return stringlength; }
			// resultstr and displaystr are created in Initialize, so this setter needs Initialize
			// to have run. Capacity only grows here, and lowering the limit does not shorten text
			// already entered.
			set
			{
				if( displaystr.Length < value )
					displaystr.Capacity= value;

				if( resultstr.Length < value )
					resultstr.Capacity	= value;

				stringlength	= value;
			}
		}

		//入力結果
		public string Value
		{
			get{ return resultstr.ToString(); }
		}
		/// <summary>
		/// The same builder is rewritten by Update, AddChar and RemoveChar, so its contents change
		/// every update.
		/// </summary>
		public StringBuilder Display
		{
			get{ return displaystr; }
		}
#endregion

	    /// <summary>
	    /// 移動方向
	    /// </summary>
		private enum InputType
		{
			None,
			Left,
			Right,
		};
#region メソッド

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="game">本ゲーム</param>
		public EntryComponent( Game game ) : base( game )
		{
		}

		/// <summary>
		///  初期化
		/// </summary>
		public override void Initialize()
		{
			// PlayerManagerの取得
			playermanager = Game.Services.GetService(
			                                    typeof(PlayerManager)
			                                ) as PlayerManager;
			// Player one's pad index is needed in LoadContent to create the pad trigger.
			if( playermanager == null )
			{
				throw new InvalidOperationException(
					"PlayerManagerが見つかりません"
				);
			}

			// Index1のプレイヤーが存在しているかのチェック
			if( playermanager.PlayerInfo[0] == null )
			{
				throw new InvalidOperationException(
					"プレイヤー１が登録されていません"
				);
			}

			// AudioManager取得
			audioManager =	Game.Services.GetService(
			                				typeof(AudioManager)
			                			) as AudioManager;
			// Sound effects play on moves, entries and cancels, so the audio manager is required.
			if( audioManager == null )
			{
				throw new Exception( "オーディオマネージャが取得できませんでした。" );
			}

			//表示文字列テーブル
			CharTable	= new string[]
			{
				"A","B","C","D","E","F","G","H","I","J",
				"K","L","M","N","O","P","Q","R","S","T",
				"U","V","W","X","Y","Z",
				"0","1","2","3","4","5","6","7","8","9",
				".","-","BS","END",
			};

			// The table has 40 entries. With CurrentChar 0, the cursor starts on index 10, which
			// is "K".
			CurrentChar	= 0;		//カーソルの位置を先頭

			resultstr	= new StringBuilder( stringlength );
			displaystr	= new StringBuilder( stringlength );

			base.Initialize();
		}

		/// <summary>
		/// コンテンツロード
		/// </summary>
		protected override void LoadContent()
		{
			// パッドトリガーをGameComponentsに追加
			padtrigger = new PadTrigger(
			                    Game,
			                    playermanager.PlayerInfo[0].Index
			                );
			// UpdateKeyInput reads both this trigger's raw State and its press checks.
			Components.Add(
			    padtrigger
			);

			//GraphicsDeviceがセットされた
			content			= new ContentManager( Game.Services );
			content.RootDirectory	= Game.Content.RootDirectory;

			sprite			= new SpriteBatch( Game.GraphicsDevice );
			font			= content.Load<SpriteFontEx>( "EnrtyFont" );	//表示文字列フォント
			tex				= content.Load<Texture2D>( "UI/ranking" );		//カーソル画像

			base.LoadContent();
		}

		/// <summary>
		/// コンテンツのアンロード
		/// </summary>
		protected override void UnloadContent()
		{
			if( sprite != null )
			{
				sprite.Dispose();
				sprite		= null;
			}

			if( tex != null )
			{
				tex.Dispose();
				tex			= null;
			}

			if( content != null )
			{
				// Unload releases what was loaded through this manager, the font included.
				content.Unload();
				content.Dispose();
				content = null;
			}

			base.UnloadContent();
		}

		/// <summary>
		/// 後始末
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// <param name="gameTime">ゲームタイム</param>
		public override void Update( GameTime gameTime )
		{
			//キーの入力チェック
			UpdateKeyInput( gameTime );

			//移動チェック（更新）
			UpdateMove( gameTime );

			//カーソル点滅用カウンタの更新
			flashcount  = (flashcount+(int)gameTime.ElapsedGameTime.TotalMilliseconds)%flashinterval;

			//入力キー数にまだ余裕がある場合は、アンダーバーも表示する
			if( resultstr.Length < stringlength )
			{
				// The display is rebuilt each update only while another character fits. When the
				// name is full, displaystr keeps the text AddChar set, with no underscore.
				displaystr.Length	= 0;
				displaystr.Append( resultstr.ToString() );

				// The underscore is shown while flashcount is in 0–249 of its 500 ms cycle.
				if( flashcount < (flashinterval/2) )
				{
					displaystr.Append( "_" );
				}
			}

			base.Update( gameTime );
		}

		/// <summary>
		/// キー操作部分
		/// </summary>
		/// <param name="gameTime">ゲームタイム</param>
		private void UpdateKeyInput( GameTime gameTime )
		{
			// Returning here skips A and B as well, and freezes the keyrepeate countdown until the
			// slide ends.
			if( ismove == true )
				return;

			//スティックまたはパッド-の左右入力
			//スティックは入れた瞬間、DPadはボタン押しっぱで連入力が入る。この違いがちょっと微妙か？
			//そこで、押した瞬間と連入力を分けて扱う。
			if( padtrigger.State.ThumbSticks.Left.X == 0.0f && padtrigger.State.DPad.Left == ButtonState.Released && padtrigger.State.DPad.Right == ButtonState.Released )
			{
				//キー入力判定クリア
				State		= InputType.None;
				// A neutral stick and D-pad reset the countdown, so the next tilt counts as a
				// fresh press.
				keyrepeate	= 0;
			}
			else
			{
				//入れた瞬間
				if( padtrigger.IsLeftStickLeft() || padtrigger.IsPress( Buttons.DPadLeft ) )
				{
					// A fresh press requests a move at once and arms the 100 ms delay before
					// repeating.
					State		= InputType.Left;
					keyrepeate	= keyrepeateFirst;
					audioManager.PlaySE( "Common","SE_02_Cursor" );
				}
				else if( padtrigger.IsLeftStickRight() || padtrigger.IsPress( Buttons.DPadRight ) )
				{
					State		= InputType.Right;
					keyrepeate	= keyrepeateFirst;
					audioManager.PlaySE( "Common","SE_02_Cursor" );
				}
				else
				{
					//押しっぱ判定
					keyrepeate	-= (int)gameTime.ElapsedGameTime.TotalMilliseconds;

					//押しっぱは一旦クリア
					State		= InputType.None;

					//時間の判定
					if( keyrepeate <= 0 )
					{
						//スティックまたはDPadのどちらかで入力
						if( padtrigger.State.ThumbSticks.Left.X < 0.0f || padtrigger.State.DPad.Left == ButtonState.Pressed )
						{
							// Once the countdown runs out, the held direction is read again and a
							// move is requested. Any update spanning 10 ms or more then repeats,
							// so a held input restarts a slide as soon as the previous one ends.
							State	= InputType.Left;
						}
						else if( padtrigger.State.ThumbSticks.Left.X > 0.0f || padtrigger.State.DPad.Right == ButtonState.Pressed )
						{
							State	= InputType.Right;
						}

						//音を鳴らす
						audioManager.PlaySE( "Common","SE_02_Cursor" );

						//キーの入力をリピート
						keyrepeate	= keyrepeateInterval;
					}
				}
			}

			//決定
			if( padtrigger.IsPress( Buttons.A ) == true )
			{
				// Returning skips the B check, so A wins when both are pressed in the same update.
				AddChar();
				return;
			}

			//取り消し
			if( padtrigger.IsPress( Buttons.B ) == true )
			{
				// The cancel sound plays even when nothing is left to remove.
				RemoveChar();
				audioManager.PlaySE( "Common","SE_01_Cancel" );
			}
		}

		/// <summary>
		/// 移動チェック
		/// </summary>
		/// <param name="gameTime">ゲームタイム</param>
		private void UpdateMove( GameTime gameTime )
		{
			if( ismove == true )
			{
				//移動中
				if( MoveDir == InputType.Left )
				{
					//左に移動する場合
					drawoffset	+= movesize;
					// At 3 px per update the offset reaches 36 on the 12th update. It then resets
					// and CurrentChar steps back by one, so the previous entry lands under the
					// cursor.
					if( drawoffset >= charspaceing )
					{
						drawoffset	= 0;
						MoveDir		= InputType.None;
						ismove		= false;

						CurrentChar-=1;
						if( CurrentChar < 0 )
						{
							// Wraps from index 0 to 39, the last entry.
							CurrentChar	= CharTable.Length - 1;
						}
					}
				}
				else if( MoveDir == InputType.Right )
				{
					//右に移動する場合
					drawoffset	-= movesize;
					// Mirror of the left case: the offset goes negative, then CurrentChar advances
					// and wraps from 39 to 0.
					if( drawoffset <= -charspaceing )
					{
						drawoffset	= 0;
						MoveDir		= InputType.None;
						ismove		= false;

						CurrentChar+=1;
						if( CurrentChar >= CharTable.Length )
						{
							CurrentChar	= 0;
						}
					}
				}
			}
			else
			{
				//停止中
				if( State == InputType.Left )
				{
					//左に移動開始
					MoveDir		= InputType.Left;
					// Only the direction is set here. The offset starts changing on the next
					// update.
					ismove		= true;
					drawoffset	= 0;
				}
				else if( State == InputType.Right )
				{
					//右に移動開始
					MoveDir		= InputType.Right;
					ismove		= true;
					drawoffset	= 0;
				}
			}
		}

		/// <summary>
		///  描画
		/// </summary>
		/// <param name="gameTime">ゲームタイム</param>
		public override void Draw( GameTime gameTime )
		{
			sprite.Begin();
				DrawCharList( gameTime );
			sprite.End();

			base.Draw( gameTime );
		}

		/// <summary>
		/// 文字選択表示
		/// </summary>
		/// <param name="gameTime">ゲームタイム</param>
		private void DrawCharList( GameTime gameTime )
		{
			//中央部の位置
			float	center	= GraphicsDevice.Viewport.Width/2;

			//初期の描画位置（中央部から左に10.5文字分ずらした位置を開始位置にする）
			float	x		= (center-(cursorchar*charspaceing))-(charspaceing/2);


			//10文字は左側、10文字は右側と考え、描画する
			for( int i = 0; i < displaychar; i++ )
			{
				// Slot i shows entry CurrentChar + i, wrapped by the table length of 40.
				int idx = (CurrentChar + i)%CharTable.Length;

				//表示する色
				Color	color	= Color.White;

				//透明度
				float	alpha	= 1.0f;
				// Fades in from the left: slot 0 has alpha 0 and slot 9 has 0.9.
				if( i < 10 )
				{
					alpha	= (0.1f*i);
				}
				else
				{
					int		dist	= 10+1;
					// Fades out to the right: slot 10 gives 11/11 = 1.0 and slot 20 gives 1/11,
					// about 0.09.
					alpha	= (1.0f/dist)*(dist-(i-cursorchar));
				}

				//カーソル位置
				if( i == cursorchar && ismove == false )
				{
					// The highlight applies only while the strip is at rest.
					color	= Color.YellowGreen;
				}

				//文字列にアルファ値を加算
				color	= new Color( color,alpha );

				if( CharTable[idx] == "END" )
				{
					// BS and END are drawn as 32 px icons from the ranking texture instead of font
					// text, 1 px into the slot at y 555.
					Rectangle endRect = new Rectangle( 64, 224, 32, 32 );
					float endOffset = 1;
					sprite.Draw(
					    tex, //Texture　
					    new Vector2( x + endOffset + drawoffset, 555 ), // 出力位置
					    endRect,		//切り取り位置
					    color
					);
				}
				else if( CharTable[idx] == "BS" )
				{
					Rectangle bsRect = new Rectangle( 32, 224, 32, 32 );
					float bsOffset = 1;
					sprite.Draw(
					    tex, //Texture　
					    new Vector2( x + bsOffset + drawoffset,555 ), // 出力位置
					    bsRect,		//切り取り位置
					    color
					);
				}
				else
				{
					Vector2 size	= font.MeasureString( CharTable[idx] );

					// Centres the glyph in the 34 px slot. For example, a glyph 20 px wide gets cx
					// = 7.
					float cx	= ((float)charspaceing - size.X) * 0.5f;//文字サイズをもとに、文字の中心位置を求める

					SpriteBatchEx.DrawString(
					    sprite,				//スプライト
					    font,				//フォント
					    CharTable[idx], 	//表示文字列
					    new Vector2( x + cx + drawoffset, 550 ),
					    color
					);
				}

				x	+= (float)charspaceing;
			}

			//カーソル画像の表示
			Rectangle cursorRect = new Rectangle( 0, 224, 32, 32 );
			// The start x plus ten slots gives the cursor slot. With a 1280 px viewport this is
			// 640 − 340 − 17 + 340 = 623, so the slot spans 623–657 around the centre. Adding
			// drawoffset makes the cursor icon slide with the strip.
			x  = (center-(cursorchar*charspaceing))-(charspaceing/2) + (10 * charspaceing);
			float offset = 1;
			sprite.Draw(
			    tex, //Texture　
			    new Vector2( x + offset + drawoffset,555 ), // 出力位置
			    cursorRect,		//切り取り位置
			    Color.White
			);
		}

		/// <summary>
		/// 終端処理
		/// </summary>
		private void MoveEnd()
		{
			// 40 − 1 − 10 = 29, so GetCursorChar then returns index 39, which is END.
			CurrentChar	= CharTable.Length-1-cursorchar;
		}

		/// <summary>
		/// 現在選択しているキャラクタ
		/// </summary>
		/// <returns></returns>
		private string GetCursorChar()
		{
			// Adds the cursor slot to the leftmost index. For example, CurrentChar 35 gives 45 %
			// 40 = 5, which is "F".
			int idx		= (CurrentChar+cursorchar)%CharTable.Length;

			return CharTable[idx];
		}

		/// <summary>
		/// 名前の作成
		/// </summary>
		/// <returns></returns>
		private void AddChar()
		{
			string s	= GetCursorChar();
			if( s == "END" )
			{
				// Turning off both Update and Draw ends entry, and Value still holds the entered
				// text.
				Enabled = false;
				Visible = false;
				audioManager.PlaySE( "Common","SE_00_Decide_re" );
				return;
			}
			else if( s == "BS" )
			{
				RemoveChar();
				audioManager.PlaySE( "Common","SE_01_Cancel" );
				return;
			}
			else
			{
				// When the name is full, ordinary characters are refused with the cancel sound.
				if( resultstr.Length < stringlength )
				{
					resultstr.Append( s );

					// This drops the underscore. Update adds it back only if room remains.
					displaystr.Length	= 0;
					displaystr.Append( resultstr.ToString() );

					if( resultstr.Length >= stringlength )
					{
						// Filling the last position jumps the cursor to END, so one more A press
						// confirms the name.
						MoveEnd();
					}

					audioManager.PlaySE( "Common","SE_00_Decide_re" );
				}
				else
				{
					audioManager.PlaySE( "Common","SE_01_Cancel" );
				}
			}
		}

		/// <summary>
		/// 1文字削除
		/// </summary>
		private void RemoveChar()
		{
			if( resultstr.Length > 0 )
			{
				// Removes the last character and does nothing when the name is empty. Because room
				// now remains, Update restores the blinking underscore on the next update.
				resultstr.Remove( resultstr.Length-1,1 );

				displaystr.Length=0;
				displaystr.Append( resultstr.ToString() );
			}
		}
#endregion
	}
}
