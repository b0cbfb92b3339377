/*
 * Draws the in-game gauge HUD for a stage: a power bar per track, instrument icons, a background
 * that switches on game-over warning, a clock icon that follows song progress, and a small grid
 * showing the SEP group each cursor holds. LoadContent loads the textures and a sprite scene,
 * picks named nodes from it and assigns icon images from the stage's icon table. Update switches
 * animation controllers, images and visibility using the media player state, TrackPower, the
 * warning flag and player one's two cursors. Draw renders the bars with SpriteBatch and places the
 * clock icon. Update and Draw depend on the nodes that LoadContent picks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Utility;
using Abi_2.PlayGame;
using Hound.Graphics;
using Hound.Graphics.Sprite;
using Abi_2_Library.Media;

namespace Abi_2.Stage
{
	public class GaugeComponent : HierarchicalDrawableComponent
	{
		Stage stage;

		ContentManager content;
		SpriteBatch sprite;

		Texture2D WhiteTexture;
		Texture2D PartsTexture;

		const int BarHeight = 8;
		const int BarPadding = 2;
		/// <summary>
		/// Bar width in pixels when TrackPower equals MaxAdditionTime.
		/// </summary>
		const int MaxGaugeWidth = 1022;

		SpriteManager SpriteManager;
		SpriteSceneData SpriteData;
		Node TimeIcon;
		/// <summary>
		/// Index 0 and index 1 are filled from player one's cursor 0 and cursor 1.
		/// </summary>
		Node[] SepGuide = new Node[2];
		Node[] SepGuideFrame = new Node[2];
		Node SepColors;
		ImageNode[] GaugeIcon = new ImageNode[3];
		Node GaugeBG; 
		Node GaugeBGPattern;
		Node GaugeAnime;

		public GaugeComponent( Game game, Stage stage )
			: base(game)
		{
			this.stage = stage;
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		protected override void LoadContent()
		{
			GameInfoService gameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
			if (gameInfo == null)
			{
				throw new InvalidOperationException("GameInfoServiceが見つかりません");
			}

			content = new ContentManager(Game.Services);
			content.RootDirectory = Game.Content.RootDirectory;

			sprite = new SpriteBatch(Game.GraphicsDevice);

			WhiteTexture = content.Load<Texture2D>("Debug/WhiteTexture");

			PartsTexture = content.Load<Texture2D>("gameui/gauge");


			SpriteManager = new SpriteManager(Game);
			Components.Add(SpriteManager);

			Layer layer = new Layer();
			SpriteManager.AddLayer(layer);

			//スプライトシーン読み込み
			SpriteData = content.Load<SpriteSceneData>("gameui/GameUI");


			Node single_node = SpriteData.NodeList[0].FindNode("Single");

			TimeIcon = SpriteData.NodeList[0].FindNode("TimeIcon");
			layer.Sprite = new Node();
			layer.Sprite.AddNode(single_node);
			layer.Sprite.AddNode(TimeIcon);


			//ステージ番号からアイコンID取得
			int t_0_id = stage.CommonData.StageIconTable[gameInfo.StageNo][0] - 1;
			int t_1_id = stage.CommonData.StageIconTable[gameInfo.StageNo][1] - 1;
			int t_2_id = stage.CommonData.StageIconTable[gameInfo.StageNo][2] - 1;

			Node InstrumentRoot = SpriteData.NodeList[0].FindNode("instrumentnode");
			GaugeIcon[0] = single_node.FindNode("Icon01single") as ImageNode;
			GaugeIcon[1] = single_node.FindNode("Icon02single") as ImageNode;
			GaugeIcon[2] = single_node.FindNode("Icon03single") as ImageNode;
			// The icons share image parts with the instrument nodes. Their colours match the bar
			// colours in DrawGauge for tracks 0 to 2.
			GaugeIcon[0].Parts = (InstrumentRoot.Nodes[t_0_id] as ImageNode).Parts;
			GaugeIcon[1].Parts = (InstrumentRoot.Nodes[t_1_id] as ImageNode).Parts;
			GaugeIcon[2].Parts = (InstrumentRoot.Nodes[t_2_id] as ImageNode).Parts;
			GaugeIcon[0].Color = Color.Red;
			GaugeIcon[1].Color = Color.Blue;
			GaugeIcon[2].Color = Color.Green;

			// Animation sources read from this node's children: Nodes[0] for the icons, [1] for
			// the clock, [4] for the SEP frame and [5] for the warning background.
			GaugeAnime = SpriteData.NodeList[0].FindNode("Animelist");

			//SEP
			SepColors	= SpriteData.NodeList[0].FindNode("SEPColor");

			SepGuide[0] = single_node.FindNode("SEPSingleLeft");
			SepGuide[1] = single_node.FindNode("SEPSingleRight");

			//SEPアバター
			SepGuideFrame[0] = single_node.FindNode("SEPGuideBGSingleLeft");
			SepGuideFrame[1] = single_node.FindNode("SEPGuideBGSingleRight");

			GaugeBG = single_node.FindNode("GaugeBG");
			GaugeBGPattern = SpriteData.NodeList[0].FindNode("BGParts");

			base.LoadContent();
		}

		protected override void UnloadContent()
		{
			if ( SpriteManager != null )
			{
				SpriteManager.Dispose();
				SpriteManager = null;
			}
			if ( sprite != null )
			{
				sprite.Dispose();
				sprite = null;
			}
			if ( WhiteTexture != null )
			{
				WhiteTexture.Dispose();
				WhiteTexture = null;
			}
			if ( PartsTexture != null )
			{
				PartsTexture.Dispose();
				PartsTexture = null;
			}
			if ( content != null )
			{
				content.Unload();
				content.Dispose();
				content = null;
			}
			base.UnloadContent();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public void Reset()
		{

		}

		public override void Update( GameTime gameTime )
		{
			//Iconアニメーション制御

			for ( int i = 0; i < GaugeIcon.Length; i++ )
			{
				//ステージが始まったら動かし始める
				if ( stage.MediaPlayer.State == MediaState.Playing )
					GaugeIcon[i].Controller = GaugeAnime.Nodes[0].Controller;
				else
					GaugeIcon[i].Controller = null;

				//ゲージが残っている間は表示
				if ( stage.TrackPower[i] > 0.0f )
				{
					GaugeIcon[i].Nodes[0].Visible=true;
				}
				else
				{
					GaugeIcon[i].Nodes[0].Visible=false;
				}
			}

			//警告
			if ( stage.IsGameOverWarning )
			{
				// Time is reset only when the warning starts, while Controller is still null, so
				// the animation is not restarted on every frame.
				if ( GaugeBG.Controller == null )
					GaugeBG.Time = 0;
				GaugeBG.Controller = GaugeAnime.Nodes[5].Controller;
				(GaugeBG as ImageNode).Parts = (GaugeBGPattern.Nodes[1] as ImageNode).Parts;
			}
			else
			{
				(GaugeBG as ImageNode).Parts = (GaugeBGPattern.Nodes[0] as ImageNode).Parts;
				GaugeBG.Controller = null;
			}

			//時計板
			if ( stage.MediaPlayer.State == MediaState.Playing )
				TimeIcon.Controller = GaugeAnime.Nodes[1].Controller;
			else
				TimeIcon.Controller = null;


			UpdateSepTable();

			base.Update(gameTime);
		}

		private void UpdateSepTable()
		{
			// Only player one's cursors drive the guides.
			GamePlayerInfo info = stage.PlayerList[0];

			UpdateCursorSep( 0, info.Cursors[0] );
			UpdateCursorSep( 1, info.Cursors[1] );
		}

		private void UpdateCursorSep( int index, CursorInfo cursor )
		{
			int i, j;
			// Every guide cell is hidden first, so cells that are not refilled below stay hidden.
			for ( i = 0; i < SepGuide[index].Nodes.Count; i++ )
			{
				for ( j = 0; j < SepGuide[index].Nodes[i].Nodes.Count; j++ )
				{
					SepGuide[index].Nodes[i].Nodes[j].Visible = false;
				}
			}

			SepGuideFrame[index].Controller = null;

			SEP sep = cursor.CatchSEP;
			if ( sep == null )
				return;

			SEP root = sep.GetRoot();
			if ( root == null )
			{
				return;
			}

			// root から兄弟リストを探します
			SEP[][] table = root.SepTable;
			int left = 0; //初期左列
			int bottom = 0;//初期下行

			//一段目の場所を探す
			bool found = false;
			int leftColumn;
			// Finds the leftmost column holding a non-dummy SEP; if none is found, left stays 0.
			for ( leftColumn = 0; leftColumn < 5; leftColumn++ )
			{
				int lineIndex;
				for ( lineIndex = 4; lineIndex >= 0; lineIndex-- )
				{
					if ( table[lineIndex][leftColumn] != null && !table[lineIndex][leftColumn].IsDummy )
					{
						left = leftColumn;
						found = true;
						break;
					}
				}
				if ( found )
					break;
			}

			//下
			found = false;
			int bottomLine;
			// Finds the lowest line, meaning the highest index, that holds a non-dummy SEP.
			for ( bottomLine = 4; bottomLine >= 0; bottomLine-- )
			{
				int column;
				for ( column = 0; column < 5; column++ )
				{
					if ( table[bottomLine][column] != null && !table[bottomLine][column].IsDummy )
					{
						bottom = bottomLine;
						found = true;
						break;
					}
				}
				if ( found )
					break;
			}

			//ゲージパーツへのデータ詰め込み
			int curLine = bottom;
			int curColumn = left;
			for ( int row = 0; row < 3; row++ )
			{
				curLine = bottom;
				for ( int col = 0; col < 3; col++ )
				{
					if ( table[curLine][curColumn] != null && !table[curLine][curColumn].IsDummy )
					{
						SepGuide[index].Nodes[row].Nodes[col].Visible = true;
						(SepGuide[index].Nodes[row].Nodes[col] as ImageNode).Parts = (SepColors.Nodes[(int)table[curLine][curColumn].ColorType] as ImageNode).Parts;
					}

					curLine--;
					if ( curLine < 0 )
						break;

				}

				curColumn++;
				if ( curColumn > 4 )
					break;
			}

			//アバター
			if ( SEP.CheckGroupScore( sep ) > 0 )
			{
				SepGuideFrame[index].Controller = GaugeAnime.Nodes[4].Controller;
			}

		}

		public override void Draw( GameTime gameTime )
		{
			base.Draw(gameTime);

			sprite.Begin(SpriteBlendMode.AlphaBlend);

			DrawGauge(gameTime);

			sprite.End();
		}

		private void DrawGauge( GameTime gameTime )
		{
			// Bars start at a fixed screen position, each 8 px high with 2 px padding and 10 px
			// apart.
			int x = 137;
			int y = 596;

			Rectangle rect = new Rectangle( x, y, BarHeight, BarHeight );

			for ( int i = 0; i < stage.TrackPower.Length; i++ )
			{
				rect.Y = y + BarPadding;

				if ( stage.TrackPower[i] > 0.0f )
				{
					// Scales power to pixels: with MaxAdditionTime 100 and power 50, the width is
					// 1022 / 100 * 50 = 511; the next lines keep at least 1 px.
					float width = (float)( MaxGaugeWidth ) / (float)stage.MaxAdditionTime * (float)stage.TrackPower[i];

					int posleftM = rect.X + (int)width;
					rect.Width = Math.Max( posleftM - rect.X, 1 );

					Color color = Color.Red;
					switch ( i )
					{
						case 0://red
							color = Color.Red;
							break;
						case 1://blue
							color = Color.Blue;
							break;
						case 2://green
							color = Color.Green;
							break;
						default:
							break;
					}

					sprite.Draw( WhiteTexture, rect, color );
				}
				y += 10;
			}

			// Song progress maps onto 1006 px: halfway through gives x + 503. y has moved past the
			// bars, so with three tracks the icon sits at y = 596 + 30 + 16.
			int ax = (int)( x + 1006 / stage.MediaPlayer.ActiveSong.Duration.TotalMilliseconds * stage.MediaPlayer.PlayPosition.TotalMilliseconds );
			TimeIcon.Position = new Vector2( ax + 16, y + 16 );
		}
	}
}
