/*
 * Shows the end-of-stage result screen: it turns the raw per-player counts into bonus-weighted
 * scores, reveals them row by row, shows a rank (or win/lose/draw online), then offers a menu that
 * picks the next scene. Initialize loads the stage bonus table before CulcScore runs, builds the
 * UI variant for single, local multiplayer or online play, and registers four StateComponent
 * states that advance in order: ScoreCount, RankView, InputWait, Menu. Any chosen destination is
 * stored in nextscene together with a fade-out, and UpdateMenu switches scenes only once the fade
 * has finished. In online mode, Update also polls partner packets each frame and watches the
 * session for errors, which can force the menu onto its quit button.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using Hound;
using Hound.Scene;
using Hound.UI;
using Hound.Audio;
using Hound.Input;
using Hound.Utility;

using Abi_2.Title;
using Abi_2.Utility;
using Abi_2.PlayGame;
using Abi_2.StageSelect;
using Abi_2.Credit;

using Abi_2_Library.Stage;

using Abi_2.Player;

namespace Abi_2.GameResult {
	/// <summary>
	/// リザルト画面を表現するシーンです
	/// </summary>
	public class ResultScene : Scene {

		/// <summary>
		/// スコア計算の一行ごとの表示の待ち時間
		/// </summary>
		private const int SCOREDISPWAIT = 45;

		/// <summary>
		/// Session service; online titles, avatars, packets and error checks all read it, and
		/// QUIT_PushEvent calls its Disconnect whenever it is set.
		/// </summary>
		private NetworkManager network;

		/// <summary>
		/// スコアの計算情報格納元
		/// </summary>
		private StageCommonData commondata;

		// Audioマネージャ
		private AudioManager audioManager;

		/// <summary>
		/// ゲーム情報サービス
		/// </summary>
		private GameInfoService GameInfo;

		/// <summary>
		/// マネージャ
		/// </summary>
		private ContentManager Content;

		/// <summary>
		/// UIマネージャ
		/// </summary>
		private UIManager uimanager;

		/// <summary>
		/// UIデータ
		/// </summary>
		private UIData uidata;

		/// <summary>
		/// リザルト時のUIリスト
		/// </summary>
		private UISceneAdapter ResultScreen;
		/// <summary>
		/// The two choices menu (Retry, New) shown after a cleared Arcade stage; ResultMenu2 adds
		/// quit and is used in every other mode and by the online error handling.
		/// </summary>
		private UISceneAdapter ResultMenu;
		private UISceneAdapter ResultMenu2;

		/// <summary>
		/// ランクビューのアニメーション済みUI
		/// </summary>
		private UISceneAdapter[] RankAnimeList = new UISceneAdapter[5];

		/// <summary>
		/// Separate adapters for the second player, so the same rank or result scene can be shown
		/// at both positions at once.
		/// </summary>
		private UISceneAdapter[] RankAnimeList2P = new UISceneAdapter[5];

		/// <summary>
		/// ランクビュー
		/// </summary>
		private RankViewComponent rankview;

		/// <summary>
		/// Fade shared by every state handler: each one does nothing while a fade is running, and
		/// setting FadeOut alongside nextscene delays the scene switch until it ends.
		/// </summary>
		private FadeComponent fade;

		/// <summary>
		/// Scene to switch to once the fade-out completes; while it is null, a broken online
		/// session makes Update open the error message box.
		/// </summary>
		private Scene nextscene;

		/// <summary>
		/// スコア計算されたスコア情報リスト
		/// </summary>
		private ScoreInfo[] ScoreList;

		/// <summary>
		/// スコア計算元のスコア情報リスト
		/// </summary>
		private ScoreInfo[] SrcScore;

		/// <summary>
		/// 背景
		/// </summary>
		private NotesBgComponent gradationBg;

		/// <summary>
		/// ステート管理
		/// </summary>
		private StateComponent<ResultState> StateManager;

		/// <summary>
		/// Sum of all player totals outside online play; the "totalscorecount" row counts up to it.
		/// </summary>
		private int TotalScore;

		/// <summary>
		/// Set once every row and the total have been revealed; it lets UpdateScoreCount start the
		/// rank view.
		/// </summary>
		private bool ScoreCountEnd;

		/// <summary>
		/// Keeps UpdateInputWait from adding a menu to the UI manager a second time.
		/// </summary>
		private bool isMenuView;
		/// <summary>
		/// Replaced by CulcScore with an array sized to the score list, so RankViewComponent must
		/// be created after CulcScore to receive the filled array.
		/// </summary>
		private int[] TotalScorePlayer = new int[2];

		/// <summary>
		/// パッドのトリガー検出器
		/// </summary>
		private PadTrigger PadTrigger;

		/// <summary>
		/// Frames left before the next score row is revealed; reloaded with SCOREDISPWAIT after
		/// each reveal.
		/// </summary>
		private int cnt;

		/// <summary>
		/// Index 0 is always the local side's avatar (left), index 1 the partner's (right); both
		/// stay null unless InitAvatar finds a host and a non-host.
		/// </summary>
		private AvatarComponent[] AvatarList = new AvatarComponent[2];

		/// <summary>
		/// Reused for every received packet; ReadPacket consumes it byte by byte until its position
		/// reaches its length.
		/// </summary>
		private PacketReader reader = new PacketReader();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="manager">管理者</param>
		/// <param name="ScoreList">スコアのリスト</param>
		/// <param name="GameClear">ゲームを終了したどうか</param>
		public ResultScene(SceneManager manager, ScoreInfo[] ScoreList,
			bool GameClear)
			: base(manager) {
			// GameInfo is fetched here rather than in Initialize; the source scores are only
			// stored now and get weighted in Initialize, once the bonus table is loaded.
			GameInfo = manager.Game.Services.GetService(
								typeof(GameInfoService)) as GameInfoService;
			SrcScore = ScoreList;
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		protected override void Initialize() {
			// A private ContentManager so that Dispose can unload this scene's assets without
			// touching the game-wide content.
			Content = new ContentManager(Game.Services);
			Content.RootDirectory = Game.Content.RootDirectory;

			// Must load before CulcScore, which multiplies each raw count by the bonuses in this
			// data.
			commondata = Content.Load<StageCommonData>("Stage/Stage_Data");

			CulcScore(SrcScore);

			audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
			if (audioManager == null) {
				throw new Exception("オーディオマネージャが取得できませんでした。");
			}

			PlayerManager mng = Game.Services.GetService(
					typeof(PlayerManager)) as PlayerManager;
			if (mng == null) {
				throw new InvalidOperationException(
							"PlayerManagerが見つかりません");
			}

			network = Game.Services.GetService(typeof(NetworkManager)) as NetworkManager;
			if (network == null) {
				throw new InvalidOperationException(
							"NetworkManagerが見つかりません");
			}
			// The service lookups above throw at once rather than letting the scene run without
			// audio, players or networking.
			gradationBg = new NotesBgComponent(Game, true, 128);
			Components.Add(gradationBg);

			uimanager = new UIManager(Game);
			Components.Add(uimanager);

			uidata = Content.Load<UIData>("UI/ResultUI");
			uidata.TextList = GameInfo.TextList;
			uidata.Font = GameInfo.TextList.Font;
			// Online play titles each side with a gamer tag, and the left (P1) side is always the
			// local console: a client puts the host on P2, a server puts the host on P1.
			if (GameInfo.GameMode == GameMode.Multi) {
				ResultScreen = new UISceneAdapter(uidata.Scenes["MultiResult"]);
			} else if (GameInfo.GameMode == GameMode.Network) {
				ResultScreen = new UISceneAdapter(uidata.Scenes["NetworkResult"]);
				foreach (NetworkGamer gamer in network.AllGamer) {
					if (network.ConnectType == ConnectType.Client) {
						if (gamer.IsHost) {
							//gamerTag
							ResultScreen.Adapters["P2Title"].NodeData.Text = GetGamerTagString(gamer.Gamertag);
						} else {
							ResultScreen.Adapters["P1Title"].NodeData.Text = GetGamerTagString(gamer.Gamertag);
						}
					} else {
						if (gamer.IsHost) {
							ResultScreen.Adapters["P1Title"].NodeData.Text = GetGamerTagString(gamer.Gamertag);
						} else {
							ResultScreen.Adapters["P2Title"].NodeData.Text = GetGamerTagString(gamer.Gamertag);
						}
					}
					//position
					Vector2 tSize = GameInfo.TextList.Font.MeasureString(
						ResultScreen.Adapters["P2Title"].NodeData.Text);
					// Right-aligns the P2 tag so its right edge sits at x = 1200; a tag 180 pixels
					// wide starts at x = 1020. It is recomputed on each pass, so it matches the
					// last text set.
					ResultScreen.Adapters["P2Title"].NodeData.Position =
						new Vector2(1200 - tSize.X,
							ResultScreen.Adapters["P2Title"].NodeData.Position.Y);
				}
				// Only the online layout recolours the two total-score labels and their counters.
				ResultScreen.Adapters["TotalScore1"].Color =
					new Color(50, 50, 255);
				ResultScreen.Adapters["TotalScore2"].Color =
					new Color(50, 50, 255);
				ResultScreen.Adapters["totalscorecounter1"].Color =
					new Color(50, 50, 255);
				ResultScreen.Adapters["totalscorecounter2"].Color =
					new Color(50, 50, 255);

			} else {
				ResultScreen = new UISceneAdapter(uidata.Scenes["SingleResult"]);
			}
			// Both menus are built and wired in every mode; UpdateInputWait decides which one, if
			// either, is shown.
			ResultMenu = new UISceneAdapter(uidata.Scenes["ResultMenu"]);
			ResultMenu2 = new UISceneAdapter(uidata.Scenes["ResultMenu2"]);

			// Online play fills only slots 0 to 2 with Win, Lose and Draw, the order SetRunk
			// relies on; other modes fill all five slots with ranks S to D.
			if (GameInfo.GameMode == GameMode.Network) {
				RankAnimeList[0] = new UISceneAdapter(uidata.Scenes["Win"]);
				RankAnimeList[1] = new UISceneAdapter(uidata.Scenes["Lose"]);
				RankAnimeList[2] = new UISceneAdapter(uidata.Scenes["Draw"]);

				RankAnimeList2P[0] = new UISceneAdapter(uidata.Scenes["Win"]);
				RankAnimeList2P[1] = new UISceneAdapter(uidata.Scenes["Lose"]);
				RankAnimeList2P[2] = new UISceneAdapter(uidata.Scenes["Draw"]);
			} else {
				RankAnimeList[0] = new UISceneAdapter(uidata.Scenes["RankS"]);
				RankAnimeList[1] = new UISceneAdapter(uidata.Scenes["RankA"]);
				RankAnimeList[2] = new UISceneAdapter(uidata.Scenes["RankB"]);
				RankAnimeList[3] = new UISceneAdapter(uidata.Scenes["RankC"]);
				RankAnimeList[4] = new UISceneAdapter(uidata.Scenes["RankD"]);

				RankAnimeList2P[0] = new UISceneAdapter(uidata.Scenes["RankS"]);
				RankAnimeList2P[1] = new UISceneAdapter(uidata.Scenes["RankA"]);
				RankAnimeList2P[2] = new UISceneAdapter(uidata.Scenes["RankB"]);
				RankAnimeList2P[3] = new UISceneAdapter(uidata.Scenes["RankC"]);
				RankAnimeList2P[4] = new UISceneAdapter(uidata.Scenes["RankD"]);
			}

			// リトライボタンが押されたときのコールバック
			((UIButtonNodeAdapter)ResultMenu.Adapters["Retry"]).
				PushEvent += Retry_PushEvent;
			// 手動ボタンが押されたときのコールバック
			((UIButtonNodeAdapter)ResultMenu.Adapters["New"]).
				PushEvent += NEW_PushEvent;


			// リトライボタンが押されたときのコールバック
			((UIButtonNodeAdapter)ResultMenu2.Adapters["Retry"]).
				PushEvent += Retry_PushEvent;
			// 手動ボタンが押されたときのコールバック
			((UIButtonNodeAdapter)ResultMenu2.Adapters["New"]).
				PushEvent += NEW_PushEvent;
			// やめるボタンが押されたときのコールバック
			((UIButtonNodeAdapter)ResultMenu2.Adapters["quit"]).
				PushEvent += QUIT_PushEvent;

			// Both menus share the cursor, open and close sound handlers.
			ResultMenu.ChangeFocusEvent += Scene_ChangeFocusEvent;
			(ResultMenu).TransFromCallBack += Scene_TransFromCallBack;
			(ResultMenu).TransToCallBack += Scene_TransToCallBack;

			ResultMenu2.ChangeFocusEvent += Scene_ChangeFocusEvent;
			(ResultMenu2).TransFromCallBack += Scene_TransFromCallBack;
			(ResultMenu2).TransToCallBack += Scene_TransToCallBack;

			// Only the result screen is on screen at first; menus and rank animations are added
			// later by the state handlers.
			uimanager.AddTask(ResultScreen);


			// Button presses are read only from the first registered player's pad, and both menus
			// take input from that same pad.
			PadTrigger = new PadTrigger(Game, mng.PlayerInfo[0].Index);
			Components.Add(PadTrigger);

			// Online play has no rank view; its result comes from SetRunk and the avatars instead.
			if (GameInfo.GameMode != GameMode.Network) {
				rankview = new RankViewComponent(Game,
				TotalScorePlayer, ScoreList[0].IsNotInterrupted);
				Components.Add(rankview);
			}

			// ステート管理コンポーネント
			StateManager = new StateComponent<ResultState>(Game);
			// The state component compares states with TCompare, which only tells equal from not
			// equal.
			StateManager.CompareFunc = TCompare;
			StateManager.AddStateFunction(ResultState.ScoreCount,
							UpdateScoreCount);
			StateManager.AddStateFunction(ResultState.RankView,
							UpdateRankView);
			StateManager.AddStateFunction(ResultState.InputWait,
							UpdateInputWait);
			StateManager.AddStateFunction(ResultState.Menu,
							UpdateMenu);
			Components.Add(StateManager);

			// The score count is the first state; every later state is entered from the handler
			// before it.
			StateManager.ChangeState(ResultState.ScoreCount, 2000);

			ResultMenu.PlayerCount = 1;
			ResultMenu.PadIndexs[0] = mng.PlayerInfo[0].Index;
			ResultMenu2.PlayerCount = 1;
			ResultMenu2.PadIndexs[0] = mng.PlayerInfo[0].Index;

			// Must run after the network service is fetched, since it reads the session's gamers.
			InitAvatar();

			fade = new FadeComponent(Game);
			Components.Add(fade);
			// The scene opens with a fade-in, and every state handler waits for it to finish.
			fade.FadeType = FadeType.FadeIn;
		}

		/// <summary>
		/// アバター初期化
		/// </summary>
		private void InitAvatar() {
			// Avatars are built only for online play.
			if (GameInfo.GameMode != GameMode.Network) {
				return;
			}

			AvatarComponent HostA = null;
			AvatarComponent Client = null;
			// A 45-degree perspective camera at (0, 0.5, 3) looking at (0, 1, 0), shared by both
			// avatars.
			Matrix projection = Matrix.CreatePerspectiveFieldOfView(
							MathHelper.ToRadians(45),
							GraphicsDevice.Viewport.AspectRatio,
							0.01f, 200);

			Matrix view = Matrix.CreateLookAt(new Vector3(0, 0.5f, 3), new Vector3(0, 1, 0), Vector3.Up);

			AvatarComponent.InitParam param = new AvatarComponent.InitParam(null);
			SignedInGamer local;
			// Avatars of gamers signed in on this console use their own description; a remote
			// gamer uses the stored network avatar. A session with more than one non-host keeps
			// only the last one as Client.
			foreach (NetworkGamer gamer in network.AllGamer) {
				local = FindSignedInGamer(gamer.Gamertag);
				if (local != null) {
					param.avatar = local.Avatar;
				} else {
					param.avatar = GameInfo.NetworkAvatarDescription;
				}

				if (gamer.IsHost) {
					HostA = new AvatarComponent(Game, param);
				} else {
					Client = new AvatarComponent(Game, param);
				}
			}
			// Without both a host and a non-host, no avatar is registered and AvatarList stays
			// null.
			if (HostA == null || Client == null) {
				return;
			}
			HostA.Renderer.Projection = projection;
			HostA.Renderer.View = view;

			Client.Renderer.Projection = projection;
			Client.Renderer.View = view;

			// The local side is scaled to 0.65, turned -30 degrees and moved to x = -1.5; the
			// partner is turned -40 degrees and moved to x = 0.5. XNA's row-vector order applies
			// scale, then rotation, then translation.
			Matrix scale = Matrix.CreateScale(0.65f);
			Matrix move = Matrix.CreateTranslation(new Vector3(-1.5f, 0, 0));
			Matrix rota = Matrix.CreateRotationY(MathHelper.ToRadians(-30));

			Matrix mover = Matrix.CreateTranslation(new Vector3(0.5f, 0, 0));
			Matrix rotar = Matrix.CreateRotationY(MathHelper.ToRadians(-40));

			// The server is the host, so the host goes on the left; a client puts itself on the
			// left and the host on the right.
			if (network.ConnectType == ConnectType.Server) {
				HostA.Renderer.World = scale * rota * move;
				Client.Renderer.World = scale * rotar * mover;
				AvatarList[0] = HostA;
				AvatarList[1] = Client;
			} else {
				Client.Renderer.World = scale * rota * move;
				HostA.Renderer.World = scale * rotar * mover;
				AvatarList[0] = Client;
				AvatarList[1] = HostA;
			}
			Components.Add(AvatarList[0]);
			Components.Add(AvatarList[1]);
		}

		/// <summary>
		/// スコア計算を行う
		/// </summary>
		/// <param name="srclist"></param>
		private void CulcScore(ScoreInfo[] srclist) {
			// Each source entry yields a new ScoreInfo whose bonus fields hold points rather than
			// counts. For example, 3 two-chains with a TwoChainBonus of 100 give 300.
			if (srclist == null) {
				throw new ArgumentNullException("srclist");
			}

			TotalScore = 0;
			ScoreList = new ScoreInfo[srclist.Length];
			// Sized to the number of players passed in, so one entry gives one total and two give
			// two.
			TotalScorePlayer = new int[srclist.Length];
			for (int i = 0; i < srclist.Length; i++) {
				int total = 0;
				ScoreList[i] = new ScoreInfo();
				ScoreList[i].Score = srclist[i].Score;
				ScoreList[i].TwoChainCount =
							srclist[i].TwoChainCount
							* commondata.TwoChainBonus;
				ScoreList[i].ThreeChainCount =
							srclist[i].ThreeChainCount
							* commondata.ThreeChainBonus;
				ScoreList[i].FourChainCount =
							srclist[i].FourChainCount
							* commondata.FourChainBonus;
				ScoreList[i].Max_SSCount =
							srclist[i].Max_SSCount
							* commondata.Max_SSBonus;
				ScoreList[i].PerCussionScore =
							srclist[i].PerCussionScore
							* commondata.PerCussionBonus;
				ScoreList[i].TimeBonus =
							srclist[i].TimeBonus
							* commondata.TimeBonusOffset;
				ScoreList[i].IsNotInterrupted
							= srclist[i].IsNotInterrupted;
				ScoreList[i].CatchSepCount =
							srclist[i].CatchSepCount
							* commondata.CatchSEPBonus;

				// Chain and Max SS bonuses count for nothing online; they are zeroed before the
				// sum, so they neither add to the total nor get a revealed row.
				if (GameInfo.GameMode == GameMode.Network) {
					ScoreList[i].TwoChainCount = 0;
					ScoreList[i].ThreeChainCount = 0;
					ScoreList[i].FourChainCount = 0;
					ScoreList[i].Max_SSCount = 0;
				}

				//計算
				total += ScoreList[i].Score;
				total += ScoreList[i].TwoChainCount;
				total += ScoreList[i].ThreeChainCount;
				total += ScoreList[i].FourChainCount;
				total += ScoreList[i].Max_SSCount;
				total += ScoreList[i].PerCussionScore;
				total += ScoreList[i].TimeBonus;

				// The catch bonus counts only online, where each player's total is kept on its own
				// ScoreInfo for the win/lose comparison. Other modes add to the running totals
				// instead and leave ScoreInfo.TotalScore unset.
				if (GameInfo.GameMode == GameMode.Network) {
					total += ScoreList[i].CatchSepCount;
					ScoreList[i].TotalScore = total;
				} else {
					// Outside online versus, each player's total is added to TotalScore and
					// GameInfo.TotalScore once. For two players with totals 100 and 200, both
					// gain 300.
					TotalScorePlayer[i] = total;
					TotalScore += total;
					GameInfo.TotalScore += total;
					Math.Min(GameInfo.TotalScore, 9999999999L);
					// The raw Max SS count is added here, not the bonus-weighted value.
					GameInfo.MaxSS += srclist[i].Max_SSCount;
				}

			}
		}

		/// <summary>
		/// Releases what Initialize created, with the content manager last, after the UI data
		/// loaded from it.
		/// </summary>
		protected override void Dispose() {
			if (fade != null) {
				Components.Remove(fade);
				fade.Dispose();
				fade = null;
			}
			if (uimanager != null) {
				Components.Remove(uimanager);
				uimanager.Dispose();
				uimanager = null;
			}
			if (uidata != null) {
				uidata.Dispose();
				uidata = null;
			}
			if (gradationBg != null) {
				Components.Remove(gradationBg);
				gradationBg.Dispose();
				gradationBg = null;
			}
			if (Content != null) {
				Content.Unload();
				Content.Dispose();
				Content = null;
			}
		}

		protected override void Update(GameTime gametime) {
			// While the system guide is open, no packets are read and no error box is started; the
			// state handlers pause the same way.
			if (Guide.IsVisible) {
				return;
			}


			if (GameInfo.GameMode == GameMode.Network) {
				// While the session is healthy, every local gamer's incoming data is drained each
				// frame. Otherwise the error box opens once, because its callback sets nextscene
				// and the guide check above blocks it while it is shown.
				if (CheckError() &&
						network.State != NetworkStateType.Disconnect) {
					foreach (LocalNetworkGamer gamer in network.LocalGamers) {
						ReadPacket(gamer, gametime);
					}
				} else if (nextscene == null) {
					string title = GameInfo.TextList["error1"];
					string message = GameInfo.TextList["error12"];

					string buttom = GameInfo.TextList["error3"];
					string[] buttoms = { buttom };
					Guide.BeginShowMessageBox(title, message, buttoms, 0,
						MessageBoxIcon.Error, CallbackAlertMessageBox, null);
				}

			}
		}

		protected override void Draw(GameTime gametime) { }

		/// <summary>
		/// スコアのカウント状態アップデート
		/// </summary>
		private void UpdateScoreCount(GameTime gameTime) {
			// Each reveal fills one row, and the next comes after the counter runs down from
			// SCOREDISPWAIT, about 45 updates later. Because isskip is always true, each row jumps
			// straight to its final value rather than counting up.
			if (Guide.IsVisible) {
				return;
			}

			if (!fade.IsFade) {
				//スコアをカウントして
				if (cnt > 0) {
					cnt--;
				} else {
					if (!ScoreCountEnd) {
						bool isskip = true;
						bool retvalue = CountScore(1, isskip);

						// 2P
						bool retvalue2 = true;
						// Only multiplayer and online layouts have a second column; in single play
						// retvalue2 stays true, so player one alone decides when the rows are
						// done.
						if (GameInfo.GameMode == GameMode.Multi ||
							GameInfo.GameMode == GameMode.Network) {
							retvalue2 = CountScore(2, isskip);
						}
						cnt = SCOREDISPWAIT;
						//end
						if (retvalue && retvalue2) {
							if (GameInfo.GameMode == GameMode.Network) {
								ScoreCountEnd = true;
							} else {
								// Outside online play a final total row follows the per-player
								// rows; with skipping, one step adds all of TotalScore and plays
								// the decide sound. Online play ends as soon as both columns are
								// done, because the totals are rows inside CountScore.
								if (ResultScreen.Adapters["totalscorecount"].Value
									< TotalScore) {
									ResultScreen.Adapters["totalscorecount"].Value +=
										isskip ? TotalScore : 100;
									Math.Min(ResultScreen.Adapters["totalscorecount"].Value,
										TotalScore);

									if (isskip) {
										audioManager.PlaySE("Common",
															"SE_17_Score_Decide_re");
										ScoreCountEnd = true;
									} else {
										audioManager.PlaySE("Common",
															"SE_16_Score_Count");
									}
								} else {
									ScoreCountEnd = true;
								}
							}
						} else {
							// A row was revealed this step, so the counting sound plays.
							audioManager.PlaySE("Common", "SE_16_Score_Count");
						}
					}
				}

				//all end
				if (ScoreCountEnd) {
					// ランキングView
					if (rankview != null) {
						rankview.Start();
					}

					if (GameInfo.GameMode == GameMode.Network) {
						// だれが勝敗わかるようにする
						SetRunk();

						// アバターのモーション
						SetAvatarWinLoseAnim();
					}

					// Runs on the frame ScoreCountEnd is set, so the rank view, SetRunk and the
					// avatar motions start once.
					StateManager.ChangeState(ResultState.RankView, 0);
				}
			}
		}

		private void SetRunk() {
			// Player one's result appears at (450, 590) and player two's at (1050, 590). Slot 0 is
			// Win, 1 Lose and 2 Draw, so a higher P1 total shows Win for P1 and Lose for P2, and
			// equal totals show Draw for both.
			Vector2 p1pos = new Vector2(450.0f, 590.0f);
			Vector2 p2pos = new Vector2(1050.0f, 590.0f);
			if (ScoreList[0].TotalScore > ScoreList[1].TotalScore) {
				RankAnimeList[0].Position = p1pos;
				uimanager.AddTask(RankAnimeList[0]);

				RankAnimeList2P[1].Position = p2pos;
				uimanager.AddTask(RankAnimeList2P[1]);
			} else if (ScoreList[0].TotalScore < ScoreList[1].TotalScore) {
				RankAnimeList[1].Position = p1pos;
				uimanager.AddTask(RankAnimeList[1]);

				RankAnimeList2P[0].Position = p2pos;
				uimanager.AddTask(RankAnimeList2P[0]);
			} else {
				RankAnimeList[2].Position = p1pos;
				uimanager.AddTask(RankAnimeList[2]);

				RankAnimeList2P[2].Position = p2pos;
				uimanager.AddTask(RankAnimeList2P[2]);
			}
		}

		private void SetAvatarWinLoseAnim() {
			// InitAvatar makes no avatars when the partner has already left the session.
			if (AvatarList[0] == null) {
				return;
			}
			// The higher total celebrates and the other cries, with the cry chosen by body type; a
			// tie makes both clap.
			if (ScoreList[0].TotalScore > ScoreList[1].TotalScore) {
				AvatarList[0].ChangeAnimation(
					 AvatarAnimationPreset.Celebrate);
				if (AvatarList[1].Description.BodyType ==
					AvatarBodyType.Male) {
					AvatarList[1].ChangeAnimation(
						AvatarAnimationPreset.MaleCry);
				} else {
					AvatarList[1].ChangeAnimation(
						AvatarAnimationPreset.FemaleCry);
				}
			} else if (ScoreList[0].TotalScore < ScoreList[1].TotalScore) {
				AvatarList[1].ChangeAnimation(
					 AvatarAnimationPreset.Celebrate);
				if (AvatarList[0].Description.BodyType ==
					AvatarBodyType.Male) {
					AvatarList[0].ChangeAnimation(
						AvatarAnimationPreset.MaleCry);
				} else {
					AvatarList[0].ChangeAnimation(
						AvatarAnimationPreset.FemaleCry);
				}
			} else {
				AvatarList[0].ChangeAnimation(
					 AvatarAnimationPreset.Clap);
				 AvatarList[1].ChangeAnimation(
					 AvatarAnimationPreset.Clap);
			}
			// Same scale and positions as InitAvatar, but turned to 200 and 170 degrees, which
			// swings each avatar round by 230 and 210 degrees from its earlier facing.
			Matrix scale = Matrix.CreateScale(0.65f);
			Matrix move = Matrix.CreateTranslation(new Vector3(-1.5f, 0, 0));
			Matrix rota = Matrix.CreateRotationY(MathHelper.ToRadians(200));

			Matrix mover = Matrix.CreateTranslation(new Vector3(0.5f, 0, 0));
			Matrix rotar = Matrix.CreateRotationY(MathHelper.ToRadians(170));

			AvatarList[0].Renderer.World = scale * rota * move;
			AvatarList[1].Renderer.World = scale * rotar * mover;
		}

		/// <summary>
		/// ランクビュー状態アップデート
		/// </summary>
		private void UpdateRankView(GameTime gameTime) {
			if (Guide.IsVisible) {
				return;
			}
			// Plays the display sound once and moves on at once, because the state changes on the
			// same frame.
			if (!fade.IsFade) {
				audioManager.PlaySE("Common",
									"SE_19_Hyouji_2");
				StateManager.ChangeState(ResultState.InputWait, 300);
			}
		}

		/// <summary>
		/// 入力待ち状態アップデート
		/// </summary>
		private void UpdateInputWait(GameTime gameTime) {
			if (Guide.IsVisible) {
				return;
			}
			if (!fade.IsFade) {
				// A dropped session counts as a press, so a disconnected player is not stuck
				// waiting for the A button.
				if (PadTrigger.IsPress(Buttons.A) ||
					(network != null && network.State == NetworkStateType.Disconnect)) {
					if (!isMenuView) {
						// A full (non-trial) Arcade run branches on the stage rank: a D rank ends
						// the game, a clear of stage 9 goes to the credits, and any other clear
						// offers Retry or New. Every other mode, and trial mode, gets the
						// three-choice menu.
						if (GameInfo.GameMode == GameMode.Arcade &&
							!Guide.IsTrialMode) {

							if (GameInfo.StageRank[GameInfo.StageNo] != StageRankType.D) {
								if (GameInfo.StageNo == 9) {
									fade.FadeType = FadeType.FadeOut;
									nextscene = new CreditScene(SceneManager);
								} else {
									uimanager.AddTask(ResultMenu);
									isMenuView = true;
								}
							} else {
								fade.FadeType = FadeType.FadeOut;
								nextscene = new GameOverScene(SceneManager);
							}
						} else {
							uimanager.AddTask(ResultMenu2);
							isMenuView = true;
						}
						// The state moves to Menu on every branch; for credits and game over,
						// nextscene is already set, so UpdateMenu switches once the fade-out ends.
						StateManager.ChangeState(ResultState.Menu, 0);
					}
				}
			}
		}

		/// <summary>
		/// メニュー状態中アップデート
		/// </summary>
		private void UpdateMenu(GameTime gameTime) {
			if (Guide.IsVisible) {
				return;
			}

			if (!fade.IsFade) {
				// The Menu state only waits; nextscene is set by a button handler, a partner
				// packet or the error callback.
				if (nextscene != null) {
					SceneManager.ChangeScene(nextscene);
				}
			}
		}

		private void Retry_PushEvent(object sender, ref UIPushEventArg arg) {
			if (arg.Type == PadPressType.Ok) {
				// Online, a healthy session tells the partner to retry, so both consoles replay
				// together. A broken session clears the active stage and returns to the title
				// instead.
				if (GameInfo.GameMode == GameMode.Network) {
					if (CheckError()) {
						SendRetry();
						nextscene = new PlayGameScene(SceneManager);
					} else {
						fade.FadeType = FadeType.FadeOut;
						GameInfo.ActiveStage = null;
						nextscene = new TitleScene(SceneManager);
					}
				} else {
					nextscene = new PlayGameScene(SceneManager);
				}
				fade.FadeType = FadeType.FadeOut;
				audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		private void NEW_PushEvent(object sender, ref UIPushEventArg arg) {
			if (arg.Type == PadPressType.Ok) {
				// Same pattern as Retry, but both consoles go to stage select.
				if (GameInfo.GameMode == GameMode.Network) {
					if (CheckError()) {
						SendSelect();
						nextscene = new StageSelectScene(SceneManager, true);
					} else {
						fade.FadeType = FadeType.FadeOut;
						GameInfo.ActiveStage = null;
						nextscene = new TitleScene(SceneManager);
					}
				} else {
					nextscene = new StageSelectScene(SceneManager, true);
				}
				fade.FadeType = FadeType.FadeOut;
				audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		private void QUIT_PushEvent(object sender, ref UIPushEventArg arg) {
			if (arg.Type == PadPressType.Ok) {
				// 切断　Titleへ
				if (network != null) {
					network.Disconnect();
				}
				fade.FadeType = FadeType.FadeOut;
				GameInfo.ActiveStage = null;
				nextscene = new TitleScene(SceneManager);
				audioManager.PlaySE("Common", "SE_00_Decide_re");
			}
		}

		private void Scene_ChangeFocusEvent(object sender, ref UIPushEventArg arg) {
			// カーソル位置変更
			audioManager.PlaySE("Common", "SE_02_Cursor");
		}

		private void Scene_TransFromCallBack(object sender, ref UIPushEventArg arg) {
			// ウィンドウ展開
			audioManager.PlaySE("Common", "SE_03_Open_re");
		}

		private void Scene_TransToCallBack(object sender, ref UIPushEventArg arg) {
			// ウィンドウ格納
			audioManager.PlaySE("Common", "SE_04_Close_re");
		}

		/// <summary>					   
		/// とりあえずそれぞれの場所を計算出来るまでカウントする。
		/// </summary>
		/// <param name="player">プレイヤー</param>
		private bool CountScore(int player, bool isskip) {
			// With skip on, 99999999 is added and then capped at the target, so one call fills one
			// row. Rows are tried in a fixed order, and the method returns false after any row it
			// changes: score, then (outside online play) two-, three- and four-chain and Max SS,
			// then percussion. It returns true only when every row already matches.
			double addscore = isskip ? 99999999 : 10;
			bool isNetwork = false;
			isNetwork = GameInfo.GameMode == GameMode.Network;
			if (ResultScreen.Adapters["scorecount" + player].Value
					< ScoreList[player - 1].Score) {
				ResultScreen.Adapters["scorecount" + player].Value += addscore;
				ResultScreen.Adapters["scorecount" + player].Value
					= (int)Math.Min(ResultScreen.Adapters["scorecount" + player].Value,
						ScoreList[player - 1].Score);
				return false;
			}

			if (!isNetwork && ResultScreen.Adapters["2chaincount" + player].Value
					< ScoreList[player - 1].TwoChainCount) {
				ResultScreen.Adapters["2chaincount" + player].Value += addscore;
				ResultScreen.Adapters["2chaincount" + player].Value
					= (int)Math.Min(ResultScreen.Adapters["2chaincount" + player].Value,
						ScoreList[player - 1].TwoChainCount);
				return false;
			}
			if (!isNetwork && ResultScreen.Adapters["3chaincount" + player].Value
					< ScoreList[player - 1].ThreeChainCount) {
				ResultScreen.Adapters["3chaincount" + player].Value += addscore;
				ResultScreen.Adapters["3chaincount" + player].Value
					= (int)Math.Min(ResultScreen.Adapters["3chaincount" + player].Value,
						ScoreList[player - 1].ThreeChainCount);
				return false;
			}
			if (!isNetwork && ResultScreen.Adapters["4chaincount" + player].Value
					< ScoreList[player - 1].FourChainCount) {
				ResultScreen.Adapters["4chaincount" + player].Value += addscore;
				ResultScreen.Adapters["4chaincount" + player].Value
					= (int)Math.Min(ResultScreen.Adapters["4chaincount" + player].Value,
						ScoreList[player - 1].FourChainCount);
				return false;
			}
			if (!isNetwork && ResultScreen.Adapters["maxsscount" + player].Value
					< ScoreList[player - 1].Max_SSCount) {
				ResultScreen.Adapters["maxsscount" + player].Value += addscore;
				ResultScreen.Adapters["maxsscount" + player].Value
					= (int)Math.Min(ResultScreen.Adapters["maxsscount" + player].Value,
						ScoreList[player - 1].Max_SSCount);
				return false;
			}
			if (ResultScreen.Adapters["percussioncount" + player].Value
					< ScoreList[player - 1].PerCussionScore) {
				ResultScreen.Adapters["percussioncount" + player].Value += addscore;
				ResultScreen.Adapters["percussioncount" + player].Value
					= (int)Math.Min(ResultScreen.Adapters["percussioncount" + player].Value,
						ScoreList[player - 1].PerCussionScore);
				return false;
			}

			// Online play reveals catch, time bonus and total for each player; other modes reveal
			// one time-bonus row, taken from player one's score, for every call.
			if (isNetwork) {
				if (ResultScreen.Adapters["catchsepcounter" + player].Value
						< ScoreList[player - 1].CatchSepCount) {
					ResultScreen.Adapters["catchsepcounter" + player].Value += addscore;
					ResultScreen.Adapters["catchsepcounter" + player].Value
						= (int)Math.Min(ResultScreen.Adapters["catchsepcounter" + player].Value,
							ScoreList[player - 1].CatchSepCount);
					return false;
				}

				if (ResultScreen.Adapters["timebonuscount" + player].Value
					< ScoreList[player - 1].TimeBonus) {
					ResultScreen.Adapters["timebonuscount" + player].Value += addscore;
					ResultScreen.Adapters["timebonuscount" + player].Value
						= (int)Math.Min(ResultScreen.Adapters["timebonuscount" + player].Value,
							ScoreList[player - 1].TimeBonus);
					return false;
				}

				if (ResultScreen.Adapters["totalscorecounter" + player].Value
						< ScoreList[player - 1].TotalScore) {
					ResultScreen.Adapters["totalscorecounter" + player].Value += addscore;
					ResultScreen.Adapters["totalscorecounter" + player].Value
						= (int)Math.Min(ResultScreen.Adapters["totalscorecounter" + player].Value,
							ScoreList[player - 1].TotalScore);
					return false;
				}
			} else {
				if (ResultScreen.Adapters["timebonuscount1"].Value
						< ScoreList[0].TimeBonus) {
					ResultScreen.Adapters["timebonuscount1"].Value += addscore;
					ResultScreen.Adapters["timebonuscount1"].Value
						= (int)Math.Min(ResultScreen.Adapters["timebonuscount1"].Value,
							ScoreList[0].TimeBonus);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 列挙型ResultStateのIntegerによる比較
		/// </summary>
		/// <param name="x">比較１</param>
		/// <param name="y">比較２</param>
		private int TCompare(ResultState x, ResultState y) {
			// Gives 0 for equal states and 1 otherwise; nothing here orders states, it only tells
			// whether two are the same.
			if (x == y) {
				return 0;
			} else {
				return 1;
			}
		}

		// ビジー状態時の通信切断エラー呼び出し　切断時のみ
		private void CallbackAlertMessageBox(IAsyncResult result) {
			// The box must be ended before the session is dropped and the scene switches to the
			// title. FadeLevel is set to 0 here along with the fade-out.
			Guide.EndShowMessageBox(result);
			if (network != null) {
				network.Disconnect();
			}

			nextscene = new TitleScene(SceneManager);
			fade.FadeType = FadeType.FadeOut;
			fade.FadeLevel = 0;
		}

		private SignedInGamer FindSignedInGamer(string gamertag) {
			// Matches by gamer tag among the profiles signed in on this console; null means the
			// gamer is remote.
			foreach (SignedInGamer curGamer in SignedInGamer.SignedInGamers) {
				if (curGamer.Gamertag == gamertag) {
					return curGamer;
				}
			}
			return null;
		}

		private void ReadPacket(LocalNetworkGamer gamer, GameTime gameTime) {
			// Drains every waiting packet; data sent by this console's own gamers is skipped.
			while (gamer.IsDataAvailable) {
				NetworkGamer sender;

				gamer.ReceiveData(reader, out sender);

				if (sender.IsLocal) {
					continue;
				}

				// A packet can hold several one-byte commands, and each is read in turn until the
				// reader is empty. A partner's retry or select request sets the same destination
				// locally and enters the Menu state, so both consoles leave together.
				while (reader.Position < reader.Length) {
					GamePacketType type = (GamePacketType)reader.ReadByte();
					switch (type) {
						case GamePacketType.RetryGame:
							fade.FadeType = FadeType.FadeOut;
							nextscene = new PlayGameScene(SceneManager);
							StateManager.ChangeState(ResultState.Menu, 0);
							break;
						case GamePacketType.GotoSelect:
							fade.FadeType = FadeType.FadeOut;
							nextscene = new StageSelectScene(SceneManager, true);
							StateManager.ChangeState(ResultState.Menu, 0);
							break;
						case GamePacketType.Discconect:
							break;
					}
				}
			}
		}

		private void SendRetry() {
			if (GameInfo.GameMode == GameMode.Network) {
				// Only the command byte is written to the session's shared PacketWriter; this
				// method does not send it.
				PacketWriter writer = network.PacketWriter;
				writer.Write((byte)GamePacketType.RetryGame);
			}
		}

		private void SendSelect() {
			if (GameInfo.GameMode == GameMode.Network) {
				PacketWriter writer = network.PacketWriter;
				writer.Write((byte)GamePacketType.GotoSelect);
			}
		}

		private string GetGamerTagString(string tagname) {
			// Tags are cut to their first 15 characters, so a 20-character tag keeps 15.
			if (tagname.Length < 15) {
				return tagname;
			} else {
				return tagname.Substring(0, 15);
			}
		}

		// エラー後に、back のみ判定の追加
		private bool CheckError() {
			// The session counts as broken when it reports an error or, while not disconnected,
			// has no remote gamers.
			if ((network.State == NetworkStateType.Error ||
				(network.State != NetworkStateType.Disconnect) &&
				 network.RemoteGamers.Count == 0)) {

				// Before the menu is up, a broken session returns false, which makes Update open
				// the error box. Once the menu is up, the cursor is forced onto quit, and after it
				// lands there Retry and New are disabled; the method then returns true.
				if (StateManager.State != ResultState.Menu) {
					return false;
				}
				if (ResultMenu2.Focus == ResultMenu2.Adapters["quit"]) {
					ResultMenu2.Adapters["Retry"].Enable = false;
					ResultMenu2.Adapters["New"].Enable = false;
				} else {
					ResultMenu2.ChangeFocus("quit", UINaviType.Overwrite);
				}
			}
			return true;
		}
	}
}
