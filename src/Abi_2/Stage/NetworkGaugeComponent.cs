/*
 * Shows the two-player network match UI: per-track power bars for this machine's side (left) and
 * the opponent (right), instrument icons, a song-position cursor, score digits, held items,
 * gamertags and guides for the local player's cursor groups. Initialize resolves NetworkManager.
 * LoadContent then loads the NetGameUI sprite scene, caches its nodes in fields and fills the
 * gamertag names, so both must run before Update or Draw. Update, DrawItem and DrawScore only
 * switch node parts, visibility and animation controllers. DrawGauge and DrawGamerNames draw
 * directly with the SpriteBatch between Begin and End.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Hound;
using Hound.Graphics;
using Hound.Graphics.Sprite;
using Hound.Utility;
using Abi_2;
using Abi_2.PlayGame;
using Abi_2.Player;
using Abi_2_Library.Stage;

namespace Abi_2.Stage
{
	/// <summary>
	/// ネット対戦ゲージのUI
	/// </summary>
	public class NetworkGaugeComponent : HierarchicalDrawableComponent
	{
		const int BarHeight = 8;
		/// <summary>
		/// Vertical offset of each bar inside its 10-pixel row.
		/// </summary>
		const int BarPadding = 2;
		/// <summary>
		/// Full bar length in pixels from x=121; right bars are anchored at its far end, x=1143.
		/// </summary>
		const int MaxGaugeWidth = 1022;

		NetworkManager network;
		Stage stage;

		SpriteFontEx font;
		ContentManager content;
		SpriteBatch sprite;
		Texture2D WhiteTexture;
		Texture2D PartsTexture;

		// スプライト描画用
		SpriteManager SpriteManager;
		SpriteSceneData SpriteData;
		// スプライトノード
		// 時刻表カーソルアイコン
		Node TimeIcon;
		Node SepColors;
		Node GaugeBG;
		Node GaugeBGPattern;
		Node GaugeAnime;
		Node ItemIcon;
		Node NumList;
		// ゲージの左のプレイヤーのアイコン
		ImageNode[] GaugeIconLeft = new ImageNode[3];
		// ゲージの右のプレイヤーのアイコン
		ImageNode[] GaugeIconRight = new ImageNode[3];
		// カーソルガイド
		Node[] SepGuide = new Node[2];
		Node[] SepGuideFrame = new Node[2];
		// アイテムアイコン。
		ImageNode[] ItemIcons = new ImageNode[2];
		// スコア
		Node[] ScoreCounter = new Node[2];
		// ゲーマータグ
		string[] gamerTagName = new string[2];

		public NetworkGaugeComponent(Game game, Stage stage)
			: base(game)
		{
			this.stage = stage;

		}

		public override void Initialize()
		{
			// Resolved here because LoadContent reads network.AllGamer; a missing service throws.
			network = Game.Services.GetService(typeof(NetworkManager)) as NetworkManager;

			if (network == null)
			{
				throw new InvalidOperationException("NetworkManagerが見つかりません");
			}


			base.Initialize();
		}

		protected override void LoadContent()
		{
			GameInfoService infoservice = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
			if (infoservice == null)
			{
				throw new InvalidOperationException("GameInfoServiceが見つかりません");
			}


			// A separate ContentManager with the game's root directory, so UnloadContent can
			// release this component's assets by themselves.
			content = new ContentManager(Game.Services);
			content.RootDirectory = Game.Content.RootDirectory;

			font = infoservice.TextList.Font;
			sprite = new SpriteBatch(Game.GraphicsDevice);

			WhiteTexture = content.Load<Texture2D>("Debug/WhiteTexture");
			PartsTexture = content.Load<Texture2D>("gameui/gauge");

			SpriteManager = new SpriteManager(Game);
			Components.Add(SpriteManager);
			Layer layer = new Layer();
			SpriteManager.AddLayer(layer);

			SpriteData = content.Load<SpriteSceneData>("gameui/NetGameUI");
			// Only the "Single" group and TimeIcon are added to the layer. Nodes such as
			// instrumentnode, Animelist, ItemIcon, ScoreNumList and SEPColor are read only as
			// sources of parts and animation controllers.
			Node spritenode = SpriteData.NodeList[0].FindNode("Single");
			TimeIcon = SpriteData.NodeList[0].FindNode("TimeIcon");

			layer.Sprite = new Node();
			layer.Sprite.AddNode(spritenode);
			layer.Sprite.AddNode(TimeIcon);

			// ゲージのアイコンを取得

			int icon1table = stage.CommonData.StageIconTable[infoservice.StageNo][0] - 1;
			// StageIconTable holds one-based entries, and subtracting 1 gives the child index into
			// instrumentnode (entry 3 picks Nodes[2]). Left and right icons get the same parts,
			// tinted red, blue and green in slot order.
			int icon2table = stage.CommonData.StageIconTable[infoservice.StageNo][1] - 1;
			int icon3table = stage.CommonData.StageIconTable[infoservice.StageNo][2] - 1;
			Node instrumentnode = SpriteData.NodeList[0].FindNode("instrumentnode");

			GaugeIconLeft[0] = (ImageNode)spritenode.FindNode("Icon01single");
			GaugeIconLeft[1] = (ImageNode)spritenode.FindNode("Icon02single");
			GaugeIconLeft[2] = (ImageNode)spritenode.FindNode("Icon03single");
			GaugeIconLeft[0].Parts = ((ImageNode)instrumentnode.Nodes[icon1table]).Parts;
			GaugeIconLeft[1].Parts = ((ImageNode)instrumentnode.Nodes[icon2table]).Parts;
			GaugeIconLeft[2].Parts = ((ImageNode)instrumentnode.Nodes[icon3table]).Parts;
			GaugeIconLeft[0].Color = Color.Red;
			GaugeIconLeft[1].Color = Color.Blue;
			GaugeIconLeft[2].Color = Color.Green;

			GaugeIconRight[0] = (ImageNode)spritenode.FindNode("Icon01Right");
			GaugeIconRight[1] = (ImageNode)spritenode.FindNode("Icon02Right");
			GaugeIconRight[2] = (ImageNode)spritenode.FindNode("Icon03Right");
			GaugeIconRight[0].Parts = ((ImageNode)instrumentnode.Nodes[icon1table]).Parts;
			GaugeIconRight[1].Parts = ((ImageNode)instrumentnode.Nodes[icon2table]).Parts;
			GaugeIconRight[2].Parts = ((ImageNode)instrumentnode.Nodes[icon3table]).Parts;
			GaugeIconRight[0].Color = Color.Red;
			GaugeIconRight[1].Color = Color.Blue;
			GaugeIconRight[2].Color = Color.Green;

			GaugeAnime = SpriteData.NodeList[0].FindNode("Animelist");
			ItemIcon = SpriteData.NodeList[0].FindNode("ItemIcon");
			NumList = SpriteData.NodeList[0].FindNode("ScoreNumList");

			SepColors = SpriteData.NodeList[0].FindNode("SEPColor");


			SepGuide[0] = spritenode.FindNode("SEPSingleLeft");
			SepGuide[1] = spritenode.FindNode("SEPSingleRight");
			SepGuideFrame[0] = spritenode.FindNode("SEPGuideBGSingleLeft");
			SepGuideFrame[1] = spritenode.FindNode("SEPGuideBGSingleRight");

			ItemIcons[0] = (ImageNode)spritenode.FindNode("ItemIconLeft");
			ItemIcons[1] = (ImageNode)spritenode.FindNode("ItemIconRight");

			ScoreCounter[0] = spritenode.FindNode("ScoreLeft");
			ScoreCounter[1] = spritenode.FindNode("ScoreRight");

			GaugeBG = spritenode.FindNode("GaugeBG");
			GaugeBGPattern = SpriteData.NodeList[0].FindNode("BGParts");


			// Places each gamer on a side as seen from this machine: a client shows the host on
			// the right and the non-host on the left, and the host does the reverse. Each gamer
			// overwrites its slot, so with several non-hosts the last one listed is kept.
			foreach(NetworkGamer gamer in network.AllGamer)
			{
				if(network.ConnectType == ConnectType.Client)
				{
					if(gamer.IsHost)
					{
						gamerTagName[1] = GetGamerTagString(gamer.Gamertag);
					}
					else
					{
						gamerTagName[0] = GetGamerTagString(gamer.Gamertag);
					}
				}
				else
				{
					if (gamer.IsHost)
					{
						gamerTagName[0] = GetGamerTagString(gamer.Gamertag);
					}
					else
					{
						gamerTagName[1] = GetGamerTagString(gamer.Gamertag);
					}

				}
			}


			base.LoadContent();


		}

		protected override void UnloadContent()
		{
			// Each field is nulled after disposal so a repeated unload skips it.
			if (SpriteManager != null)
			{
				SpriteManager.Dispose();
				SpriteManager = null;
			}
			if (sprite != null)
			{
				sprite.Dispose();
				sprite = null;
			}
			if (WhiteTexture != null)
			{
				WhiteTexture.Dispose();
				WhiteTexture = null;
			}
			if (PartsTexture != null)
			{
				PartsTexture.Dispose();
				PartsTexture = null;
			}

			if (content != null)
			{
				// Unload releases everything loaded through this manager before the manager itself
				// is disposed.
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

		public override void Update(GameTime gameTime)
		{
			// ゲージのアイコンの状態を更新する
			UpdateGaugeIcon(GaugeIconLeft, stage.TrackPower);
			// Left icons follow stage.TrackPower and right icons PlayerList[1].TrackPower; each
			// array needs at least three entries, one per icon.
			UpdateGaugeIcon(GaugeIconRight, stage.PlayerList[1].TrackPower);

			// 時間カーソルアイコン状態の更新
			if (stage.MediaPlayer.State == Abi_2_Library.Media.MediaState.Playing)
			{
				// The time cursor runs GaugeAnime child 1's animation only while the song plays; a
				// null controller stops it.
				TimeIcon.Controller = GaugeAnime.Nodes[1].Controller;
			}
			else
			{
				TimeIcon.Controller = null;
			}

			// カーソルガイド
			UpdateSepTable();


			base.Update(gameTime);
		}

		/// <summary>
		/// ゲージアイコンの状態を更新する
		/// </summary>
		/// <param name="iconlist"></param>
		private void UpdateGaugeIcon(ImageNode[] iconlist, int[] trackpower)
		{
			for (int i = 0; i < iconlist.Length; i++)
			{
				if (stage.MediaPlayer.State == Abi_2_Library.Media.MediaState.Playing)
				{
					// While playing, every icon uses GaugeAnime child 0's controller.
					iconlist[i].Controller = GaugeAnime.Nodes[0].Controller;
				}
				else
				{
					iconlist[i].Controller = null;
				}

				// Child 0 of each icon is shown only while that track's power is above 0.
				if (trackpower[i] > 0)
				{
					iconlist[i].Nodes[0].Visible = true;
				}
				else
				{
					iconlist[i].Nodes[0].Visible = false;
				}
			}
		}

		// カーソルの形をスプライトに合わせる
		void UpdateSepTable()
		{
			// Guides reflect only the local player's (PlayerList[0]) two cursors, feeding guide 0
			// and guide 1.
			GamePlayerInfo pl = stage.PlayerList[0];


			UpdateCursorSep(0, pl.Cursors[0]);
			UpdateCursorSep(1, pl.Cursors[1]);
		}

		/// <summary>
		/// カーソルの形を画像に合わせる
		/// </summary>
		void UpdateCursorSep(int index, CursorInfo cursor)
		{
			// 表示されているカーソルガイドを消去する。
			for (int i = 0; i < SepGuide[index].Nodes.Count; i++)
			{
				// All guide cells and the frame animation are reset first, so a cursor holding
				// nothing, or a SEP with no root, leaves its guide blank.
				for (int j = 0; j < SepGuide[index].Nodes[i].Nodes.Count; j++)
				{
					SepGuide[index].Nodes[i].Nodes[j].Visible = false;
				}
			}
			SepGuideFrame[index].Controller = null;

			SEP sep = cursor.CatchSEP;

			if (sep != null)
			{
				if (sep.GetRoot() != null)
				{
					// グループの情報を取得する
					SEP root = sep.GetRoot();
					// The root's SepTable is read as a 5×5 grid indexed [row][column]; null and
					// dummy cells count as empty.
					SEP[][] sepTable = root.SepTable;

					// 左端
					int leftX = 0;
					int topY = 0;
					bool isWhile = false;

					// leftX becomes the first column, scanning 0 to 4, that holds a real cell; if
					// none is found it stays 0.
					for (int i = 0; i < 5; i++)
					{
						for (int j = 4; j >= 0; j--)
						{
							if (sepTable[j][i] != null)
							{
								if (sepTable[j][i].IsDummy == false)
								{
									leftX = i;
									isWhile = true;
									break;
								}
							}
						}

						if (isWhile)
						{
							break;
						}
					}

					isWhile = false;

					// topY becomes the highest row index, scanning 4 down to 0, that holds a real
					// cell.
					for (int i = 4; i >= 0; i--)
					{
						for (int j = 0; j < 5; j++)
						{
							if (sepTable[i][j] != null)
							{
								if (sepTable[i][j].IsDummy == false)
								{
									topY = i;
									isWhile = true;
									break;
								}
							}
						}

						if (isWhile)
						{
							break;
						}
					}

					// 上のカーソルガイドを参照する
					int dy = topY;
					int dx = leftX;

					// Copies a 3×3 window into the guide: guide column i reads grid column
					// leftX+i, guide row j reads grid row topY-j, and each cell's ColorType picks
					// its SEPColor part. Example: a group in columns 2–3 and rows 1–2 gives leftX
					// 2 and topY 2, so guide (0,0) shows cell [2][2] and guide (1,1) shows cell
					// [1][3].
					for (int i = 0; i < 3; i++)
					{
						dy = topY;

						for (int j = 0; j < 3; j++)
						{
							if (sepTable[dy][dx] != null)
							{
								if (sepTable[dy][dx].IsDummy == false)
								{
									SepGuide[index].Nodes[i].Nodes[j].Visible = true;
									((ImageNode)SepGuide[index].Nodes[i].Nodes[j]).Parts = ((ImageNode)SepColors.Nodes[(int)sepTable[dy][dx].ColorType]).Parts;
								}
							}
							dy--;
							// Stops reading down a column once row 0 is passed; the outer loop
							// stops past column 4.
							if (dy < 0)
							{
								break;
							}
						}

						dx++;
						if (dx > 4)
						{
							break;
						}
					}


					// A group scoring above 0 makes the guide frame play GaugeAnime child 4's
					// animation.
					if (SEP.CheckGroupScore(sep) > 0)
					{
						SepGuideFrame[index].Controller = GaugeAnime.Nodes[4].Controller;
					}
					
				}
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// base.Draw runs before the SpriteBatch pass, so the bars and names land on top of
			// whatever it draws.
			base.Draw(gameTime);

			sprite.Begin(SpriteBlendMode.AlphaBlend);

			DrawGauge(gameTime);
			DrawGamerNames();
			DrawItem(0, ItemIcons[0], gameTime);
			DrawItem(1, ItemIcons[1], gameTime);
			DrawScore(0, gameTime);
			DrawScore(1, gameTime);

			sprite.End();

		}

		void DrawScore(int player, GameTime gameTime)
		{
			if (stage.PlayerList[player] != null)
			{
				int score = stage.PlayerList[player].TotalScore;

				// Clamped to eight digits, the most the counter's eight nodes can show.
				if (score > 99999999)
				{
					score = 99999999;
				}

				int xWidth = ((ImageNode)NumList.Nodes[0]).Parts.Rectangle.Width;
				// divide starts at 10^7 and drops by a factor of 10 each step, so 1234 gives the
				// digits 0,0,0,0,1,2,3,4 from left to right.
				int divide = 1;
				for (int i = 0; i < 7; i++)
				{
					divide *= 10;
				}

				for (int i = 0; i < 8; i++)
				{
					int index = score / divide;

					// A negative score is reset after its digit is taken; for example, -5 yields
					// digit 0 and then 0 for every remaining digit.
					if (score < 0)
					{
						score = 0;
					}

					((ImageNode)ScoreCounter[player].Nodes[i]).Parts = ((ImageNode)NumList.Nodes[index]).Parts;

					score -= index * divide;
					divide /= 10;
				}
			}
		}

		/// <summary>
		/// アイテムの描画
		/// </summary>
		/// <param name="player"></param>
		/// <param name="itemnode"></param>
		/// <param name="gameTime"></param>
		void DrawItem(int player, ImageNode itemnode, GameTime gameTime)
		{
			// Hidden and still unless the player holds an item.
			itemnode.Visible = false;
			itemnode.Controller = null;

			// アイテムの描画
			if (stage.PlayerList[player] != null)
			{
				if (stage.PlayerList[player].Item != ItemType.Invalid)
				{
					// Item values are offset by one to index itemtimetable and the ItemIcon
					// children. Limit minus ItemLimitTime is how far the remaining time has moved
					// from its full value. The icon animates with GaugeAnime child 5 once that
					// difference is not 0.
					int Limit = stage.CommonData.itemtimetable[(int)stage.PlayerList[player].Item - 1];
					int rectangley = Limit - stage.PlayerList[player].ItemLimitTime;

					// 場所は決め打ち
					itemnode.Parts = ((ImageNode)ItemIcon.Nodes[(int)stage.PlayerList[player].Item - 1]).Parts;
					itemnode.Visible = true;
					if (rectangley != 0)
					{
						itemnode.Controller = GaugeAnime.Nodes[5].Controller;
					}


				}
			}
		}

		void DrawGauge(GameTime gameTime)
		{
			// ゲージ情報の描画
			int px = 121;
			int py = 596;

			// The left call's return value is discarded; the time cursor's y comes from the row
			// after the right gauge.
			DrawTrackGauge(stage.TrackPower, false);
			py = DrawTrackGauge(stage.PlayerList[1].TrackPower, true);

			// Maps play position linearly onto 1006 pixels starting at x=121. Halfway through the
			// song gives 121+503=624, putting the icon at x 640; with three tracks py returns 626,
			// so its y is 642.
			int time = (int)(px + 1006d / stage.MediaPlayer.ActiveSong.Duration.TotalMilliseconds
				* stage.MediaPlayer.PlayPosition.TotalMilliseconds);


			TimeIcon.Position = new Vector2(time + 16, py + 16);

		}

		int DrawTrackGauge(int[] trackpower, bool isright)
		{
			int px = 121;
			int py = 596;


			// Left bars are solid 8-pixel rectangles in the track colour. Right bars draw
			// gaugerect in white, then gaugeinnerrect (6 pixels high, inset 1 pixel) in the track
			// colour on top, giving an outlined bar.
			Rectangle gaugerect = new Rectangle(px, py, 8, 8);
			Rectangle gaugeinnerrect = new Rectangle(px, py, 6, 6);


			for (int i = 0; i < trackpower.Length; i++)
			{
				gaugerect.Y = py + BarPadding;
				gaugeinnerrect.Y = py + BarPadding + 1;

				if (trackpower[i] > 0)
				{
					gaugerect.X = px;
					// Width scales power against stage.MaxAdditionTime, with a minimum of 1 pixel.
					// With MaxAdditionTime 100 and power 50 the width is 511; a right bar then
					// starts at 1143-511=632, with inner x 633 and width 509.
					int _width = (int)((1022f / stage.MaxAdditionTime) * trackpower[i]);

					int _x2 = gaugerect.X + _width;
					gaugerect.Width = Math.Max(_x2 - gaugerect.X, 1);

					if (isright == true)
					{
						gaugerect.X = px + MaxGaugeWidth - gaugerect.Width;
						gaugeinnerrect.X = gaugerect.X + 1;
						gaugeinnerrect.Width = gaugerect.Width - 2;
						gaugeinnerrect.Width = Math.Max(gaugeinnerrect.Width, 1);
					}

					Color gaugeColor = Color.Red;
					// Track index i is matched against StageColorType values; an index that
					// matches none stays red.
					switch (i)
					{
						case (int)StageColorType.Red:
							gaugeColor = Color.Red;
							break;

						case (int)StageColorType.Green:
							gaugeColor = Color.Green;
							break;
						case (int)StageColorType.Blue:
							gaugeColor = Color.Blue;
							break;
					}

					if (isright == true)
					{
						sprite.Draw(WhiteTexture, gaugerect, Color.White);
						sprite.Draw(WhiteTexture, gaugeinnerrect, gaugeColor);
					}
					else
					{
						sprite.Draw(WhiteTexture, gaugerect, gaugeColor);
					}
				}
				// Each track takes a 10-pixel row whether or not its bar is drawn, and the
				// returned py is the row after the last track.
				py += 10;
			}

			return py;
		}

		/// <summary>
		/// 名前描画
		/// </summary>
		private void DrawGamerNames()
		{
			DrawGamerName(gamerTagName[0], new Vector2(80, 520));
			// The right name is right-aligned so its text ends at x=1200.
			Vector2 size = font.MeasureString(gamerTagName[1]);

			DrawGamerName(gamerTagName[1], new Vector2(1200 - size.X, 520));
		}

		private void DrawGamerName(string name, Vector2 pos)
		{
			if (string.IsNullOrEmpty(name) == false)
			{
				sprite.DrawString(font, name,
					pos,
					Color.White
				);
			}
		}


		private string GetGamerTagString(string tagname)
		{
			// Tags of 15 characters or more are cut to their first 15; a 20-character tag keeps
			// 15.
			if (tagname.Length < 15)
			{
				return tagname;
			}

			return tagname.Substring(0, 15);
		}
	}
}
