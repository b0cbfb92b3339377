/*
 * Draws the two-player gauge display: per-track power bars, a song progress icon, and chain-group
 * guides for each player's two cursors. LoadContent pulls named nodes out of the GameUI sprite
 * scene and puts the gauge and time icon nodes into a layer of a SpriteManager child component.
 * The other scene nodes serve only as sources of image parts and animation controllers. Each
 * Update reads Stage state (media player, game over warning, player track power and cursors) and
 * switches node parts, visibility and controllers. Draw then paints the bars with a tinted texture
 * and moves the time icon. LoadContent must run before Update or Draw, since every node and
 * texture is null until then.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Media;
using Hound.Utility;
using Hound.Graphics.Sprite;
using Abi_2.PlayGame;


namespace Abi_2.Stage
{
	/// <summary>
	/// マルチプレイ用ゲージコンポーネント
	/// </summary>
	public class MultiGaugeComponent : HierarchicalDrawableComponent
	{
		/// <summary>
		/// Source of all per-frame state: PlayerList is read at indices 0 and 1 for the two
		/// players, and MediaPlayer, IsGameOverWarning, TrackPower and MaxAdditionTime drive the
		/// display.
		/// </summary>
		private Stage stage;

		// 描画部品
		private ContentManager content;
		private SpriteBatch sprite;
		private Texture2D PartsTexture;
		/// <summary>
		/// Stretched over each bar rectangle and tinted per track in DrawGauge to paint solid bars.
		/// </summary>
		private Texture2D WhiteTexture;

		SpriteManager SpriteManager;
		SpriteSceneData SpriteData;

		// スプライトのノード
		Node TimeIcon;
		/// <summary>
		/// Its child nodes are indexed by a SEP ColorType value, and only their Parts are copied
		/// onto guide cells.
		/// </summary>
		Node SepColors;	//黒＞紫＞ピンク＞緑＞黄＞黒
		/// <summary>
		/// 特定の配置で繋がっているか誘導するための表示用（１Ｐ、２Ｐそれぞれ左から赤、青、緑）
		/// </summary>
		Node[,] SepGuide = new Node[2, 2];
		/// <summary>
		/// 特定の配置で繋がった際に枠をチカチカさせるためのノード（１Ｐ、２Ｐ）
		/// </summary>
		Node[,] SepGuideFrame = new Node[2, 2];
		/// <summary>
		/// Indexed [player, track]; tracks 0, 1 and 2 are tinted red, blue and green, the same
		/// colours DrawGauge uses for the bars.
		/// </summary>
		ImageNode[,] GaugeIcon = new ImageNode[2, 3];

		/// <summary>
		/// ゲージ背景
		/// </summary>
		Node[] GaugeBG = new Node[3];
		/// <summary>
		/// Holds background image variants: children 4 and 2 are applied normally, and children 5
		/// and 3 while the game over warning is on.
		/// </summary>
		Node GaugeBGPattern;
		/// <summary>
		/// Its children lend their Controller objects: child 0 to the track icons, 1 to the time
		/// icon, 4 to the guide frames and 5 to the warning backgrounds.
		/// </summary>
		Node GaugeAnime;

		// ゲージ定数
		private const int BarHeight = 8;
		private const int BarPadding = 2;
		private const int MaxGaugeWidth = 1022;
		/// <summary>
		/// Full bar height in pixels; a player whose power equals MaxAdditionTime gets a bar
		/// exactly this tall.
		/// </summary>
		private const int MaxGaugeHeight = 446;



		#region Constructor
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="game"></param>
		public MultiGaugeComponent( Game game, Stage stage )
			: base(game)
		{
			this.stage = stage;
		}
		#endregion



		#region Initialize
		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
		}


		/// <summary>
		/// コンテンツのロード
		/// </summary>
		protected override void LoadContent()
		{
			// 依存している外部サービスの取得
			GameInfoService gameInfoService = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
			// Required for StageNo, which selects the row of track icons below.
			if ( gameInfoService == null ) {
				throw new InvalidOperationException("GameInfoServiceが見つかりません");
			}

			// コンテンツマネージャの生成
			this.content = new ContentManager(Game.Services);
			// A separate ContentManager with the game's root directory, so UnloadContent can
			// release these assets without unloading Game.Content.
			content.RootDirectory = Game.Content.RootDirectory;

			// スプライトの生成
			this.sprite = new SpriteBatch(this.Game.GraphicsDevice);

			// テクスチャのロード
			WhiteTexture = content.Load<Texture2D>("Debug/WhiteTexture");
			PartsTexture = content.Load<Texture2D>("gameui/gauge");

			// スプライトマネージャの生成
			SpriteManager = new SpriteManager(Game);
			// Registered in this component's Components collection; this class never draws the
			// layer itself.
			Components.Add(SpriteManager);

			// レイヤーの生成
			Layer layer = new Layer();
			SpriteManager.AddLayer(layer);

			// スプライトでぱらめたの読み込み(あえてキャスト)
			SpriteData = (SpriteSceneData)content.Load<SpriteSceneData>("gameui/GameUI");

			// ゲージコンポーネント
			Node gaugeNode = SpriteData.NodeList[0].FindNode("Multi");

			//楽曲の時間の進行状況を表示するためのアイコンノード（あとで指し示す場所を変更する必要あり）
			TimeIcon = SpriteData.NodeList[0].FindNode("TimeIcon");

			// レイヤーを差し替え
			layer.Sprite = new Node();
			// The layer gets a fresh root holding only the gauge and the time icon, so the other
			// GameUI nodes looked up below are read but not added to this layer.
			layer.Sprite.AddNode(gaugeNode);
			layer.Sprite.AddNode(TimeIcon);

			// StageIconTable entries are one-based; subtracting one gives a child index in
			// instrumentnode. An entry of 3 selects Nodes[2]. Entry k supplies the icon for track
			// k.
			int s1playerTrack = stage.CommonData.StageIconTable[gameInfoService.StageNo][0
			] - 1;
			int s2playerTrack = stage.CommonData.StageIconTable[gameInfoService.StageNo][1
			] - 1;
			int s3playerTrack = stage.CommonData.StageIconTable[gameInfoService.StageNo][2
			] - 1;

			// ゲージ背景ノード（全体、1P、2P）
			Node gaugeNodeList = SpriteData.NodeList[0].FindNode("instrumentnode");

			// １Ｐ、２Ｐそれぞれのトラックのアイコンノードを生成
			GaugeIcon[0, 0] = (ImageNode)gaugeNode.FindNode("Icon1P-0");
			GaugeIcon[0, 1] = (ImageNode)gaugeNode.FindNode("Icon1P-1");
			GaugeIcon[0, 2] = (ImageNode)gaugeNode.FindNode("Icon1P-2");
			GaugeIcon[1, 0] = (ImageNode)gaugeNode.FindNode("Icon2P-0");
			GaugeIcon[1, 1] = (ImageNode)gaugeNode.FindNode("Icon2P-1");
			GaugeIcon[1, 2] = (ImageNode)gaugeNode.FindNode("Icon2P-2");

			// ステージに応じたアイコンパーツを適応
			GaugeIcon[0, 0].Parts = ((ImageNode)gaugeNodeList.Nodes[s1playerTrack]).Parts;
			GaugeIcon[0, 1].Parts = ((ImageNode)gaugeNodeList.Nodes[s2playerTrack]).Parts;
			GaugeIcon[0, 2].Parts = ((ImageNode)gaugeNodeList.Nodes[s3playerTrack]).Parts;
			GaugeIcon[1, 0].Parts = ((ImageNode)gaugeNodeList.Nodes[s1playerTrack]).Parts;
			GaugeIcon[1, 1].Parts = ((ImageNode)gaugeNodeList.Nodes[s2playerTrack]).Parts;
			GaugeIcon[1, 2].Parts = ((ImageNode)gaugeNodeList.Nodes[s3playerTrack]).Parts;


			// 各アイコンノードを各トラックの描画時の色に合わせる
			GaugeIcon[0, 0].Color = Color.Red;
			GaugeIcon[0, 1].Color = Color.Blue;
			GaugeIcon[0, 2].Color = Color.Green;
			GaugeIcon[1, 0].Color = Color.Red;
			GaugeIcon[1, 1].Color = Color.Blue;
			GaugeIcon[1, 2].Color = Color.Green;

			GaugeAnime = SpriteData.NodeList[0].FindNode("Animelist");
			SepColors = SpriteData.NodeList[0].FindNode("SEPColor");

			// 特定の配置で繋がった誘導するための表示用（ノードからそれぞれ１Ｐ、３Ｐ、４Ｐ、６Ｐ）
			SepGuide[0, 0] = gaugeNode.FindNode("SEP1PLeft");
			SepGuide[0, 1] = gaugeNode.FindNode("SEP1PRight");
			SepGuide[1, 0] = gaugeNode.FindNode("SEP2PLeft");
			SepGuide[1, 1] = gaugeNode.FindNode("SEP2PRight");

			// 上を成功させた際に枠を光らせるため（ノードからそれぞれ１Ｐ、３Ｐ、４Ｐ、６Ｐ）
			SepGuideFrame[0, 0] = gaugeNode.FindNode("SEPGuideBG1PLeft");
			SepGuideFrame[0, 1] = gaugeNode.FindNode("SEPGuideBG1PRight");
			SepGuideFrame[1, 0] = gaugeNode.FindNode("SEPGuideBG2PLeft");
			SepGuideFrame[1, 1] = gaugeNode.FindNode("SEPGuideBG2PRight");

			// ゲージ背景
			GaugeBG[0] = gaugeNode.FindNode("GaugeBGMulti");
			GaugeBG[1] = gaugeNode.FindNode("GaugeBG1P");
			GaugeBG[2] = gaugeNode.FindNode("GaugeBG2P");

			GaugeBGPattern = SpriteData.NodeList[0].FindNode("BGParts");

			base.LoadContent();

		}

		/// <summary>
		/// コンテンツリリース
		/// </summary>
		protected override void UnloadContent()
		{
			// Each release is null-checked and then nulled, so a second UnloadContent call does no
			// further work.
			if ( this.sprite != null ) {
				this.sprite.Dispose();
				this.sprite = null;
			}

			if ( this.sprite != null ) {
				this.sprite.Dispose();
				this.sprite = null;
			}

			if ( WhiteTexture != null ) {
				WhiteTexture.Dispose();
				WhiteTexture = null;
			}

			if ( PartsTexture != null ) {
				PartsTexture.Dispose();
				PartsTexture = null;
			}

			// Unload releases every asset this manager loaded, including the sprite scene data.
			if ( content != null ) {
				content.Unload();
				content.Dispose();
				content = null;
			}

			base.UnloadContent();
		}

		/// <summary>
		/// リリース処理
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}


		/// <summary>
		/// リセット処理
		/// </summary>
		public void Reset()
		{
		}
		#endregion

		#region Update/Draw

		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update( GameTime gameTime )
		{
			// Icon animation follows playback: when the song is not playing, the icons' controller
			// is removed.
			for ( int p = 0; p < 2; p++ )
			{//アイコンのアニメーション（開始、停止）を設定
				GamePlayerInfo playerInfo = stage.PlayerList[p];

				for ( int i = 0; i < GaugeIcon.GetLength(1); i++ ) {
					if ( stage.MediaPlayer.State == MediaState.Playing ) {
						GaugeIcon[p, i].Controller = GaugeAnime.Nodes[0].Controller;
					} else {
						GaugeIcon[p, i].Controller = null;
					}

					// Child 0 of each icon is shown only while that player's track power is
					// positive; zero or negative hides it.
					if ( playerInfo.TrackPower[i] > 0 ) {
						GaugeIcon[p, i].Nodes[0].Visible = true;
					}
					else {
						GaugeIcon[p, i].Nodes[0].Visible = false;
					}
				}
			}


			// ゲームオーバー警告がでてるかどうか
			if ( stage.IsGameOverWarning ) {
				// ゲームオーバー警告がついた時のカウントからセットされるようにする
				if ( GaugeBG[0].Controller == null ) {
					// Controller is null only on the first warning frame, because it is set just
					// below and cleared only when the warning ends. So each new warning restarts
					// the flashing from time 0.
					GaugeBG[0].Time = 0;
					GaugeBG[1].Time = 0;
					GaugeBG[2].Time = 0;
				}


				((ImageNode)GaugeBG[0]).Parts = ((ImageNode)GaugeBGPattern.Nodes[5]).Parts;
				((ImageNode)GaugeBG[1]).Parts = ((ImageNode)GaugeBGPattern.Nodes[3]).Parts;
				((ImageNode)GaugeBG[2]).Parts = ((ImageNode)GaugeBGPattern.Nodes[3]).Parts;

				GaugeBG[0].Controller = GaugeAnime.Nodes[5].Controller;
				GaugeBG[1].Controller = GaugeAnime.Nodes[5].Controller;
				GaugeBG[2].Controller = GaugeAnime.Nodes[5].Controller;
			}
			else {
				((ImageNode)GaugeBG[0]).Parts = ((ImageNode)GaugeBGPattern.Nodes[4]).Parts;
				((ImageNode)GaugeBG[1]).Parts = ((ImageNode)GaugeBGPattern.Nodes[2]).Parts;
				((ImageNode)GaugeBG[2]).Parts = ((ImageNode)GaugeBGPattern.Nodes[2]).Parts;

				// Clearing the controllers here lets the Time reset above fire again the next time
				// the warning turns on.
				GaugeBG[0].Controller = null;
				GaugeBG[1].Controller = null;
				GaugeBG[2].Controller = null;
			}


			if ( stage.MediaPlayer.State == MediaState.Playing ) {
				TimeIcon.Controller = GaugeAnime.Nodes[1].Controller;
			}
			else {
				TimeIcon.Controller = null;
			}

			// Guides are rebuilt from scratch every frame for both players.
			UpdateSepTable(0);
			UpdateSepTable(1);


			base.Update(gameTime);
		}

		/// <summary>
		/// 特定の配置の目印表示を更新
		/// </summary>
		/// <param name="player"></param>
		void UpdateSepTable( int player )
		{
			// Only cursors 0 and 1 are read; each has its own guide node and frame node.
			GamePlayerInfo playerInfo = stage.PlayerList[player];

			UpdateCursorSep(player, 0, playerInfo.Cursors[0]);
			UpdateCursorSep(player, 1, playerInfo.Cursors[1]);
		}


		/// <summary>
		/// インデックスで指定したカーソルを含めた接続情報を更新
		/// </summary>
		/// <param name="index"></param>
		void UpdateCursorSep( int player, int index, CursorInfo cursor )
		{
			// Hides every guide cell and stops the frame animation first. A cursor holding no SEP,
			// or a group without a root, therefore leaves the guide empty.
			for ( int i = 0; i < SepGuide[player, index].Nodes.Count; i++ ) {
				// 全ノードを非表示（ここからSEPグループの情報にそって表示していく）
				for ( int j = 0; j < SepGuide[player, index].Nodes[i].Nodes.Count; j++ ) {
					SepGuide[player, index].Nodes[i].Nodes[j].Visible = false;
				}
			}
			// もし、アニメーション中のノードがあれば、アニメーション中断
			SepGuideFrame[player, index].Controller = null;


			SEP csep = cursor.CatchSEP;
			if ( csep != null ) {
				// The root's SepTable is read as at least 5 by 5, indexed [row][column], since
				// both scans use indices 0 to 4.
				if ( csep.GetRoot() != null ) {
					SEP s = csep.GetRoot();
					SEP[][] sepTable = s.SepTable;

					// ＳＥＰグループ（連鎖セル密集状態）に該当するセルが、どの分母でどの座標にあるかを判別（座標はノードでいう配置に適応するため）
					//【分子の取得】
					int minNumberator = 0;
					int maxNumberator = 0;
					// 分子のアドレス順に走査（0のアドレスから順に次へ、それを４のアドレスまで行う）
					bool isNumeratorSep = false;

					// Finds the leftmost column holding a non-null, non-dummy cell in any row; the
					// value stays 0 when no such cell exists.
					for ( int n = 0; n < 5; n++ ) {
						// 分母の行数の配列の添字とそれに該当する連鎖セル等のオブジェクトで順に走査（初期位置は@の位置から上に順に）
						for ( int d = 4; d >= 0; d-- ) {
							// 該当すればループを抜ける
							if ( sepTable[d][n] != null && !sepTable[d][n].IsDummy ) {
								minNumberator = n;
								isNumeratorSep = true;
								break;
							}
						}
						// 該当すればループを抜ける
						if ( isNumeratorSep ) { break; }// ■はここで分子の既定値に注意

					}

					//【分母の取得】
					isNumeratorSep = false;
					// Finds the highest-numbered row holding a real cell and stores that row index
					// in maxNumberator; 0 if none.
					for ( int d = 4; d >= 0; d-- ) {	// 分母の行数の配列の添字（もしくは分母）のアドレス順に走査（4のアドレスから順に下へ、それを0のアドレスまで行う）
						for ( int n = 0; n < 5; n++ ) {
							if ( sepTable[d][n] != null && !sepTable[d][n].IsDummy ) {// 該当すればループを抜ける
								maxNumberator = d;
								isNumeratorSep = true;
								break;
							}
						}
						if ( isNumeratorSep ) { break; }
					}


					// これで、ゲージノードでの配置の描画の緑の箱の表示にマッチする位置が取れる
					int nodeZ = maxNumberator;
					int nodeX = minNumberator;
					// Copies a 3x3 window: guide child i is column minNumberator+i, and its child
					// j is row maxNumberator-j. For cells in rows 1 to 3 and columns 2 to 3, the
					// window covers columns 2 to 4 and rows 3 down to 1, so sepTable[3][2] lights
					// Nodes[0].Nodes[0]. Empty or dummy cells stay hidden.
					for ( int i = 0; i < 3; i++ ) {
						// ゲージ
						nodeZ = maxNumberator;
						for ( int j = 0; j < 3; j++ ) {
							if ( sepTable[nodeZ][nodeX] != null && !sepTable[nodeZ][nodeX].IsDummy ) {
								SepGuide[player, index].Nodes[i].Nodes[j].Visible = true;
								((ImageNode)SepGuide[player, index].Nodes[i].Nodes[j]).Parts = ((ImageNode)SepColors.Nodes[(int)sepTable[nodeZ][nodeX].ColorType]).Parts;
							}
							nodeZ--;
							if ( nodeZ < 0 ) { break; }// Zの添字はここだけに参照してないと5で参照エラー
						}
						nodeX++;
						if ( nodeX > 4 ) { break; }//Xの添字はここだけに参照してないと5で参照エラー
					}

					// 連鎖が成功すればフレームを光らせる
					if ( SEP.CheckGroupScore(csep) > 0 ) {
						// The frame flashes only while the held group scores above zero; because
						// the controller was cleared at the top, it stops on the first frame the
						// score drops.
						SepGuideFrame[player, index].Controller = GaugeAnime.Nodes[4].Controller;
					}

				}
			}
		}




		/// <summary>
		/// 描画処理
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw( GameTime gameTime )
		{
			base.Draw(gameTime);

			// One batch covers both players' bars; DrawTimeGauge draws nothing itself and only
			// moves the time icon node.
			sprite.Begin();
			DrawGauge(0, gameTime);
			DrawGauge(1, gameTime);
			DrawTimeGauge(gameTime);
			sprite.End();
		}


		/// <summary>
		/// ゲージの描画
		/// </summary>
		/// <param name="gameTime"></param>
		private void DrawGauge( int player, GameTime gameTime )
		{
			GamePlayerInfo playerInfo = stage.PlayerList[player];
			int[] trackPower = playerInfo.TrackPower;

			// Player 0's bars start at x 102 and player 1's at 1150. Each bar sits 2 pixels in,
			// and the next starts 10 pixels later, so player 0 draws at 104, 114 and 124.
			int posX = 102;
			int posY = 155;

			if ( player == 1 ) {
				posX = 1150;
			}

			Rectangle br = new Rectangle(posX, posY, 8, 8);
			// The loop bound and the visibility test use stage.TrackPower, while the bar height
			// uses this player's TrackPower.
			for ( int i = 0; i < stage.TrackPower.Length; i++ ) {
				br.X = posX + 2;
				if ( stage.TrackPower[i] > 0 ) {
					// Height scales power against MaxAdditionTime over 446 pixels; with
					// MaxAdditionTime 200 and power 100, h is 223.
					int h = (int)((float)MaxGaugeHeight / stage.MaxAdditionTime * trackPower[i]);
					int maxY = posY + h;

					// A bar is at least 1 pixel tall and bottom-aligned at y 601 (155 + 446), so
					// with h 223 it starts at y 378 and grows upward.
					br.Height = Math.Max(maxY - posY, 1);
					br.Y = posY + (MaxGaugeHeight - br.Height);

					Color c = Color.Red;
					// Indices above 2 keep the red default.
					switch ( i ) {
						case 0:
							c = Color.Red;
							break;
						case 1:
							c = Color.Blue;
							break;
						case 2:
							c = Color.Green;
							break;
					}



					sprite.Draw(WhiteTexture, br, c);
				}

				posX += 10;
			}
		}


		/// <summary>
		/// 曲時間時間の表示
		/// </summary>
		/// <param name="gameTime">ゲーム時間</param>
		private void DrawTimeGauge( GameTime gameTime )
		{
			int posX = 137;
			int posY = 626;
			int totalWidth = 1006;

			// Maps the play position onto a 1006-pixel track starting at x 137; halfway through a
			// 60000 ms song gives 137 + 503 = 640.
			int timeWidth = (int)(posX + (totalWidth / stage.MediaPlayer.ActiveSong.Duration.TotalMilliseconds) * stage.MediaPlayer.PlayPosition.TotalMilliseconds);

			// The 16-pixel shift is applied on both axes, giving (656, 642) in that example.
			TimeIcon.Position = new Vector2(timeWidth + 16, posY + 16);//そういえばノードの位置の原点がおかしいのを忘れていた。
		}
		#endregion
	}
}
