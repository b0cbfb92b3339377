/*
 * Runs a credit stage as a drawable component. Initialize fetches the media player, audio, player
 * and game-info services and registers per-state callbacks on a StateComponent. LoadContent loads
 * the credit data and event list, builds the scene graph, the camera, a visualizer, the optional
 * cursors and players, and the song, then enters StartWait. Each Update applies due timed events,
 * then runs the state callbacks; in Enable the camera moves along Z at the current tempo while
 * per-track timers and volumes are kept. The stage ends when the song stops or passes the fade
 * time, and Reset stops the music first and must be called again once it has stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Globalization;

using Hound;
using Hound.Audio;
using Hound.Graphics;
using Hound.Input;
using Hound.Utility;
using Hound.Graphics.SceneGraph;

using Abi_2_Library;
using Abi_2_Library.Media;
using Abi_2_Library.Stage;
using Abi_2_Library.Credit;

using Abi_2.Utility;
using Abi_2.Player;
using Abi_2.PlayGame;
using Abi_2.Stage;

namespace Abi_2.Credit
{
	public class Stage: HierarchicalDrawableComponent
	{
		/// <summary>
		/// Filled from the game services in Initialize, which throws if the service is not
		/// registered.
		/// </summary>
		public Abi_2.Player.PlayerManager PlayerManager { get; set; }
		public Abi_2.PlayGame.GameInfoService GameInfoService { get; set; }

		/// <summary>
		/// Entries stay null unless StageData.UseController is set, and slot 1 is filled only in
		/// multiplayer mode.
		/// </summary>
		public GamePlayerInfo[] PlayerList { get { return playerlist; } }
		public AudioManager AudioManager { get { return audioManager; } }
		internal Abi_2_Library.Stage.StageData StageData { get; private set; }
		internal Abi_2_Library.Credit.CreditStageCommonData CommonData { get; private set; }
		internal Abi_2_Library.Credit.CreditStageEventList EventList { get; private set; }
		internal SpriteEffectManager SpriteEffectManager { get; private set; }

		private Hound.Audio.AudioManager audioManager;
		private ContentManager content;
		private SceneGraphManager SceneGraph;
		private StageDrawEvent DrawEvent;
		private SceneGraphCamera MainCamera;

        #region	アイドルポジション描写用
        // ビジュアライザ
        private Abi_2.Stage.Visualizer visualizer;

        // ビジュアライザを生成する時に使用するデリゲートのテーブル
        private Dictionary<string, Abi_2.Stage.Visualizer.CreateFunction> VisualizerTable = new Dictionary<string, Abi_2.Stage.Visualizer.CreateFunction>();

        // ビジュアライザのリスト
        private List<Abi_2.Stage.Visualizer.CreateFunction> VisualizeList = new List<Abi_2.Stage.Visualizer.CreateFunction>();

        // ビジュアライザのデータ
        private Abi_2_Library.Media.VisualizationData vdata = new Abi_2_Library.Media.VisualizationData();
        #endregion

        private WireFieldNode wirenode;
		private FieldBoneNode Fieldbone;
		private SepNode sepnode;
		private ScoreFieldNode2 scorenode;

		private CursorController Cursor;

		private StateComponent<StageState> StateManager;

		public Abi_2_Library.Media.MediaPlayer MediaPlayer { get; private set; }
		public StageState State { get; private set; }

		/// <summary>
		/// Filled in LoadContent under the same conditions as playerlist, one component per player.
		/// </summary>
		VibrationComponent[] vibration = new VibrationComponent[2];

		/// <summary>
		/// Index of the next entry in EventList.EventList; ParceEvent advances it and only Reset
		/// sets it back to 0.
		/// </summary>
		int eventcursor = 0;

		Hound.Graphics.MGF mgf;

		/// <summary>
		/// True while channel 0 is muted because a track became audible with OffMainPart set; it is
		/// cleared when tracks 0 to 2 have all faded to zero.
		/// </summary>
		bool isMain = false;

		/// <summary>
		/// Tempo that TempoChange events replace; UpdateEnable divides it by 60000 to get a rate
		/// per millisecond.
		/// </summary>
		private int FieldSpeed = 100; //初期値100
		/// <summary>
		/// Per-track level: 1.5 while the track is audible, then lowered by 0.01 each Enable frame
		/// down to 0, so a full fade takes 150 frames.
		/// </summary>
		private float[] trackvolume = new float[4];
		/// <summary>
		/// Milliseconds each track has stayed at zero volume, counted only after start and past 5
		/// seconds of play, and set back to 0 whenever the track's volume is above zero.
		/// </summary>
		private int[] trackSilenceTime = new int[4];
		public int MaxAdditionTime
		{
			get { return maxadditiontime; }
			set { maxadditiontime = value; }
		}
		/// <summary>
		/// Pausing from Enable pauses the media only while it is Playing; resuming from Pause
		/// resumes paused media, or goes back to StartWait if a start pause was recorded. In any
		/// other state the value is only stored in StartPause, and Update reads that value.
		/// </summary>
		public bool IsPause
		{
			get { return State == StageState.Pause; }
			set
			{
				if (State == StageState.Enable && (value == true))
				{
					if (MediaPlayer.State == MediaState.Playing)
					{
						this.State = StageState.Pause;
						MediaPlayer.Pause();
					}
					if (Cursor != null)
						Cursor.IsPause = value;
				}
				else if (State == StageState.Pause  && (value == false))
				{
					if (MediaPlayer.State == MediaState.Paused)
					{
						this.State = StageState.Enable;
						MediaPlayer.Resume();
					}
					else if (StartPause)
					{
						StartPause = false;
						this.State = StageState.StartWait;
					}
					if (Cursor != null)
						Cursor.IsPause = value;
				}
				else
				{
					// Outside Enable and Pause, for example during StartWait, this flag makes
					// Update skip base.Update, so only the scene graph and the visualizer keep
					// advancing.
					StartPause = value;
					if (Cursor != null)
						Cursor.IsPause = value;
				}
			}
		}

		public bool IsStart{get { return isStart; }}

		/// <summary>
		/// Milliseconds passed with StartWait to StateManager.ChangeState, both in LoadContent and
		/// in Reset.
		/// </summary>
		private const int StartWaitTime = 7000;
		/// <summary>
		/// Distance along Z that the camera eye stays behind its look-at point.
		/// </summary>
		public const float cameradistance = 5.0f;


		private bool isStart = false;
		/// <summary>
		/// Milliseconds added to each of tracks 0 to 2 on every Enable frame; LoadContent replaces
		/// this value with the figure for the stage's level.
		/// </summary>
		private int PhrasetoTime = 1000;
		/// <summary>
		/// Z position of the look-at point at load and after Reset; it comes from
		/// CommonData.StartOffset.
		/// </summary>
		float StartPosOffset = 3.0f;
		public const float FarPlaneDistance = 15.0f;
		private GamePlayerInfo[] playerlist = new GamePlayerInfo[2];

		/// <summary>
		/// Upper limit for each trackpower value; LoadContent replaces it with the figure for the
		/// stage's level.
		/// </summary>
		private int maxadditiontime = 30 * 1000; // 30秒

		public const float RangeOperation = 6;
		int StageNo;
		bool StartPause = false;


		/// <summary>
		/// Remaining audible time of each track in milliseconds; it is never negative after
		/// UpdateEnable has run.
		/// </summary>
		private int[] trackpower = new int[4];

		public int[] TrackPower { get { return trackpower; } }

		internal Matrix[] BoneMatrixList { get { return Fieldbone.BoneMatrixList; } }

		private Microsoft.Xna.Framework.Graphics.Texture2D LogoTex;

		/// <summary>
		/// The state stays Uninitialized until LoadContent switches it to StartWait.
		/// </summary>
		public Stage(Microsoft.Xna.Framework.Game game, Abi_2_Library.Stage.StageData data)
			: base(game)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			this.StageData = data;
			this.State = StageState.Uninitialized;
		}

		#region ゲームコンポーネントの実装
		/// <summary>
		/// The four services must be registered before this runs. No callback is registered for
		/// Pause or Exited, so those states do nothing in the state manager.
		/// </summary>
		public override void Initialize()
		{
			MediaPlayer = Game.Services.GetService(typeof(Abi_2_Library.Media.MediaPlayer)) as Abi_2_Library.Media.MediaPlayer;
			if (MediaPlayer == null)
				throw new InvalidOperationException("MediaPlayerがサービスに登録されていません。");

			audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
			if (audioManager == null) throw new Exception("オーディオマネージャが取得できませんでした。");

			PlayerManager = Game.Services.GetService(typeof(Abi_2.Player.PlayerManager)) as Abi_2.Player.PlayerManager;
			if (PlayerManager == null)
				throw new InvalidOperationException("PlayerManagerが見つかりません");

			GameInfoService = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;
			if (GameInfoService == null)
				throw new InvalidOperationException("GameInfoServiceが見つかりません");

			StateManager = new StateComponent<StageState>(Game);
			// TCompare returns 0 only for equal states, so the manager can tell whether states are
			// equal but cannot order them.
			StateManager.CompareFunc = TCompare;
			StateManager.AddStateFunction(StageState.StartWait, UpdateStartWait);
			StateManager.AddStateFunction(StageState.Enable, UpdateEnable);
			StateManager.AddStateFunction(StageState.Reset, UpdateReset);
			StateManager.AddStateFunction(StageState.GameOverWait, UpdateGameOverWait);
			StateManager.AddStateFunction(StageState.GameOver, UpdateGameOver);
			StateManager.AddStateFunction(StageState.ExitWait, UpdateExit);
			Components.Add(StateManager);

			SceneGraph = new SceneGraphManager(Game);

			base.Initialize();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
            // A private ContentManager lets UnloadContent release only this stage's assets, among
            // them the logo, CommonData and EventList.
            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;

            CommonData = content.Load<CreditStageCommonData>( "Credit/CreditData" );
            EventList = content.Load<CreditStageEventList>("Credit/" + StageData.PlacementData);

            #region クレジット用の調整
            // GameLevel indexes the per-level arrays, so it must be a valid index into
            // PhrasetoTime and MaxAddTime.
            PhrasetoTime = CommonData.PhrasetoTime[ StageData.GameLevel ];
			MaxAdditionTime = CommonData.MaxAddTime[StageData.GameLevel];
			StartPosOffset = CommonData.StartOffset;
			#endregion

			StageNo = GameInfoService.StageNo;

			mgf = new Hound.Graphics.MGF(Game);
			Components.Add(mgf);
			mgf.Components.Add(SceneGraph);

			DrawEvent = new StageDrawEvent(Game);
			SceneGraph.AddDrawEvent(DrawEvent);

			// The field bone is the only one of these nodes added to the scene graph directly; the
			// score, wire and sep nodes are added as its children.
			Fieldbone = new FieldBoneNode(SceneGraph, this);
			SceneGraph.AddNode(Fieldbone);

			scorenode = new ScoreFieldNode2(Game, SceneGraph, this);
			Fieldbone.AddChild(scorenode);

			wirenode = new WireFieldNode(SceneGraph, this);
			Fieldbone.AddChild(wirenode);

			sepnode = new SepNode(SceneGraph, this);
			Fieldbone.AddChild(sepnode);

			// Cursor and playerlist are created only when UseController is set. Reset and IsPause
			// check Cursor for null before using it.
			if (StageData.UseController)
			{
				Cursor = new CursorController(Game, this);
				sepnode.Controller = Cursor;
				Components.Add(Cursor);

				// Each GamePlayerInfo gives two cursors: player one fills controller slots 0 and
				// 1, and player two fills slots 2 and 3.
				playerlist[0] = new GamePlayerInfo(Game, PlayerManager.PlayerInfo[0], PlayerIndex.One);
				Cursor.SetControllerInfo(0, playerlist[0].Cursors[0]);
				Cursor.SetControllerInfo(1, playerlist[0].Cursors[1]);
				Components.Add(playerlist[0]);
				Components.Add(playerlist[0].Vibration = vibration[0] = new VibrationComponent(Game, PlayerManager.PlayerInfo[0].Index));

				if (GameInfoService.GameMode == GameMode.Multi)
				{
					playerlist[1] = new GamePlayerInfo(Game, PlayerManager.PlayerInfo[1], PlayerIndex.Two);
					Cursor.SetControllerInfo(2, playerlist[1].Cursors[0]);
					Cursor.SetControllerInfo(3, playerlist[1].Cursors[1]);
					Components.Add(playerlist[1]);
					Components.Add(playerlist[1].Vibration = vibration[1] = new VibrationComponent(Game, PlayerManager.PlayerInfo[1].Index));
				}
			}

			// カメラを作る
			MainCamera = new SceneGraphCamera(SceneGraph);
			MainCamera.AspectRatio = 1.0f;
			MainCamera.NearPlaneDistance = .005f;
			MainCamera.FarPlaneDistance = FarPlaneDistance;

			// カメラのコントローラを作る
			FieldCamNode dcam = new FieldCamNode(SceneGraph, this);
			dcam.Position = new Vector3(0, 0, -cameradistance);

            FieldCamNode lookat = new FieldCamNode( SceneGraph, this );
            MainCamera.Position = dcam;
			MainCamera.LookAt = lookat;

            #region クレジット用の調整
            // Places the look-at point at StartPosOffset and the eye cameradistance behind it.
            // With an offset of 3 the look-at point is at z=3 and the eye at z=-2.
            MainCamera.Position.Position = new Vector3(0, 0, StartPosOffset-cameradistance);
            MainCamera.LookAt.Position = new Vector3(0, 0, StartPosOffset);
			#endregion

			// Both nodes become children of the camera, and the eye is also made a child of the
			// look-at node.
			MainCamera.AddChild(MainCamera.LookAt);
			MainCamera.AddChild(MainCamera.Position);
			MainCamera.LookAt.AddChild(MainCamera.Position);

			SceneGraph.AddNode(MainCamera);
			SceneGraph.CurrentCamera = MainCamera;


			#region	[ビジュアライザ読みこみ]
			// ビジュアライザの読みこみ
			// スクリプト渡された名前と対応したビジュアライザを生成する。
			// 渡された名前が空の場合は、ビジュアライザが登録されているものからランダムに選択する。
			Abi_2.Stage.Visualizer.CreateFunction func;
			// An empty name picks at random, so AddVisualizer must have been called before
			// LoadContent; with an empty list Next(0) returns 0 and VisualizeList[0] throws.
			if( string.IsNullOrEmpty( StageData.Visualizer ) )
			{
				Random rand = new Random();
				int index = rand.Next( VisualizeList.Count );

				func = VisualizeList[ index ];
			}
			else
			{
				if( !VisualizerTable.TryGetValue( StageData.Visualizer, out func ) )
					throw new InvalidOperationException( "ビジュアライザ[" + StageData.Visualizer + "]の生成に失敗" );
			}
			visualizer = func( Game );
			// Colour bytes are scaled to the 0 to 1 range with alpha fixed at 1; for example,
			// (255, 128, 0) becomes (1, about 0.502, 0, 1).
			DrawEvent.WireColor = new Vector4( visualizer.WireColor.R / 255f, visualizer.WireColor.G / 255f, visualizer.WireColor.B / 255f, 1 );
			mgf.Components.Add( visualizer );
			#endregion


			SpriteEffectManager = new SpriteEffectManager(Game, this);
			SpriteEffectManager.Camera = MainCamera;
			mgf.Components.Add(SpriteEffectManager);

			// Japanese cultures load "logo/<TitleTex>_jp" and every other culture loads
			// "logo/<TitleTex>_en".
			string language = "en";
			CultureInfo c = CultureInfo.CurrentCulture;
			if ( c.TwoLetterISOLanguageName == "ja" )
			{
				language = "jp";
			}
			string path = "logo/" + StageData.TitleTex + "_" + language;
			LogoTex = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>( path );

			// Draw layering puts the visualizer background first, then the scene graph, then
			// sprite effects, with the cursors on top.
			mgf.DrawOrder = 0;
			visualizer.DrawOrder = 0;
			SceneGraph.DrawOrder = 1;
			SpriteEffectManager.DrawOrder = 2;
			if (Cursor != null)
			{
				Cursor.DrawOrder = 3;
			}

			#region クレジット用の調整
			// 再生する曲の設定
			ISong song;
			// The song is looked up by StageData.SongName in the collection grouped by Alphabet,
			// and a missing name throws before anything is played.
			Abi_2_Library.Media.SongCollection songs = MediaPlayer.FindSongs(FindTargetType.Alphabet);
			if ( !songs.TryGetValue( StageData.SongName, out song ) )
				throw new InvalidOperationException( "曲データが見つかりませんでした。" );
            #endregion
            MediaPlayer.Load(song);

			// The state manager and this class's own State field are separate, so both are set;
			// IsPause, Reset and callers read State.
			StateManager.ChangeState(StageState.StartWait, StartWaitTime);
			State = StageState.StartWait;

			base.LoadContent();
		}
		#endregion

		/// <summary>
		/// Reset works in two steps. While media is still running, the first call stops it, enters
		/// Reset and returns false. A call made once the media has stopped rebuilds the stage and
		/// returns true. A call made while still waiting in Reset for the stop returns false.
		/// </summary>
		public bool Reset()
		{

			if (MediaPlayer.State != MediaState.Stopped && State != StageState.Reset)
			{
				MediaPlayer.Stop();
				StateManager.ChangeState(StageState.Reset, 0);
				State = StageState.Reset;
				return false;
			}
			else if (MediaPlayer.State == MediaState.Stopped)
			{
				this.State = StageState.Reset;

				SpriteEffectManager.Visible = true;

				SceneGraph.Visible = true;

				Fieldbone.Reset();
				scorenode.Reset();
				sepnode.Reset();
				if (Cursor != null)
					Cursor.Reset();

				MainCamera.Position.Position = new Vector3(0, 0, StartPosOffset - cameradistance);
				MainCamera.LookAt.Position = new Vector3(0, 0, StartPosOffset);

				// New arrays are made here, so TrackPower returns the new array from now on.
				trackvolume = new float[4];
				trackpower = new int[4];
				trackSilenceTime = new int[4];

				eventcursor = 0;
				FieldSpeed = 100;
				IsGameClear = false;

				StateManager.ChangeState(StageState.StartWait, StartWaitTime);
				State = StageState.StartWait;

				isStart = false;

				return true;
			}

			return false;
		}

		protected override void UnloadContent()
		{
			// Playback is stopped before any component is torn down.
			AllStop();

			mgf.Components.Clear();
			Components.Clear();

			{
				#region シーングラフ内のオブジェクトを解放する順番が決まっている。お願いだから消さないで。
				if (LogoTex != null)
				{
					LogoTex.Dispose();
					LogoTex = null;
				}

				if (SceneGraph != null)
				{
					SceneGraph.Dispose();
					SceneGraph = null;
				}

				if (Fieldbone != null)
				{
					Fieldbone.Dispose();
					Fieldbone = null;
				}

				if (scorenode != null)
				{
					scorenode.Dispose();
					scorenode = null;
				}

				if (wirenode != null)
				{
					wirenode.Dispose();
					wirenode = null;
				}

				if (sepnode != null)
				{
					sepnode.Dispose();
					sepnode = null;
				}

				if (Cursor != null)
				{
					Cursor.Dispose();
					Cursor = null;
				}
				if (MainCamera != null)
				{
					MainCamera.LookAt.Dispose();
					MainCamera.LookAt = null;
					MainCamera.Position.Dispose();
					MainCamera.Position = null;

					MainCamera.Dispose();
					MainCamera = null;
				}
				#endregion

				if (DrawEvent != null)
				{
					DrawEvent.Dispose();
					DrawEvent = null;
				}

				if (SpriteEffectManager != null)
				{
					SpriteEffectManager.Dispose();
					SpriteEffectManager = null;
				}

				if (visualizer != null)
				{
					visualizer.Dispose();
					visualizer = null;
				}

				if (MainCamera != null)
				{
					MainCamera.Dispose();
					MainCamera = null;
				}
				if (content != null)
				{
                    // Unload releases every asset that this stage's ContentManager has loaded.
                    content.Unload();
					content.Dispose();
					content = null;
				}

			}

			base.UnloadContent();
		}

		public override void Update(GameTime gameTime)
		{
			audioManager.AllStop();

            // Copies the visualizer's level into the mgf component each frame.
            mgf.BoostLvel = visualizer.MgfLevel;

			#region ゲームロジックの更新
			// Game logic is frozen while the Guide overlay is visible, and that includes the error
			// box opened below. Its callback sets State to Error, so the box is not opened again.
			if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
			{
				if (MediaPlayer.IsError && State != StageState.Error)
				{
					GameInfoService GameInfoService = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;
					if (GameInfoService == null)
						throw new InvalidOperationException("GameInfoServiceが見つかりません");
					string Title = GameInfoService.TextList["error1"];
					string text = GameInfoService.TextList["error8"];
                    string[] buttons = new string[] { GameInfoService.TextList["error3"] };
					Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(Title, text, buttons, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, CallbackAlertMessageBox, null);
				}
				else
				{
					// Timed events are applied only when State is not Pause.
					if (!IsPause)
					{
						ParceEvent();
					}
				}
			}
			#endregion

			if (StartPause == false)
			{
				base.Update(gameTime);
			}
			else
			{
				//SceneGraphの更新
				SceneGraph.Update(gameTime);
				visualizer.Update(gameTime);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// Each frame starts by clearing the screen to a fixed colour.
			GraphicsDevice.Clear(new Color( 165, 235, 235,1));
            base.Draw(gameTime);
		}

		#region パフォーマンスに関する処理

		/// <summary>
		/// Runs once the StartWait delay has passed: it starts playback and switches to Enable. At
		/// level 1 it preloads the track timers from TrackOffseTime, using PhrasetoTime.Length as
		/// the bound, so TrackOffseTime and trackpower must be at least that long.
		/// </summary>
		private void UpdateStartWait(GameTime gameTime)
		{
			MediaPlayer.Play();
			StateManager.ChangeState(StageState.Enable, 0);
			State = StageState.Enable;

			#region クレジット用の調整
			if ( StageData.GameLevel == 1 )
			{ 
				for( int i = 0; i < CommonData.PhrasetoTime.Length; i++ )
				{
					trackpower[i] = CommonData.TrackOffseTime[i];
				}
            }
			#endregion
		}

		/// <summary>
		/// Nothing moves until playback has started. Example: with FieldSpeed 120, a 16 ms frame
		/// and a RingInterval of 2, dis = 16 × (120 / 60000) × 2 = 0.064 units along Z for both the
		/// eye and the look-at point.
		/// </summary>
		private void UpdateEnable(GameTime gameTime)
		{
			if (MediaPlayer.State == MediaState.Stopped && isStart == false)
				return;

			float speed = FieldSpeed / 60000f;

			float dis = (float)gameTime.ElapsedGameTime.Milliseconds * speed * StageData.FieldParameters.RingInterval;

			if (MediaPlayer.State != MediaState.Paused)
			{
				MediaPlayer.GetVisualizationData(vdata);
			    float pos = MainCamera.LookAt.Position.Z+dis;
                Fieldbone.VisualizationData = vdata;
			    MainCamera.LookAt.Position = new Vector3(0, 0, pos);
                MainCamera.Position.Position = new Vector3(0, 0, pos - cameradistance);

                #region クレジット用の調整
                // Track bookkeeping starts once the play position is past 2 ms.
                if (MediaPlayer.PlayPosition.TotalMilliseconds > 2)
			    {
                    if( isStart )
                    {
				        if (MediaPlayer.PlayPosition.TotalMilliseconds > 5000)
				        {
					        for (int i = 0; i < trackSilenceTime.Length; i++)
					        {
						        if (trackvolume[i] > 0)
						        {
							        trackSilenceTime[i] = 0;
						        }
						        else
						        {
							        trackSilenceTime[i] += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
						        }					    
					        }
				        }
                    }

					#region 時間を更新
					// Tracks 0 to 2 gain PhrasetoTime each frame up to the limit, and track 3 only
					// drains. With 1000 ms per frame, a 30000 ms limit and 16 ms frames, power
					// rises 984 per frame and then holds at 29984.
					for (uint i = 0; i < 3; i++)
					{
						trackpower[i] = Math.Min(MaxAdditionTime, trackpower[i] + PhrasetoTime);
					}
					#endregion
					#region	[BGMを消すぅ]
					// Channels 1 to 4 are set to zero here and again after this block, so each
					// Enable frame ends with them silent; trackvolume is computed separately.
					MediaPlayer.SetVolume(1, 0.0f);
                    MediaPlayer.SetVolume(2, 0.0f);
                    MediaPlayer.SetVolume(3, 0.0f);
                    MediaPlayer.SetVolume(4, 0.0f);
					#endregion

					for (uint i = 0; i < trackpower.Length; i++)
					{
						//トラックで、時間を減らす
						trackpower[i] -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
						// At level 0, a track marked in EasyAutoTrack stays at full level whatever
						// its timer holds; EasyAutoTrack needs an entry for each of the four
						// tracks.
						if (StageData.GameLevel == 0 && CommonData.EasyAutoTrack[i])
						{
							trackvolume[i] = 1.5f;
						}
						else if (trackpower[i] > 0)
						{
							#region [トラック可聴]
							trackvolume[i] = 1.5f;
							// The first track to become audible mutes channel 0 when OffMainPart
							// is set, and isMain stops the mute from being applied twice.
							if (!isMain && StageData.OffMainPart)
							{
								MediaPlayer.SetVolume(0, 0.0f);
								isMain = true;
							}
							#endregion
						}
						else
						{
							#region	[消失]
							trackvolume[i] -= 0.01f;
							if (trackvolume[i] < 0.0f)
							{
								trackvolume[i] = 0.0f;
							}
							#endregion
						}

						//トラックの時間（トラックパワー）をゼロに制限する
						if (trackpower[i] < 0)
						{
							trackpower[i] = 0;
						}

					}

					// Channel 0 comes back only after tracks 0 to 2 have all faded fully to zero.
					if ((isMain) &&
						(trackvolume[0] == 0) &&
						(trackvolume[1] == 0) &&
						(trackvolume[2] == 0))
					{
						MediaPlayer.SetVolume(0, 1.0f);
						isMain = false;
					}
				}
				#endregion
			}
			MediaPlayer.SetVolume(1, 0.0f);
            MediaPlayer.SetVolume(2, 0.0f);
            MediaPlayer.SetVolume(3, 0.0f);
            MediaPlayer.SetVolume(4, 0.0f);

			// isStart is set on the first frame of Playing. A later stop, outside Reset, counts as
			// clearing the stage.
			if (MediaPlayer.State == MediaState.Playing && isStart == false)
			{
				isStart = true;
			}
			else if (MediaPlayer.State == MediaState.Stopped && isStart == true && this.State != StageState.Reset)
			{
				IsGameClear = true;
				State = StageState.Exited;
			}

			#region チートなんだけど、このままリリースすると、コードに埋め込まれてるぜ！とか突っ込まれそうなので書き方変える
			// Once the play position passes the event list's FadeStartTime, the stage also counts
			// as cleared before the song ends.
			if (IsGameClear == false)
			{
				if (MediaPlayer.PlayPosition.TotalMilliseconds > EventList.FadeStartTime)
				{
					IsGameClear = true;
					State = StageState.Exited;
				}
			}
			#endregion
			#endregion
		}

		private void UpdatePause(GameTime gameTime)
		{ }


		private void UpdateReset(GameTime gameTime)
		{ }

		/// <summary>
		/// Schedules GameOver with a delay of 5000 passed to ChangeState.
		/// </summary>
		private void UpdateGameOverWait(GameTime gameTime)
		{
			StateManager.ChangeState(StageState.GameOver, 5000);
		}

		private void UpdateGameOver(GameTime gameTime)
		{
			IsGameClear = false;
			this.State = StageState.GameOver;
		}

		/// <summary>
		/// Stops playback and sets both this class's State and the state manager to Exited.
		/// </summary>
		private void UpdateExit(GameTime gameTime)
		{
			AllStop();
			this.State = StageState.Exited;
			StateManager.ChangeState(StageState.Exited, 0);
		}

		#region	[public]
		/// <summary>
		/// Must be called before LoadContent for the visualizer to be selectable. A duplicate name
		/// makes Dictionary.Add throw ArgumentException after the function has already been
		/// appended to VisualizeList.
		/// </summary>
		public void AddVisualizer( string name, Abi_2.Stage.Visualizer.CreateFunction func )
		{
			if( string.IsNullOrEmpty( name ) )
				throw new ArgumentNullException( "name" );
			if( func == null )
				throw new ArgumentNullException( "func" );

			VisualizeList.Add( func );
			VisualizerTable.Add( name, func );
		}
		#endregion


		#region SEPEvent
		public bool IsGameClear { get; private set; }
		#endregion

		void ParceEvent()
		{
			//パフォーマンス時間
			float playertime;
			// Event times are compared with the song position in milliseconds. With events at 0,
			// 500 and 3000 and a position of 1200, the first two are applied and eventcursor ends
			// at 2.
			playertime = (float)MediaPlayer.PlayPosition.TotalMilliseconds;

			// Events must be sorted by Time. The loop applies every event due by the current play
			// position and stops at the first future one. eventcursor is rewound only by
			// Reset.
			while (EventList != null && EventList.EventList.Length > eventcursor)
			{
				Abi_2_Library.Credit.CreditStageEvent data = EventList.EventList[eventcursor];

				if ( data.Time > playertime ) return;

				// Event types other than these two are still consumed, because the cursor advances
				// after the switch.
				switch ( data.Type )
				{
					case CreditStageEventType.TempoChange:
						Abi_2_Library.Credit.CreditStageEvent_Tempo bpm = (Abi_2_Library.Credit.CreditStageEvent_Tempo)data;
						FieldSpeed = bpm.Value;
						break;
					case CreditStageEventType.WireColor:
						Abi_2_Library.Credit.CreditStageEvent_WireColor wc = (Abi_2_Library.Credit.CreditStageEvent_WireColor)data;
						DrawEvent.WireColor = new Vector4( wc.Color.R / 255f, wc.Color.G / 255f, wc.Color.B / 255f, 1 );
                        break;
                    default:
                        break;
                }

                ++eventcursor;
			}
		}


		/// <summary>
		/// Gives 0 only for equal states and 1 otherwise, so the state manager can only test for
		/// equality.
		/// </summary>
		int TCompare(StageState x, StageState y)
		{
			if (x == y)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Calls Stop only when the media player is not already stopped.
		/// </summary>
		public void AllStop()
		{
			if (MediaPlayer.State != MediaState.Stopped)
			{
				MediaPlayer.Stop();
			}
		}

		/// <summary>
		/// The pressed button is ignored; closing the box always sets Error, which stops Update
		/// from opening another box.
		/// </summary>
		private void CallbackAlertMessageBox(IAsyncResult result)
		{
			int? ret = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
			this.State = StageState.Error;
		}


		/// <summary>
		/// Sets only this class's State to Exited and leaves the state manager in its current
		/// state.
		/// </summary>
		public void ExitStage()
		{
			AllStop();
			this.State = StageState.Exited;
		}
	}
}
