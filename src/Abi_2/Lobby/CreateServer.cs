/*
 * Hosts a lobby by starting the server on a background thread until the network manager reports
 * the Lobby state. After that, each update refreshes the gamer tags and answers received avatar
 * data.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Hound.UI;
using Abi_2.Player;
using Abi_2.Utility;

namespace Abi_2.Lobby
{
  class CreateServer : LobbyTask
  {
    public CreateServer(Game game, UIManager uimanager) : base(game, uimanager)
    {
    }

    protected override void LoadContent()
    {
      base.LoadContent();
      SetNetworkStateText("createlobby-title");
    }

    private void CreateServerThread()
    {
      networkManager.StartServer();
      // Clearing networkThread after the pause lets the next StartNetworkProc call start another
      // attempt if the state is still not Lobby.
      Thread.Sleep(2000);
      networkThread = null;
    }

    protected override bool StartNetworkProc()
    {
      if (networkThread == null && networkManager.State != NetworkStateType.Lobby)
      {
        networkThread = new Thread(new ThreadStart(this.CreateServerThread));
        networkThread.Start();
      }
      SetNetworkStateText("createlobby-title");
      SetAllGamersTagName();
      return networkManager.State == NetworkStateType.Lobby;
    }

    protected override bool UpdateNetworkProc()
    {
      UpdateSessionAllGamers();
      SetNetworkStateText("error15");
      SetAllGamersTagName();
      if (isRecvAvatarData && !isSendAvatarData)
      {
        SendAvatarData();
      }
      return false;
    }
  }
}
