/*
 * Runs one lobby task, chosen by LobbyType, over a background and a UI manager, driven by a
 * three-step fade state machine. The task is disabled during the fade-in, then runs until it
 * reports an error, all-ready or return. The scene then fades out and changes to the title or
 * stage select scene. Leaving the scene disconnects the task before disposing it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Hound.Scene;
using Hound.UI;
using Hound.Utility;
using Abi_2.Utility;
using Abi_2.Ranking;
using Abi_2.Player;

namespace Abi_2.Lobby
{
  public class LobbyScene : Scene
  {
    private UIManager uiManager;
    private NotesBgComponent backGround;
    private FadeComponent fade;

    private LobbyTask lobbyTask;
    private LobbyType lobbyType;

    /// <summary>
    /// step: 0 starts the fade-in, 1 runs the task until a next scene is chosen, 2 waits for the
    /// fade-out to end.
    /// </summary>
    private int step;
    private Scene nextScene;

    public LobbyScene(SceneManager manager, LobbyType lobbyType)
      : base(manager)
    {
      this.lobbyType = lobbyType;
      this.step = 0;
    }

    protected override void Initialize()
    {
      backGround = new NotesBgComponent(Game, true, 1280.0f);
      Components.Add(backGround);

      uiManager = new UIManager(Game);
      Components.Add(uiManager);

      switch (lobbyType)
      {
        case LobbyType.QuickMatch:
          lobbyTask = new QuickMatch(Game, uiManager);
          break;

        case LobbyType.CustomMatch:
          lobbyTask = new CustomMatch(Game, uiManager);
          break;

        case LobbyType.CreateServer:
          lobbyTask = new CreateServer(Game, uiManager);
          break;

        case LobbyType.PrivateServer:
          lobbyTask = new PrivateServer(Game, uiManager);
          break;

        case LobbyType.PrivateClient:
          lobbyTask = new PrivateClient(Game, uiManager);
          break;

        // Any other LobbyType throws, so the scene never runs without a task.
        default: throw new Exception("不正なロビーの種類");
      }
      Components.Add(lobbyTask);

      fade = new FadeComponent(Game);
      Components.Add(fade);
    }

    protected override void Dispose()
    {
      if (fade != null)
      {
        Components.Remove(fade);
        fade.Dispose();
        fade = null;
      }
      if (lobbyTask != null)
      {
        Components.Remove(lobbyTask);
        // Disconnect is called before Dispose, while the task object is still intact.
        lobbyTask.Disconnect();
        lobbyTask.Dispose();
        lobbyTask = null;
      }
      if (uiManager != null)
      {
        Components.Remove(uiManager);
        uiManager.Dispose();
        uiManager = null;
      }
      if (backGround != null)
      {
        Components.Remove(backGround);
        backGround.Dispose();
        backGround = null;
      }
    }

    protected override void Update(GameTime gametime)
    {
      // While the Guide overlay is shown, the whole state machine pauses.
      if (Guide.IsVisible)
      {
        return;
      }

      switch (step)
      {
        case 0:
          // A disabled game component gets no Update calls, so the task does nothing before the
          // screen is visible.
          lobbyTask.Enabled = false;
          fade.FadeType = FadeType.FadeIn;
          step = 1;
          break;

        case 1:
          if (!fade.IsFade)
          {
            lobbyTask.Enabled = true;
            // Error is checked first, so a task that is both in error and ready returns to the
            // title.
            if (lobbyTask.IsError)
            {
              nextScene = new Abi_2.Title.TitleScene(SceneManager);
            }
            else if (lobbyTask.IsReadyAll)
            {
              NetworkManager networkManager = Game.Services.GetService(typeof(NetworkManager)) as NetworkManager;
              // With all players ready, the network manager starts the game and the game mode is
              // switched to Network before stage select.
              networkManager.StartGame();

              // ゲームモード変更
              Abi_2.PlayGame.GameInfoService gameInfo = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;
              gameInfo.GameMode = Abi_2.PlayGame.GameMode.Network;

              nextScene = new Abi_2.StageSelect.StageSelectScene(SceneManager, false);
            }
            else if (lobbyTask.IsReturn)
            {
              Abi_2.PlayGame.GameInfoService gameInfo = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as Abi_2.PlayGame.GameInfoService;
              gameInfo.IsReturnXboxLiveScene = true;
              // The flag is set for every lobby type except PrivateClient, where it is cleared
              // again.
              if (lobbyType == LobbyType.PrivateClient)
              {
                gameInfo.IsReturnXboxLiveScene = false;
              }
              nextScene = new Abi_2.Title.TitleScene(SceneManager);
            }

            // If no flag is set, nextScene stays null and step 1 is checked again next frame.
            if (nextScene != null)
            {
              fade.FadeType = FadeType.FadeOut;
              step = 2;
            }
          }
          break;

        case 2:
          // The task is disabled every frame of the fade-out so it cannot act once a next scene is
          // chosen.
          lobbyTask.Enabled = false;
          if (!fade.IsFade)
          {
            SceneManager.ChangeScene(nextScene);
          }
          break;
      }
    }

    protected override void Draw(GameTime gametime)
    {
    }
  }
}
