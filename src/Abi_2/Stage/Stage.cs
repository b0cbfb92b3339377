/*
 * Runs one play of a music stage. LoadContent builds the field scene, camera, visualizer, cursors,
 * players and gauges and loads the stage's song. Play is then driven by a state machine whose
 * StartWait, Enable, GameOverWait, GameOver and ExitWait handlers are registered in Initialize.
 * Each Enable update moves the camera down the field at the current tempo, matches SEP groups
 * against score panels, and turns cleared panels into per-track power that decays and sets each
 * music track's volume. Tracks left silent too long end the game, while playback reaching its end
 * records a clear and a time bonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Abi_2_Library.Media;

using Hound.Utility;
using Hound.Graphics;
using Hound.Graphics.SceneGraph;
using Hound.Graphics.Sprite;
using Hound.Audio;

using Abi_2_Library;
using Abi_2_Library.Stage;

using Abi_2.Player;
using Abi_2.Stage;


namespace Abi_2.Stage
{
	public class Stage : HierarchicalDrawableComponent
	{
		public PlayerManager PlayerManager { get;set; }
		public Abi_2.PlayGame.GameInfoService GameInfoService { get; set; }
		
		public GamePlayerInfo[] PlayerList
		{
			get { return playerlist; }
		}
		
		/// <summary>
		/// One vibration component per local player slot, created in LoadContent and also handed to
		/// the matching GamePlayerInfo; slot 1 stays null outside Multi mode.
		/// </summary>
		private Abi_2.Utility.VibrationComponent[] vibration = new Abi_2.Utility.VibrationComponent[2];
		
		/// <summary>
		/// オーディオマネージャを取得
		/// </summary>
		public AudioManager AudioManager
		{
			get { return audioManager; }
		}

		/// <summary>
		/// Visualizer creators registered through AddVisualizer. The table serves stages that name
		/// a visualizer, and the list order is what RandomStage's index refers to.
		/// </summary>
		Dictionary<string, Visualizer.CreateFunction> VisualizerTable = new Dictionary<string, Visualizer.CreateFunction>();
		List<Visualizer.CreateFunction> VisualizeList = new List<Visualizer.CreateFunction>();

		internal StageData StageData { get; private set; }
		internal StageCommonData CommonData { get; private set; }

		internal StageEventList EventList { get; private set; }

		internal SpriteEffectManager SpriteEffectManager { get; private set; }

		/// <summary>
		/// Reused on every Enable update to receive the player's visualization data, which is then
		/// handed to the field bone node.
		/// </summary>
		Abi_2_Library.Media.VisualizationData vdata = new Abi_2_Library.Media.VisualizationData();

		/// <summary>
		/// メディアプレーヤ取得する。
		/// </summary>
		public MediaPlayer MediaPlayer
		{
			get;
			private set;
		}

		public StageState State
		{
			get;
			private set;
		}

		/// <summary>
		/// Tempo for the camera's run down the field; Tempo events replace it, and UpdateEnable
		/// divides it by 60000 to get rings per millisecond.
		/// </summary>
		int FieldSpeed = 100;

		/// <summary>
		/// Both arrays are indexed by track 0..3. trackvolume is subtracted from each channel's
		/// full volume, and trackSilenceTime counts milliseconds since that track's volume was last
		/// above zero. Reset replaces both arrays.
		/// </summary>
		float[] trackvolume = new float[4];
		int[] trackSilenceTime = new int[4];

		/// <summary>
		/// Milliseconds of track power granted per unit of group score; LoadContent replaces this
		/// default with CommonData's value for the game level.
		/// </summary>
		int PhrasetoTime = 1000;
		public int TimeBonus { get; private set; }
		public bool IsNotInterrupted { get; private set; }

		public int MaxAdditionTime
		{
			get {return maxadditiontime;}
			set { maxadditiontime = value;}
		}

		int maxadditiontime = 30000;

		/// <summary>
		/// Z where the camera's look-at point starts; the camera position is placed 5 units behind
		/// it.
		/// </summary>
		float StartPosOffset = 3;

		/// <summary>
		/// Setting true in Enable enters Pause and pauses media only if the player is actually
		/// playing. Setting false from Pause resumes paused media, or, if media isn't paused and
		/// StartPause is set, clears it and moves to StartWait. In any other state only StartPause
		/// changes, and Update then runs a reduced update. The cursor's pause flag follows the
		/// value in every branch.
		/// </summary>
		public bool IsPause
		{
			get
			{
				return State == StageState.Pause;
			}


			set
			{
				if (this.State == StageState.Enable && value)
				{
					if (MediaPlayer.State == MediaState.Playing)
					{
						this.State = StageState.Pause;
						MediaPlayer.Pause();
					}
					if (Cursor != null) Cursor.IsPause = value;
				}
				else if (this.State == StageState.Pause && value == false)
				{
					if (MediaPlayer.State == MediaState.Paused)
					{
						this.State = StageState.Enable;
						MediaPlayer.Resume();
					}
					else if (StartPause == true)
					{
						StartPause = false;
						State = StageState.StartWait;
					}

					if (Cursor != null) Cursor.IsPause = value;
				}
				else
				{
					StartPause = value;
					if (Cursor != null) Cursor.IsPause = value;
				}

			}
		}

		//出現したかどうか（ポーズ時に変わる）
		private bool isStart = false;
		public bool IsStart
		{
			get { return isStart; }
		}


		/// <summary>
		/// Shared by RandomStage and UseYellowItem.
		/// </summary>
		System.Random rand = new System.Random();

		public StageNetworkManager Network
		{
			get { return network; }
		}

		internal Matrix[] BoneMatrixList
		{
			get { return Fieldbone.BoneMatrixList;}
		}


		/// <summary>
		/// One player's share of a track's gauge: who earned it and how many milliseconds of it
		/// remain.
		/// </summary>
		public struct TrackGaugeInfo
		{
			public GamePlayerInfo Player;
			public int Time;

			public TrackGaugeInfo(GamePlayerInfo p, int t)
			{
				Player = p;
				Time = t;
			}
		}

		/// <summary>
		/// Used for tracks 0..2 in Multi mode. Each stack holds contributions pushed by
		/// PushTrackStack, and ActivePlayerTrack is the entry counting down now. Because it is a
		/// stack, the latest contribution is popped next when the active one runs out.
		/// </summary>
		Stack<TrackGaugeInfo>[] TrackStack = new Stack<TrackGaugeInfo>[3];
		TrackGaugeInfo[] ActivePlayerTrack = new TrackGaugeInfo[3];

		/// <summary>
		/// Slot 0 is the local player. Slot 1 is the second local player in Multi, a placeholder
		/// partner with no PlayerInfo in Network, and null otherwise.
		/// </summary>
		GamePlayerInfo[] playerlist = new GamePlayerInfo[2];
		
		//トラックパワー
		int[] trackpower = new int[4];
		/// <summary>
		/// Remaining power in milliseconds for tracks 0..3, lowered by elapsed time on each Enable
		/// update and clamped to 0. Reset swaps in a new array, so callers should read the property
		/// again rather than keep the old array.
		/// </summary>
		public int[] TrackPower
		{
			get { return trackpower; }
		}


		public bool IsGameClear
		{
			get;
			private set;
		}

		/// <summary>
		/// True when tracks 0, 1 and 2 have all been silent longer than the game-over limit minus
		/// 10000 ms. With a limit of 30000 and offset 0, the warning starts after 20000 ms of
		/// silence; a sum under 10000 clamps to 0. Free and Network modes never warn.
		/// </summary>
		public bool IsGameOverWarning
		{
			get
			{
				if (GameInfoService.GameMode != PlayGame.GameMode.Free)
				{
					if (GameInfoService.GameMode != Abi_2.PlayGame.GameMode.Network)
					{
						int NonScoreTime = CommonData.GameOverRimit[StageNo];
						NonScoreTime += CommonData.GameOverRimitOffset[StageData.GameLevel];
						NonScoreTime -= 10000;
						NonScoreTime = Math.Max(0, NonScoreTime);

						if (trackSilenceTime[0] > NonScoreTime && trackSilenceTime[1] > NonScoreTime && trackSilenceTime[2] > NonScoreTime)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Only stores the data and scene; services and child components are created later in
		/// Initialize and LoadContent.
		/// </summary>
		public Stage(Microsoft.Xna.Framework.Game game, StageData data, PlayGame.PlayGameScene gamescene)
			:base(game)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			this.gamescene = gamescene;
			StageData = data;

			State = StageState.Uninitialized;
		}

		/// <summary>
		/// Fetches the four required services and throws if any is missing. It creates the network
		/// manager only in Network mode and registers one handler per state with the state manager.
		/// No handler is registered for Pause, so nothing runs through the manager in that state.
		/// </summary>
		public override void Initialize()
		{
			MediaPlayer = Game.Services.GetService(typeof(MediaPlayer)) as MediaPlayer;
			if (MediaPlayer == null)
			{
				throw new InvalidOperationException("MediaPlayerがサービスに登録されていません。");
			}

			audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
			if (audioManager == null)
			{
				throw new Exception("オーディオマネージャが取得できませんでした。");
			}
			
			PlayerManager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
			if (PlayerManager == null)
			{
				throw new InvalidOperationException("PlayerManagerが見つかりません");
			}

			GameInfoService = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;
			if (GameInfoService == null)
			{
				throw new InvalidOperationException("GameInfoServiceが見つかりません");
			}


			if (GameInfoService.GameMode == PlayGame.GameMode.Network)
			{
				network = new StageNetworkManager(Game, gamescene);
				Components.Add(network);
			}

			StateManager = new StateComponent<StageState>(Game);
			StateManager.CompareFunc = TCompare;
			StateManager.AddStateFunction(StageState.StartWait, new StateUpdateFunction(UpdateStartWait));
			StateManager.AddStateFunction(StageState.Enable, new StateUpdateFunction(UpdateEnable));
			StateManager.AddStateFunction(StageState.Reset, new StateUpdateFunction(UpdateReset));
			StateManager.AddStateFunction(StageState.GameOverWait, new StateUpdateFunction(UpdateGameOverWait));
			StateManager.AddStateFunction(StageState.GameOver, new StateUpdateFunction(UpdateGameOver));
			StateManager.AddStateFunction(StageState.ExitWait, new StateUpdateFunction(UpdateExit));
			Components.Add(StateManager);

			SceneGraph = new SceneGraphManager(Game);

			// The 100 is only an initial capacity; the stacks grow past it.
			for (int i = 0; i < TrackStack.Length; i++)
			{
				TrackStack[i] = new Stack<TrackGaugeInfo>(100);
				ActivePlayerTrack[i] = new TrackGaugeInfo();
			}

			base.Initialize();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			// A stage-owned ContentManager on the game's root directory, so UnloadContent can
			// unload the stage's assets apart from the game's own content.
			content = new ContentManager(Game.Services);
			content.RootDirectory = Game.Content.RootDirectory;

			CommonData = content.Load<StageCommonData>("Stage/Stage_Data");
			EventList = content.Load<StageEventList>("Stage/" + StageData.PlacementData);

			// GameLevel indexes the per-level tables in CommonData, so it must lie within their
			// bounds.
			PhrasetoTime = CommonData.PhrasetoTime[StageData.GameLevel];

			MaxAdditionTime = CommonData.MaxAddTime[StageData.GameLevel];
			StartPosOffset = CommonData.StartOffset;

			StageNo = GameInfoService.StageNo;


			mgf = new MGF(Game);
			Components.Add(mgf);
			mgf.Components.Add(SceneGraph);

			DrawEvent = new StageDrawEvent(Game);
			SceneGraph.AddDrawEvent(DrawEvent);
			
			// The field bone node is added to the scene graph directly, and the score, wire and
			// SEP nodes are added as its children.
			Fieldbone = new FieldBoneNode(SceneGraph, this);
			SceneGraph.AddNode(Fieldbone);

			scorenode = new ScoreFieldNode2(SceneGraph, this);
			Fieldbone.AddChild(scorenode);

			wirenode = new WireFieldNode(SceneGraph, this); ;
			Fieldbone.AddChild(wirenode);

			sepnode = new SepNode(SceneGraph, this);
			Fieldbone.AddChild(sepnode);

			// Cursor slots 0 and 1 take player one's two cursors, and slots 2 and 3 take player
			// two's in Multi. The Network partner is created with no PlayerInfo and gets no cursor
			// or vibration.
			if (StageData.UseController == true)
			{
				Cursor = new CursorController(Game, this);
				sepnode.Controller = Cursor;
				Components.Add(Cursor);


				playerlist[0] = new GamePlayerInfo(Game, PlayerManager.PlayerInfo[0], PlayerIndex.One, this);
				Cursor.SetControllerInfo(0, playerlist[0].Cursors[0]);
				Cursor.SetControllerInfo(1, playerlist[0].Cursors[1]);
				Components.Add(playerlist[0]);
				Components.Add(playerlist[0].Vibration = vibration[0] = new Abi_2.Utility.VibrationComponent(Game, PlayerManager.PlayerInfo[0].Index));
				
				if (GameInfoService.GameMode == Abi_2.PlayGame.GameMode.Multi)
				{
					playerlist[1] = new GamePlayerInfo(Game, PlayerManager.PlayerInfo[1], PlayerIndex.Two, this);
					Cursor.SetControllerInfo(2, playerlist[1].Cursors[0]);
					Cursor.SetControllerInfo(3, playerlist[1].Cursors[1]);
					Components.Add(playerlist[1]);
					Components.Add(playerlist[1].Vibration = vibration[1] = new Abi_2.Utility.VibrationComponent(Game, PlayerManager.PlayerInfo[1].Index));
				}

				//共通情報に適用（暫定的）
				if (GameInfoService.GameMode == Abi_2.PlayGame.GameMode.Network)
				{
					//暫定的
					playerlist[1] = new GamePlayerInfo(Game, null, PlayerIndex.Two, this);
					Components.Add(playerlist[1]);
				}
			}



			MainCamera = new SceneGraphCamera(SceneGraph);
			MainCamera.AspectRatio = 1;

			MainCamera.NearPlaneDistance = 0.005f;
			MainCamera.FarPlaneDistance = FarPlaneDistance;

			FieldCamNode posnode = new FieldCamNode(SceneGraph, this);
			posnode.Position = new Vector3(0, 0, -5);

			FieldCamNode livenode = new FieldCamNode(SceneGraph, this);

			// The look-at node starts at StartPosOffset and the position node 5 units behind it on
			// Z; UpdateEnable and Reset keep that 5-unit gap while moving the pair.
			MainCamera.Position = posnode;
			MainCamera.LookAt = livenode;
			MainCamera.Position.Position = new Vector3(0, 0, StartPosOffset- 5);
			MainCamera.LookAt.Position = new Vector3(0, 0, StartPosOffset);
			
			MainCamera.AddChild(MainCamera.LookAt);
			MainCamera.AddChild(MainCamera.Position);

			MainCamera.LookAt.AddChild(MainCamera.Position);

			SceneGraph.AddNode(MainCamera);
			SceneGraph.CurrentCamera = MainCamera;



			// With no visualizer named, RandomStage chooses an index into VisualizeList; a named
			// visualizer must already be registered, or loading throws.
			Visualizer.CreateFunction create;
			
			//ステージ設定にVisualizerの指定がなければメッシュランダム
			if (string.IsNullOrEmpty(StageData.Visualizer))
			{
				int VisID;

				//ここでランダム再生回数を制限するWindssetをかける
				VisID = RandomStage();



				create = VisualizeList[VisID];

			}
			else
			{

				if (!VisualizerTable.TryGetValue(StageData.Visualizer, out create))
				{
					throw new InvalidOperationException("ビジュアライザ[" + StageData.Visualizer + "]の生成に失敗");
				}
			}

			visualizer = create(Game);
			// The visualizer's wire color is converted from 0..255 bytes to 0..1 floats; WireColor
			// events later overwrite it the same way.
			DrawEvent.WireColor = new Vector4((float)visualizer.WireColor.R / 255,
											  (float)visualizer.WireColor.G / 255,
											  (float)visualizer.WireColor.B / 255,1) ;
			mgf.Components.Add(visualizer);

			SpriteEffectManager = new SpriteEffectManager(Game, this);
			SpriteEffectManager.Camera = MainCamera;
			mgf.Components.Add(SpriteEffectManager);

			SpriteManager = new SpriteManager(Game);
			Components.Add(SpriteManager);

			Layer layer;

			layer = new Layer();
			SpriteManager.AddLayer(layer);

			SpriteEffectData = content.Load<SpriteSceneData>("UI/GameUIScene");
			layer.Sprite = SpriteEffectData.NodeList[0];

			//ロゴを読み込む
			string cname = "en";
			CultureInfo culture = CultureInfo.CurrentCulture;
			if (culture.TwoLetterISOLanguageName == "ja")
			{
				cname = "jp";
			}
			string taxname = "logo/" + StageData.TitleTex + "_" + cname;
			LogoTex = content.Load<Texture2D>(taxname);
			ImageNode image;
			image = layer.Sprite.FindNode("Titlelogo") as ImageNode;
			if (image != null)
			{
				image.Parts = null;
				image.Texture = LogoTex;
				image.SourceRectangle = new Rectangle(0, 0, LogoTex.Width, LogoTex.Height);
				image.Origin = new Vector2(LogoTex.Width/2, LogoTex.Height/2);
			}



			// Layers the scene back to front: mgf and visualizer at 0, scene graph 1, sprite
			// effects 2, cursor 3, UI sprites 4 and the mode's gauge 5.
			mgf.DrawOrder = 0;
			visualizer.DrawOrder = 0;
			SceneGraph.DrawOrder = 1;
			this.SpriteEffectManager.DrawOrder = 2;
			if (Cursor != null) Cursor.DrawOrder = 3;
			SpriteManager.DrawOrder = 4;

			// Exactly one gauge is created: MultiGauge for Multi, netGauge for Network and
			// SingleGauge for every other mode. Only that field is non-null.
			if (GameInfoService.GameMode == PlayGame.GameMode.Multi)
			{
				MultiGauge = new MultiGaugeComponent(Game, this);
				Components.Add(MultiGauge);
				MultiGauge.DrawOrder = 5;
			}
			else if (GameInfoService.GameMode == PlayGame.GameMode.Network)
			{
				netGauge = new NetworkGaugeComponent(Game, this);
				Components.Add(netGauge);
				netGauge.DrawOrder = 5;
			}
			else
			{
				SingleGauge = new GaugeComponent(Game, this);
				Components.Add(SingleGauge);
				SingleGauge.DrawOrder = 5;
			}

			ISong song;
			SongCollection songs = MediaPlayer.FindSongs(FindTargetType.Default);

			// The song is looked up by the stage's song name, and loading fails if it isn't found.
			if (!songs.TryGetValue(StageData.SongName, out song))
			{
				throw new InvalidOperationException("曲データが見つかりませんでした。");
			}
			
			MediaPlayer.Load(song);
			// Both the state manager and State are set: handlers run from the manager, while State
			// is what IsPause, Reset and outside readers see.
			StateManager.ChangeState(StageState.StartWait, StartWaitTime);
			State = StageState.StartWait;

			
			base.LoadContent();
		}

		/// <summary>
		/// Works in two calls. While media is still running, it stops it, enters Reset and returns
		/// false. Once media reports Stopped, it resets stacks, players, nodes, gauges, camera,
		/// track arrays and the event cursor, starts StartWait again and returns true. A call made
		/// in Reset before media has stopped returns false and changes nothing, so callers repeat
		/// until true.
		/// </summary>
		public bool Reset()
		{
			if (MediaPlayer.State != MediaState.Stopped && this.State != StageState.Reset)
			{
				MediaPlayer.Stop();
				StateManager.ChangeState(StageState.Reset, 0);
				State = StageState.Reset;
				return false;
			}
			else if (MediaPlayer.State == MediaState.Stopped)
			{
				State = StageState.Reset;

				for (int i = 0; i < TrackStack.Length; i++)
				{
					TrackStack[i].Clear();
				}

				for (int i = 0; i < playerlist.Length; i++)
				{
					if (playerlist[i] != null)
					{
						playerlist[i].Reset();
					}
				}

				SpriteEffectManager.Visible = true;
				SceneGraph.Visible = true;

				Fieldbone.Reset();
				scorenode.Reset();
				sepnode.Reset();
				if (Cursor != null) Cursor.Reset();
				if (netGauge != null)
				{
					netGauge.Visible = true;
					netGauge.Reset();
				}
				if (MultiGauge != null)
				{
					MultiGauge.Visible = true;
					MultiGauge.Reset();
				}
				if (SingleGauge != null)
				{
					SingleGauge.Visible = true;
					SingleGauge.Reset();
				}
				MainCamera.Position.Position = new Vector3(0, 0, StartPosOffset - 5);
				MainCamera.LookAt.Position = new Vector3(0, 0, StartPosOffset);

				trackvolume = new float[4];
				trackpower = new int[4];
				trackSilenceTime = new int[4];

				for (int i = 0; i < ActivePlayerTrack.Length; i++)
				{
					ActivePlayerTrack[i] = new TrackGaugeInfo();
				}

				// Restores the opening UI sprite scene, which CheckSilence replaces with the
				// game-over one.
				SpriteManager.Layers[0].Sprite = SpriteEffectData.NodeList[0];
				SpriteEffectData.NodeList[0].Reset();
				// Re-enters StartWait with StartWaitTime, the same entry LoadContent uses.
				StateManager.ChangeState(StageState.Reset, 0);
				StateManager.ChangeState(StageState.StartWait, StartWaitTime);
				State = StageState.StartWait;

				isStart = false;
				eventcursor = 0;

				return true;
			}

			return false;
		}

		protected override void UnloadContent()
		{
			// Stops playback, empties both component lists, then disposes and nulls each part the
			// stage created. The content manager is unloaded last.
			AllStop();

			mgf.Components.Clear();
			
			Components.Clear();

			if (network != null)
			{
				network.Dispose();
				network = null;
			}

			if (netGauge != null)
			{
				netGauge.Dispose();
				netGauge = null;
			}

			if (MultiGauge != null)
			{
				MultiGauge.Dispose();
				MultiGauge = null;
			}
			if (SingleGauge != null)
			{
				SingleGauge.Dispose();
				SingleGauge = null;
			}
			if (LogoTex != null)
			{
				LogoTex.Dispose();
				LogoTex = null;
			}

			if (SpriteManager != null)
			{
				SpriteManager.Dispose();
				SpriteManager = null;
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
			if (this.MainCamera != null)
			{
				// The camera's look-at and position nodes are disposed before the camera itself.
				this.MainCamera.LookAt.Dispose();
				this.MainCamera.LookAt = null;
				this.MainCamera.Position.Dispose();
				this.MainCamera.Position = null;

				this.MainCamera.Dispose();
				this.MainCamera = null;
			}

			if (this.DrawEvent != null)
			{
				this.DrawEvent.Dispose();
				this.DrawEvent = null;
			}

			if (this.SpriteEffectManager != null)
			{
				this.SpriteEffectManager.Dispose();
				this.SpriteEffectManager = null;
			}

			if (visualizer != null)
			{
				visualizer.Dispose();
				visualizer = null;
			}

			if (this.MainCamera != null)
			{
				this.MainCamera.Dispose();
				this.MainCamera = null;
			}

			if (this.content != null)
			{
				content.Unload();
				content.Dispose();
				content = null;
			}
			
			base.UnloadContent();
		}

		public override void Update(GameTime gameTime)
		{
			// Copied every frame, in every state.
			mgf.BoostLvel = visualizer.MgfLevel;

			if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
			{
				// When the guide isn't shown, a media error opens a message box whose callback
				// sets Error. Guide.IsVisible is true while the box is up, so it isn't reopened
				// each frame.
				if (MediaPlayer.IsError == true && State != StageState.Error)
				{
					Abi_2.PlayGame.GameInfoService gameinfo = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;
					if (gameinfo == null)
					{
						throw new InvalidOperationException("GameInfoServiceが見つかりません");
					}

					string message1 = gameinfo.TextList["error1"];
					string message2 = gameinfo.TextList["error8"];
					string message3 = gameinfo.TextList["error3"];
					string[] buttons = { message3 };

					Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(message1, message2, buttons, 0,
								Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, new AsyncCallback(CallbackAlertMessageBox), null);
				}
				else
				{
					// Timed stage events are read only while not paused.
					if (IsPause == false)
					{
						ParceEvent();
					}
				}
			}

			// With StartPause set, base.Update is skipped, and only the scene graph, visualizer
			// and network are updated directly.
			if (StartPause == true)
			{
				this.SceneGraph.Update(gameTime);
				this.visualizer.Update(gameTime);
				if (this.network != null)
				{
					network.Update(gameTime);
				}
			}
			else
			{
				base.Update(gameTime);
			}
		}
		
		public override void Draw(GameTime gameTime)
		{
			// Clears to a fixed color before the child components draw.
			GraphicsDevice.Clear(new Microsoft.Xna.Framework.Graphics.Color(165, 235, 235, 1));
			
			base.Draw(gameTime);
		}
		

#region StateMethod

		/// <summary>
		/// In network play setting IsReady only sends this side's ready; reading it is true once
		/// the partner's has arrived, so the start waits for both. On level 1, local multiplayer
		/// seeds tracks 0 and 1 through the player stacks so the ownership sums include them.
		/// </summary>
		private void UpdateStartWait(GameTime gameTime)
		{
			if (Network != null)
			{
				Network.IsReady = true;
			}
			if ((Network != null && Network.IsReady == true)
				|| this.GameInfoService.GameMode != PlayGame.GameMode.Network)
			{
				MediaPlayer.Play();
				StateManager.ChangeState(StageState.Enable, 0);
				State = StageState.Enable;

				IsNotInterrupted = true;

				if (StageData.GameLevel == 1)
				{
					if (GameInfoService.GameMode == PlayGame.GameMode.Multi)
					{
						trackpower[0] = CommonData.TrackOffseTime[1];
						trackpower[1] = CommonData.TrackOffseTime[1];

						TrackStack[0].Push(new TrackGaugeInfo(playerlist[0], CommonData.TrackOffseTime[1]));
						TrackStack[1].Push(new TrackGaugeInfo(playerlist[1], CommonData.TrackOffseTime[1]));
					}
					else
					{
						for (int i = 0; i < CommonData.PhrasetoTime.Length; i++)
						{
							trackpower[i] = CommonData.TrackOffseTime[i];
							if (GameInfoService.GameMode == PlayGame.GameMode.Network)
							{
								playerlist[1].TrackPower[i] = CommonData.TrackOffseTime[i];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs every update in Enable while media is not stopped, or after play has started. It
		/// moves the camera, keeps silence timers and channel volumes, recomputes player gauges,
		/// decays track power, runs hit detection and detects the end of playback.
		/// </summary>
		void UpdateEnable(GameTime gameTime)
		{
			//本体を出現させる
			if (MediaPlayer.State != MediaState.Stopped || isStart == true)
			{
				// Camera step = elapsed ms × FieldSpeed / 60000 × RingInterval. At FieldSpeed 100,
				// 600 ms moves one RingInterval, so a 16 ms frame moves about 0.027 of one.
				float prog = ((float)FieldSpeed / 60000.0f);

				float progress, look;
				progress = gameTime.ElapsedGameTime.Milliseconds * prog * StageData.FieldParameters.RingInterval;
				if (MediaPlayer.State != MediaState.Paused)
				{

					if (SpriteManager.Layers[0].Sprite != null)
					{
						// The opening UI sprite is dropped once its time passes 10000.
						if (SpriteManager.Layers[0].Sprite.Time > 10000)
						{
							SpriteManager.Layers[0].Sprite = null;
						}
					}

					MediaPlayer.GetVisualizationData(vdata);

					look = MainCamera.LookAt.Position.Z + progress;

					Fieldbone.VisualizationData = vdata;


					MainCamera.LookAt.Position = new Vector3(0, 0, look);
					MainCamera.Position.Position = new Vector3(0, 0, look - 5);

					// Volumes and gauges start once playback passes 2 ms; silence timing also
					// waits for 5000 ms and isStart.
					if (MediaPlayer.PlayPosition.TotalMilliseconds > 2)
					{
						if (isStart == true)
						{

							if (MediaPlayer.PlayPosition.TotalMilliseconds > 5000)
							{
								for (int i = 0; i < trackSilenceTime.Length; i++)
								{
									// A track counts as silent only while its volume is 0, which
									// is 150 updates after its power runs out (1.5 falling by 0.01
									// per update).
									if (trackvolume[i] > 0)
									{
										trackSilenceTime[i] = 0;
									}
									else
									{
										trackSilenceTime[i] += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
									}

								}

								CheckSilence();
							}


						}

						// Channel 0 is the main part. Channels 1..4 take tracks 0, 2, 1 and 3 in
						// that order, each at 1 minus the track's volume.
						MediaPlayer.SetVolume(1, 1.0f - trackvolume[0]);
						MediaPlayer.SetVolume(2, 1.0f - trackvolume[2]);
						MediaPlayer.SetVolume(3, 1.0f - trackvolume[1]);
						MediaPlayer.SetVolume(4, 1.0f - trackvolume[3]);


						//プレイヤー別ゲージを算出する
						if (GameInfoService.GameMode == PlayGame.GameMode.Multi)
						{
							//現在のゲージパワーを減らす
							for (int i = 0; i < ActivePlayerTrack.Length; i++)
							{
								// If an active entry is used up and the stack is empty, the entry
								// stays and its time keeps falling; the Time > 0 test below then
								// ignores it.
								ActivePlayerTrack[i].Time -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
								if (ActivePlayerTrack[i].Time <= 0 && TrackStack[i].Count > 0)
								{
									ActivePlayerTrack[i] = TrackStack[i].Pop();
								}

							}
							
							//計算する
							for (int i = 0; i < playerlist.Length; i++)
							{
								// A player's gauge for a track is the active entry's remaining
								// time, if it is theirs, plus all their entries still stacked.
								// Active player one 1200 with stacked player one 3000 and player
								// two 2000 gives 4200 and 2000.
								for (int j = 0; j < ActivePlayerTrack.Length; j++)
								{
									playerlist[i].TrackPower[j] = 0;
									if (ActivePlayerTrack[j].Player == playerlist[i] && ActivePlayerTrack[j].Time > 0)
									{
										playerlist[i].TrackPower[j] += ActivePlayerTrack[j].Time;
									}
									foreach (TrackGaugeInfo info in TrackStack[j])
									{
										if (info.Player == playerlist[i])
										{
											playerlist[i].TrackPower[j] += info.Time;
										}
									}
								}
							}

						}

						//共有ゲームの場合
						if (Network != null)
						{
							// The network partner's gauge decays locally by elapsed time and never
							// goes below 0.
							for (int i = 0; i < playerlist[1].TrackPower.Length; i++)
							{
								playerlist[1].TrackPower[i] -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
								if (playerlist[1].TrackPower[i] < 0)
								{
									playerlist[1].TrackPower[i] = 0;
								}
							}
						}


						//TrackPowerを増減し最大音量を設定する
						for (int i = 0; i < trackpower.Length; i++)
						{
							trackpower[i] -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
													
							// Easy-level auto tracks stay at volume 1.5 whatever their power;
							// other tracks jump to 1.5 while powered and fade by 0.01 per update
							// after.
							if (StageData.GameLevel == 0 && CommonData.EasyAutoTrack[i] == true)
							{
								trackvolume[i] = 1.5f;
							}
							else
							{

								if (trackpower[i] > 0)
								{
									trackvolume[i] = 1.5f;
									// The first powered track mutes channel 0 when OffMainPart is
									// set. isMain remembers this so channel 0 comes back once
									// tracks 0..2 have all faded to 0.
									if (isMain == false)
									{
										if (StageData.OffMainPart == true)
										{
											MediaPlayer.SetVolume(0, 0);
											isMain = true;
										}
									}
								}
								else
								{
									trackvolume[i] -= 0.01f;
									if (trackvolume[i] < 0)
									{
										trackvolume[i] = 0;
									}
								}
							}

							if (trackpower[i] < 0) trackpower[i] = 0;
						}
						if (isMain == true)
						{
							if(trackvolume[0] == 0 && trackvolume[1] == 0 && trackvolume[2] == 0)
							{
								MediaPlayer.SetVolume(0, 1);
								isMain = false;
							}
						}
					}

					CheckHitScoreField();
				}

				if (MediaPlayer.State == MediaState.Playing)
				{
					// After 10 seconds of playback, any track 0..3 at zero power clears
					// IsNotInterrupted; only UpdateStartWait sets it again.
					if (MediaPlayer.PlayPosition.TotalMilliseconds > 10000)
					{
						for (int i = 0; i < trackpower.Length; i++)
						{
							if (trackpower[i] <= 0)
							{
								IsNotInterrupted = false;
							}
						}
					}
				}

				if (MediaPlayer.State == MediaState.Playing && isStart == false)
				{
					isStart = true;
				}
				else if (MediaPlayer.State == MediaState.Stopped && isStart == true && this.State != StageState.Reset)
				{
					StateManager.ChangeState(StageState.ExitWait, 0);

					IsGameClear = true;

					for (int i = 0; i < trackpower.Length; i++)
					{
						TimeBonus += trackpower[i] / 1000;
						PlayerList[0].TimeBonus = TimeBonus;
					}

				}
			}
		}

		void UpdatePause(GameTime gameTime)
		{

		}

		void UpdateReset(GameTime gameTime)
		{

		}

		void UpdateGameOverWait(GameTime gameTime)
		{
			// Runs on each update in GameOverWait, asking the manager for GameOver with 5000 as
			// the argument.
			StateManager.ChangeState(StageState.GameOver, 5000);
		}

		void UpdateGameOver(GameTime gameTime)
		{
			// Marks the play as lost and publishes GameOver to State readers.
			IsGameClear = false;

			State = StageState.GameOver;
		}

		/// <summary>
		/// Same pattern as start: setting IsGameEnd sends this side's end, and the exit waits until
		/// the partner's has arrived.
		/// </summary>
		void UpdateExit(GameTime gameTime)
		{

			if (Network != null)
			{
				Network.IsGameEnd = true;
			}
			if ((Network != null && Network.IsGameEnd == true)
				|| this.GameInfoService.GameMode != PlayGame.GameMode.Network)
			{
				if (MediaPlayer.State != MediaState.Stopped)
				{
					this.AllStop();
				}
				State = StageState.Exited;
				StateManager.ChangeState(StageState.Exited, 0);
			}
		}

		/// <summary>
		/// ノード同士の距離判定データを見てヒット判定を行う
		/// </summary>
		void CheckHitScoreField()
		{
			// The hit window runs from the camera's Z to FarPlaneDistance (15) beyond it. Each
			// enabled, grouped SEP is tested against the panels, and the first panel it matches is
			// scored and erased together with the SEP's group.
			float depthnear = MainCamera.Position.Position.Z;
			float depthfar = depthnear + FarPlaneDistance;

			SEP[] seplist = sepnode.SepTempList;
			ScoreDefinition[] scorelist = scorenode.ScoreList;

			for (int i = 0; i < seplist.Length; i++)
			{
				if (seplist[i] != null && seplist[i].isEnable == true && seplist[i].GroupID != -1)
				{
					SEP sep = seplist[i];

					// SEPs whose group root is being caught are not tested.
					if (!(seplist[i].GetRoot() != null && seplist[i].GetRoot().IsCatch == true))
					{
						for (int j = 0; j < scorelist.Length; j++)
						{
							if (scorelist[j].IsEnable == true)
							{
								{
								
									// On Easy, blue panels are never hit.
									if (GameInfoService.Difficulty == PlayGame.GameDifficultyType.Easy &&
										scorelist[j].color == StageColorType.Blue)
									{
										continue;
									}
									

									float score_z = scorelist[j].ring * StageData.FieldParameters.RingInterval;
									if (score_z < depthnear || score_z > depthfar)
									{
										continue;
									}
									else
									{
										// A caught SEP ignores panels beyond depthfar / 2.
										// depthfar is an absolute Z, so with the camera at 10 that
										// limit is 12.5.
										if (sep.IsCatch == true && score_z > depthfar / 4 * 2)
										{
										}
										else
										{
											if (scorelist[j].IsErase == false)
											{
												float distance;

												distance = Math.Abs(score_z - sep.position);
												// A match needs the panel within half a RingInterval
												// of the SEP in depth.
												if (distance <= StageData.FieldParameters.RingInterval / 2)
												{
													// The panel's angle is a quadrant number: angle 2
													// gives action_end 180, which matches SEP angles
													// strictly between 180 and 270.
													float action_end = scorelist[j].angle * 90;

													if (sep.angle > action_end && sep.angle < action_end + 90)
													{
														//処理に入る
														SSColor col = new SSColor();
														bool isYellow = false;
														bool isHeadHit = false;
														int gscore = 0, ramp = 0;
														// ramp is the chain size, used for the catching
														// player's best chain and the 2-, 3- and 4-chain
														// counts.
														int scorepoint = SEP.CheckGroupScore(sep, scorelist[j].color, out gscore, out ramp, out col, out isYellow, out isHeadHit);

														GamePlayerInfo catchplayer = sep.GetRoot().CatchPlayer;
														if (catchplayer != null)
														{
															if (catchplayer.MAXSS < ramp)
															{
																catchplayer.MAXSS = ramp;
															}

															switch (ramp)
															{
																case 4:
																	catchplayer.FourChainCount++;
																	break;
																case 3:
																	catchplayer.ThreeChainCount++;
																	break;
																case 2:
																	catchplayer.TwoChainCount++;
																	break;
															}

														}

														// A score of 0 or less ends the panel loop for this
														// SEP without erasing anything.
														if (scorepoint <= 0)
														{
															break;
														}

														{
															//SEP3点以上での消去はリターンとして獲得ポインタの変化（ネットゲームではアタックゲージの増減）
															gscore *= PhrasetoTime;

															// gscore is now milliseconds of power: a group score
															// of 3 with PhrasetoTime 1000 gives 3000.
															if (gscore > 0)
															{
																if (isYellow == true || isHeadHit == true)
																{
																	// Yellow or head hits feed tracks 0, 1 and 2 alike.
																	// PushTrackStack runs before trackpower grows, so
																	// its room check sees the power before this hit.
																	// Each track is capped at MaxAdditionTime.
																	PushTrackStack(catchplayer, 0, gscore);
																	PushTrackStack(catchplayer, 1, gscore);
																	PushTrackStack(catchplayer, 2, gscore);
																	
																	float mutipler;
																	trackpower[0] += CorrectScore(0, gscore, out mutipler);

																	trackpower[0] = Math.Min(MaxAdditionTime, trackpower[0]);

																	float mutipler1;
																	trackpower[1] += CorrectScore(1, gscore, out mutipler1);
																	trackpower[1] = Math.Min(MaxAdditionTime, trackpower[1]);

																	float mutipler2;
																	trackpower[2] += CorrectScore(2, gscore, out mutipler2);
																	trackpower[2] = Math.Min(MaxAdditionTime, trackpower[2]);

																	//共有スコア計算
																	if (Network != null)
																	{
																		// In network play the score is scaled by the mean of
																		// the three ratios: ratios 1, 0.5 and 0 average 0.5,
																		// halving scorepoint.
																		mutipler /= 3;
																		mutipler1 /= 3;
																		mutipler2 /= 3;
																		scorepoint = (int)(scorepoint * (mutipler + mutipler1 + mutipler2));
																	}
																		
																}
																else
																{
																	//対象となるゲージへ加算する
																	int index = 0;
																	// Red feeds track 0, Blue track 1 and Green track 2;
																	// any other color keeps index 0.
																	switch (scorelist[j].color)
																	{
																		case StageColorType.Red:
																			index = 0;
																			break;
																		case StageColorType.Blue:
																			index = 1;
																			break;
																		case StageColorType.Green:
																			index = 2;
																			break;
																	}
																	
																	PushTrackStack(catchplayer, index, gscore);
																	
																	float multiplier;
																	trackpower[index] += CorrectScore(index, gscore, out multiplier);
																	
																	trackpower[index] = Math.Min(MaxAdditionTime, trackpower[index]);


																	//共有スコア計算
																	if (Network != null)
																	{
																		scorepoint = (int)(scorepoint * multiplier);
																	}
																}

																if (Network != null)
																{
																	Network.SendGaugeInfo();
																}

															}


															if (catchplayer != null)
															{
																catchplayer.TotalScore += scorepoint;
																if (Network != null)
																{
																	Network.SendTotalScore();
																}
															}
														}

														//一度消去したPanelはこのフラグがたと消去されるようなオペレーションでSepの反応をさせなくする
														scorenode.SetEffect(score_z, MathHelper.ToRadians(action_end - 90) , 2000, scorelist[j].color, j);
														this.SpriteEffectManager.SetParticleEffect(score_z, MathHelper.ToRadians(action_end - 90));

														// Disabling the panel keeps any later SEP from
														// matching it.
														scorelist[j].IsEnable = false;
														scorelist[j].IsVisible = false;

														if (Network != null)
														{
															Network.SendEraceScorePanel(j);
														}

														//ソース追加(Vibrate)
														if (sep.GetRoot().CatchPlayer != null)
														{
															// Left-stick catches vibrate at 0.6 and other sticks
															// at 0.8, both for 600.
															if (sep.GetRoot().StickType == CursorStick.Left)
															{
																sep.GetRoot().CatchPlayer.SetVibration(sep.GetRoot().StickType, 0.6f, 600);
															}
															else
															{
																sep.GetRoot().CatchPlayer.SetVibration(sep.GetRoot().StickType, 0.8f, 600);
															}
														}

														// The number of SEPs erased with the group is added
														// to the catching player's total.
														int eraceCount = SEP.EraseGroup(sep, false);
														if (catchplayer != null)
														{
															catchplayer.TotalEraceSEP += eraceCount;
														}

														// At most one panel is scored per SEP per call.
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// In network play, the grant is capped by what is left under MaxAdditionTime after both
		/// this side's and the partner's power. Max 30000, own 20000 and partner 5000 leave 5000,
		/// so a phrase of 8000 yields 5000 and ratio 0.625; no room gives 0 and ratio 0. Otherwise
		/// the phrase passes through with ratio 1. Callers pass only positive phrases, since ratio
		/// divides by it.
		/// </summary>
		int CorrectScore(int track, int phrase, out float ratio)
		{
			if (Network != null)
			{
				int ret = 0;

				//リミットを超えないように制御
				//Gameloadに徹底してしまったほうが簡単かもしれない。
				int leftTime = MaxAdditionTime - trackpower[track] - playerlist[1].TrackPower[track];


				if (leftTime > 0)
				{
					ret = Math.Min(leftTime, phrase);
				}

				ratio = (float)ret / (float)phrase;

				return ret;
			}

			ratio = 1;
			return phrase;
		}

		/// <summary>
		/// Records who earned power, only in Multi and only for a known player. Room is
		/// MaxAdditionTime minus the track's power: with 30000 max and 28000 power, a 5000 grant is
		/// pushed as 2000, and with no room nothing is pushed.
		/// </summary>
		void PushTrackStack(GamePlayerInfo player, int track, int phrase)
		{


			if (GameInfoService.GameMode == PlayGame.GameMode.Multi)
			{
				if (player!= null)
				{
					int leftTime = MaxAdditionTime - trackpower[track];

					if (leftTime > 0)
					{
						int eraceTime = Math.Min(leftTime, phrase);
						TrackStack[track].Push(new TrackGaugeInfo(player, eraceTime));
					}

				}
			}
		}




		/// <summary>
		/// Plays the Common sound named at YellowSEPSE[0][YellowCount]; a count of 0 or an empty
		/// name plays nothing. YellowCount must be a valid index into that row.
		/// </summary>
		void SetYellowSepSE(int YellowCount)
		{
			if (YellowCount == 0)
				return;

			if (!string.IsNullOrEmpty(CommonData.YellowSEPSE[0][YellowCount]))
			{
				audioManager.PlaySE("Common", CommonData.YellowSEPSE[0][YellowCount]);
			}


		}

		/// <summary>
		/// Must run before LoadContent. List position is the index RandomStage returns, so
		/// registration order decides which creator each of 0..6 means; names must be unique, since
		/// Dictionary.Add throws on a duplicate.
		/// </summary>
		public void AddVisualizer(string  name, Visualizer.CreateFunction func)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}
			
			VisualizeList.Add(func);
			VisualizerTable.Add(name, func);
		}


		void ParceEvent()
		{
			// Every event at or before the playback position fires, so one call can apply several
			// events and the latest of a type wins. Types other than Tempo and WireColor are only
			// stepped over.
			float time = (float)MediaPlayer.PlayPosition.TotalMilliseconds;

			// Events must be sorted by time. The cursor only advances; Reset rewinds it,
			// so events replay after a restart.
			while (this.EventList != null && EventList.EventList.Length > eventcursor)
			{
				StageEvent evt = EventList.EventList[eventcursor];

				if (evt.Time > time)
				{
					break;
				}

				switch (evt.Type)
				{
					case StageEventType.Tempo:
						{
							StageEvent_Tempo t = (StageEvent_Tempo)evt;
							this.FieldSpeed = t.Value;
						}
						break;
					case StageEventType.WireColor:
						{
							StageEvent_WireColor w = (StageEvent_WireColor)evt;
							DrawEvent.WireColor = new Vector4((float)w.Color.R / 255, (float)w.Color.G / 255, (float)w.Color.B / 255, 1);
						}
						break;
				}

				eventcursor++;
			}

		}


		public void AllStop()
		{
			// Stops only when not already stopped, so repeated calls are harmless.
			if (MediaPlayer.State != MediaState.Stopped)
			{
				MediaPlayer.Stop();
			}
		}

		private void CallbackAlertMessageBox(IAsyncResult result)
		{
			// Runs when the error box closes; Error makes Update's error check false, so the box
			// isn't shown again.
			Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);	
			this.State = StageState.Error;
		}

		void CheckSilence()
		{

			// Ends the game when at least count tracks have been silent past
			// GameOverRimit[StageNo] plus the level offset. count is 4, less one for each
			// easy-level auto track, since those stay at volume 1.5 and their silence never grows.
			// On game over the second UI sprite scene is shown, the field and gauge are hidden,
			// playback stops and a common BGM plays.
			if (GameInfoService.GameMode != PlayGame.GameMode.Free)
			{
				if (GameInfoService.GameMode != Abi_2.PlayGame.GameMode.Network)
				{
					int cnt = 0;
					int count = StageData.GameOverTrackCount;
					
					//暫定
					count = 4;

					for (int i = 0; i < trackSilenceTime.Length; i++)
					{
						int NonScoreTime = CommonData.GameOverRimit[StageNo];
						NonScoreTime += CommonData.GameOverRimitOffset[StageData.GameLevel];
						

						if (trackSilenceTime[i] > NonScoreTime)
						{
							cnt++;
						}

						if (StageData.GameLevel == 0 && CommonData.EasyAutoTrack[i] == true)
						{
							count--;
						}
					}
					
					if (cnt >= count)
					{
						SpriteManager.Layers[0].Sprite = SpriteEffectData.NodeList[1];
						SpriteEffectData.NodeList[1].Reset();
						this.SpriteEffectManager.Visible = false;
						this.SceneGraph.Visible = false;

						if (GameInfoService.GameMode == Abi_2.PlayGame.GameMode.Multi)
						{
							MultiGauge.Visible = false;
						}
						else
						{
							SingleGauge.Visible = false;
						}

						State = StageState.GameOverWait;
						StateManager.ChangeState(State, 0);
						AllStop();

						audioManager.Play("Common", "bgm_01");
					}
				}
			}


		}

		public void ExitStage()
		{
			// Goes straight to Exited, skipping ExitWait and the network end exchange; the state
			// manager is not told.
			AllStop();
			State = StageState.Exited;
		}

		public int RandomStage()
		{
			// Picks a visualizer index 0..6 that is absent from the played history. It then shifts
			// the history one place toward the end, dropping the last entry, and stores the pick
			// at index 0. History 2, 5, 0 leaves candidates 1, 3, 4 and 6, and picking 4 makes it
			// 4, 2, 5. At least one of 0..6 must be absent.
			Visualizer.VisualizerType[] playednum = GameInfoService.PlayedVisualizerType;

			List<int> RandNumList = new List<int>();
			
			for (int i = 0; i < 7; i++)
			{
				int j;
				for (j = 0; j < playednum.Length; j++)
				{
					if ((int)playednum[j] == i)
					{
						break;
					}
				}

				if(j == playednum.Length)
				{
					RandNumList.Add(i);
				}
			}

			int rn = RandNumList[rand.Next(RandNumList.Count)];


			for(int j = playednum.Length - 1; j > 0; j--)
			{
				playednum[j] = playednum[j-1];
			}

			playednum[0] = (Visualizer.VisualizerType)rn;
			
			return rn;
		}



		public void EraceSep(int id)
		{
			sepnode.EraceSep(id);
		}

		public void EraceScorePanel(int id)
		{
			// Plays the erase effect for panel id and sets IsErase, which CheckHitScoreField
			// skips. IsEnable and IsVisible are left unchanged, and no score or power is given.
			ScoreDefinition def = scorenode.ScoreList[id];

			float score_z = def.ring * StageData.FieldParameters.RingInterval;
			float action_end = def.angle * 90;

			scorenode.SetEffect(score_z, MathHelper.ToRadians(action_end - 90), 2000, def.color, id);
			scorenode.ScoreList[id].IsErase = true;
		}

		public void UseYellowItem()
		{
			// Recolors each enabled SEP among the first MaxSep slots whose position lies strictly
			// inside the camera's near/far range. The color type comes from rand.Next(3), which
			// yields 0, 1 or 2. With no current camera the range is 0 to 0, and nothing changes.
			float camz = 0;
			float depthnear = 0;
			float depthfar = 0;
			if (this.SceneGraph.CurrentCamera != null)
			{
				camz = this.SceneGraph.CurrentCamera.Position.Position.Z;
				depthnear = this.SceneGraph.CurrentCamera.NearPlaneDistance + camz;
				depthfar = this.SceneGraph.CurrentCamera.FarPlaneDistance + camz;
			}

			int num = rand.Next(3);


			Microsoft.Xna.Framework.Graphics.Color col = Microsoft.Xna.Framework.Graphics.Color.Red;

			StageColorType type = (StageColorType)num;
			switch (type)
			{
				case StageColorType.Red:
					col = new Microsoft.Xna.Framework.Graphics.Color(127, 0, 0, 180);
					break;
				case StageColorType.Blue:
					col = new Microsoft.Xna.Framework.Graphics.Color(0, 0, 127, 180);
					break;
				case StageColorType.Green:
					col = new Microsoft.Xna.Framework.Graphics.Color(0, 127, 0, 180);
					break;
				case StageColorType.White:
					col = new Microsoft.Xna.Framework.Graphics.Color(127, 127, 0, 180);
					break;
			}

			for (int i = 0; i < CommonData.MaxSep; i++)
			{
				if (sepnode.SepTempList[i] != null && sepnode.SepTempList[i].isEnable == true)
				{
					if (sepnode.SepTempList[i].position > depthnear && sepnode.SepTempList[i].position < depthfar)
					{
						sepnode.SepTempList[i].color = col;
						sepnode.SepTempList[i].ColorType = type;
					}
				}
			}
		}

		private int TCompare(StageState x, StageState y)
		{
			// Equality test for the state manager: 0 for the same state and 1 for any other, never
			// negative.
			if (x == y)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
#endregion
		
		#region field

		/// <summary>
		/// Copied from GameInfoService in LoadContent; indexes GameOverRimit.
		/// </summary>
		int StageNo;

		NetworkGaugeComponent netGauge;

		MGF mgf;
		AudioManager audioManager;

		
		ContentManager content;
		SceneGraphManager SceneGraph;

		StageDrawEvent DrawEvent;
		SceneGraphCamera MainCamera;
		SpriteManager SpriteManager;
		SpriteSceneData SpriteEffectData;
		Visualizer visualizer;
		
		WireFieldNode wirenode;
		FieldBoneNode Fieldbone;
		SepNode      sepnode;
		ScoreFieldNode2 scorenode;
		Texture2D LogoTex;
		
		CursorController Cursor;
		
		StateComponent<StageState> StateManager;

		MultiGaugeComponent MultiGauge;
		GaugeComponent SingleGauge;

		/// <summary>
		/// isMain is true while channel 0 is muted for powered tracks. StartPause marks a pause
		/// asked for outside Enable and Pause.
		/// </summary>
		bool isMain = false;
		bool StartPause = false;

		/// <summary>
		/// Index of the next stage event to fire.
		/// </summary>
		int eventcursor = 0;

		Abi_2.PlayGame.PlayGameScene gamescene;

		StageNetworkManager network;

		/// <summary>
		/// Passed with StartWait to the state manager by LoadContent and Reset.
		/// </summary>
		const int StartWaitTime = 7000 ;

		public const float cameradistance = 5.0f;
		/// <summary>
		/// Used both as the camera's far plane and as the depth of the hit window.
		/// </summary>
		public const float FarPlaneDistance = 15.0f;
		public const float RangeOperation = 6.0f;

		#endregion
	}
}
