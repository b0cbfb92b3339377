/*
 * Shows the ten-row score ranking from save data. When opened with entry enabled, it inserts the
 * just-played total score, lets the player type a name for it and saves. Initialize loads the UI
 * and registers the components. The first Update takes save data from the storage manager, merges
 * the new score and binds the rows to UI nodes. Later updates mirror the entry tool's text until
 * the tool is disabled, then write the name once and show the Next button. Pressing Back fades
 * out, and the scene switches to the title once the fade ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Hound.Scene;
using Hound.Graphics;
using Hound.Audio;
using Hound.UI;
using Hound.Text;
using Hound.Utility;
using Abi_2.Utility;
using Abi_2.Player;

namespace Abi_2.Ranking
{
  public class RankingScene : Scene
  {
    private const float PanelMoveSize = 50;

    /// <summary>
    /// One row of UI node handles per rank; it is an array of structs, so SetRankData assigns the
    /// fields in place.
    /// </summary>
    private RankData[] Ranklist = new RankData[10];

    private Abi_2.PlayGame.GameInfoService GameInfo;
    private ContentManager Content;

    private EntryComponent entrytool;

    private AudioManager audioManager;
    private UIManager uimanager;
    private UIData uidata;
    private Hound.UI.UISceneAdapter RankingUIScene;
    private Hound.UI.UISceneAdapter NextUIScene;
    private Hound.UI.UISceneAdapter BackUIScene;
    private NotesBgComponent gradationBg;
    private LocalizedTextDictionary TextList;
    private FadeComponent fade;
    private Scene nextscene;
    private SpriteFontEx font;
    private SaveData savedata;
    private StorageManager storage;

    private bool RankEntry;
    /// <summary>
    /// Index of the inserted row in the merged list; -1 means the score did not reach the ranking.
    /// </summary>
    private int newRecord = -1;
    /// <summary>
    /// Makes sure the typed name is written and saved only once.
    /// </summary>
    private bool issave = false;

    public RankingScene(SceneManager manager) : base(manager)
    {
      RankEntry = false;
    }

    public RankingScene(SceneManager manager, bool isentry) : base(manager)
    {
      RankEntry = isentry;
    }

    // 初期化
    protected override void Initialize()
    {
      GameInfo = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;

      PlayerManager playerManager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
      if (playerManager == null)
      {
        throw new Exception("PlayerManagerが取得されませんでした。");
      }
      storage = Game.Services.GetService(typeof(StorageManager)) as StorageManager;
      if (storage == null)
      {
        throw new Exception("ストレージマネージャが取得できませんでした。");
      }
      audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
      if (audioManager == null)
      {
        throw new Exception("オーディオマネージャが取得できませんでした。");
      }
      // A separate ContentManager with the game's root lets Dispose unload only this scene's
      // assets.
      Content = new ContentManager(Game.Services);
      Content.RootDirectory = Game.Content.RootDirectory;

      // Add components
      gradationBg = new NotesBgComponent(Game, true, 128.0f);
      Components.Add(gradationBg);

      uimanager = new UIManager(Game);
      Components.Add(uimanager);

      font = Content.Load<SpriteFontEx>("msuigothic");

      TextList = Content.Load<LocalizedTextDictionary>("Text/Textlist");
      uidata = Content.Load<UIData>("UI/RankingUI");
      uidata.TextList = TextList;
      uidata.Font = font;

      RankingUIScene = new UISceneAdapter((NodeData)uidata.Scenes["Score"]);
      uimanager.AddTask(RankingUIScene);
      NextUIScene = new UISceneAdapter((NodeData)uidata.Scenes["Next"]);
      BackUIScene = new UISceneAdapter((NodeData)uidata.Scenes["Back"]);
      ((UIButtonNodeAdapter)NextUIScene.Adapters["BackString"]).PushEvent += new UIButtonCallBack(Back_PushEvent);
      ((UIButtonNodeAdapter)BackUIScene.Adapters["BackString"]).PushEvent += new UIButtonCallBack(Back_PushEvent);
      // The Next and Back buttons react only to the first player's pad.
      NextUIScene.PlayerCount = 1;
      NextUIScene.PadIndexs[0] = playerManager.PlayerInfo[0].Index;
      BackUIScene.PlayerCount = 1;
      BackUIScene.PadIndexs[0] = playerManager.PlayerInfo[0].Index;

      // In entry mode, Back is not offered, and the entry tool stays hidden until MargeScoreList
      // finds a place for the score.
      if (RankEntry)
      {
        entrytool = new EntryComponent(Game);
        Components.Add(entrytool);
        entrytool.Enabled = false;
        entrytool.Visible = false;
      }
      else
      {
        uimanager.AddTask(BackUIScene);
      }

      fade = new FadeComponent(Game);
      Components.Add(fade);
      fade.FadeType = FadeType.FadeIn;
    }

    // 解放
    protected override void Dispose()
    {
      if (fade != null)
      {
        Components.Remove(fade);
        fade.Dispose();
        fade = null;
      }
      if (uimanager != null)
      {
        Components.Remove(uimanager);
        uimanager.Dispose();
        uimanager = null;
      }
      if (uidata != null)
      {
        uidata.Dispose();
        uidata = null;
      }
      if (gradationBg != null)
      {
        Components.Remove(gradationBg);
        gradationBg.Dispose();
        gradationBg = null;
      }
      if (Content != null)
      {
        Content.Unload();
        Content.Dispose();
        Content = null;
      }
    }

    // 更新
    protected override void Update(GameTime gametime)
    {
      if (Guide.IsVisible)
      {
        return;
      }

      // The first update fetches the save data and builds the list; MargeScoreList must run before
      // SetRankData so newRecord is known for highlighting.
      if (savedata == null)
      {
        savedata = storage.SaveData;
        if (RankEntry)
        {
          MargeScoreList();
        }
        SetRankData();
      }
      else if (RankEntry && newRecord != -1)
      {
        if (entrytool != null && entrytool.Enabled)
        {
          // While the entry tool is enabled, its current text is shown live in the new row's name
          // node.
          Ranklist[newRecord].Name.NodeData.Text = entrytool.Display.ToString();
        }
        else if (!issave)
        {
          // Once the tool is disabled, its final value becomes the stored name, and it is saved
          // when running under GameMain with saving allowed.
          savedata.RankData[newRecord].GamerName = entrytool.Value;
          GameMain gamemain = Game as GameMain;
          if (gamemain != null && storage.IsSave)
          {
            gamemain.SaveData();
          }
          issave = true;
        }
        else
        {
          uimanager.AddTask(NextUIScene);
        }
      }
      else if (RankEntry)
      {
        uimanager.AddTask(NextUIScene);
      }

      // The scene change waits for the fade-out started by Back_PushEvent.
      if (!fade.IsFade && nextscene != null)
      {
        SceneManager.ChangeScene(nextscene);
      }
    }

    // 描画
    protected override void Draw(GameTime gametime)
    {
    }

    private void SetRankData()
    {
      for (int i = 0; i < savedata.RankData.Length; ++i)
      {
        // Ranks 1 to 9 use a single node "r{n}"; rank 10 is built from two nodes, "r10-0" and
        // "r10-1", kept in RankID and RankID2.
        if (i < 9)
        {
          Ranklist[i].RankID = RankingUIScene.Adapters["r" + (i + 1)];
        }
        else
        {
          Ranklist[i].RankID = RankingUIScene.Adapters["r" + (i + 1) + "-0"];
          Ranklist[i].RankID2 = RankingUIScene.Adapters["r" + (i + 1) + "-1"];
        }
        Ranklist[i].Score = RankingUIScene.Adapters["s" + (i + 1)];
        Ranklist[i].MaxSS = RankingUIScene.Adapters["c" + (i + 1)];
        Ranklist[i].Name = RankingUIScene.Adapters["tag" + (i + 1)];
        Ranklist[i].Score.Value = savedata.RankData[i].Score;
        Ranklist[i].MaxSS.Value = savedata.RankData[i].MaxSS;
        Ranklist[i].Name.NodeData.Text = savedata.RankData[i].GamerName;
        // The newly entered row is drawn in green on every node it owns.
        if (newRecord == i)
        {
          Ranklist[i].RankID.Color = new Color(90, 236, 104, 255);
          if (Ranklist[i].RankID2 != null)
          {
            Ranklist[i].RankID2.Color = new Color(90, 236, 104, 255);
          }
          Ranklist[i].Score.Color = new Color(90, 236, 104, 255);
          Ranklist[i].MaxSS.Color = new Color(90, 236, 104, 255);
          Ranklist[i].Name.Color = new Color(90, 236, 104, 255);
        }
      }
    }

    /// <summary>
    /// Builds a new list of ten by walking the old ranking with an offset. The new score goes
    /// before the first old entry that is strictly lower. The offset then drops by one, so later
    /// entries shift down and the old tenth falls off. Example: with old scores 900, 800 and 700 at
    /// ranks 1 to 3 and a total of 750, the score lands at index 2, old 700 moves to index 3, and
    /// old RankData[9] is dropped. With no lower entry, the list is copied unchanged and newRecord
    /// stays -1.
    /// </summary>
    private void MargeScoreList()
    {
      ScoreData[] list = new ScoreData[10];
      int index = 0;
      Boolean add = false;
      for (int i = 0; i < list.Length; ++i)
      {
        if (!add && savedata.RankData[i + index].Score < GameInfo.TotalScore)
        {
          list[i] = new ScoreData();
          list[i].Score = GameInfo.TotalScore;
          list[i].MaxSS = GameInfo.MaxSS;
          index--;
          add = true;
          newRecord = i;
          if (entrytool != null)
          {
            entrytool.Enabled = true;
            entrytool.Visible = true;
          }
        }
        else
        {
          list[i] = savedata.RankData[i + index];
        }
      }
      savedata.RankData = list;
    }

    private void Back_PushEvent(object sender, ref UIPushEventArg arg)
    {
      // Only Click or Touch presses leave the scene; clearing ActiveStage resets the stage choice
      // before going to the title.
      if (arg.Type == PadPressType.Click || arg.Type == PadPressType.Touch)
      {
        fade.FadeType = FadeType.FadeOut;
        GameInfo.ActiveStage = null;
        nextscene = new Abi_2.Title.TitleScene(SceneManager);
        audioManager.PlaySE("Common", "SE_00_Decide_re");
      }
    }

    private struct RankData
    {
      public UINodeAdapter RankID;
      public UINodeAdapter RankID2;
      public UINodeAdapter Score;
      public UINodeAdapter MaxSS;
      public UINodeAdapter Name;
    }
  }
}
