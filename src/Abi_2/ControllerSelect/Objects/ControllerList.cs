/*
 * Draws four controller icons, one per gamepad slot, each with its ID label, and tints both by the
 * pad's state: disconnected, connected, or assigned to one of the first two player slots.
 * LoadContent loads the texture and the layout and colour parameters, then fetches the
 * PlayerManager service, and throws if that service is missing. Draw relies on all three, so it
 * must not run before LoadContent. UnloadContent disposes what LoadContent created and clears each
 * field.
 */
using System;
using Abi_2_Library.Menu;
using Abi_2.Player;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Abi_2.ControllerSelect.Objects
{
	/// <summary>
	/// プレイヤー操作可能状態一覧クラス
	/// </summary>
	class ControllerList : DrawableGameComponent
	{
		/// <summary>
		/// プレイヤー操作可能な状態のプレイヤーインデックスのステート
		/// </summary>
		enum ControllerState
		{
			Disconnect = 0,	// 未接続
			Connected = 1,	// 接続済み
			Assign = 2,		// アサイン済み
			Max,
		}

		/// <summary>
		/// A private ContentManager, so that Unload in UnloadContent releases only the assets this
		/// component loaded.
		/// </summary>
		ContentManager content;
		SpriteBatch spriteBatch;

		Texture2D imageTex;

		/// <summary>
		/// Supplies per-slot icon positions (ControllerDst), per-slot label source rectangles
		/// (ControllerIdSrc), the label offset and the three state colours.
		/// </summary>
		ControllerSelectParameters parameters;

		// プレイヤーと挿入したコントローラーの状態を確認するためにプレイヤーマネージャを参照する
		PlayerManager playerManager;

		public ControllerList(Game game) : base(game) { }

		protected override void LoadContent()
		{
			content = new ContentManager(Game.Services, Game.Content.RootDirectory);
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);

			imageTex = content.Load<Texture2D>("ControllerSelect/Texture/controller");

			parameters = content.Load<ControllerSelectParameters>("ControllerSelect/Param/Parameters");

			// The as cast yields null when the service is absent or of another type; the throw
			// below turns that into an immediate error.
			playerManager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;

			// プレイヤーマネージャが取得できなかったら実行時エラーを想定して
			// エラーを返す
			if (playerManager == null) throw new Exception("プレイヤーマネージャの取得に失敗しました。");

			base.LoadContent();
		}

		protected override void UnloadContent()
		{
			// Each resource is null-checked and then cleared, so a second UnloadContent call does
			// nothing.
			if (imageTex != null)
			{
				imageTex.Dispose();
				imageTex = null;
			}
			if (spriteBatch != null)
			{
				spriteBatch.Dispose();
				spriteBatch = null;
			}

			if (content != null)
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

		public override void Update(GameTime gameTime)
		{

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			spriteBatch.Begin();

			// Loop values 0 to 3 cast to PlayerIndex One to Four, and the same i indexes the
			// per-slot parameter arrays.
			for (int i = 0; i < 4; ++i)
			{
				ControllerState state = GetContollerState((PlayerIndex)i);

				spriteBatch.Draw(imageTex, parameters.ControllerDst[i], parameters.ControllerSrc, GetControllerStateColor(state));
				// The label is drawn at the icon position shifted by ControllerIdOfs, with the
				// same tint as the icon.
				spriteBatch.Draw(imageTex, parameters.ControllerDst[i] + parameters.ControllerIdOfs, parameters.ControllerIdSrc[i], GetControllerStateColor(state));
			}

			spriteBatch.End();

			base.Draw(gameTime);
		}

		/// <summary>
		/// コントローラーの操作状態を取得する
		/// </summary>
		/// <param name="plyIndex"></param>
		/// <returns></returns>
		private ControllerState GetContollerState(PlayerIndex plyIndex)
		{
			// Connection is checked first, so an unplugged pad shows as Disconnect even if a
			// player slot still holds its index.
			if (!GamePad.GetState(plyIndex).IsConnected)
			{
				// コントローラーが非接続の場合は非接続状態を返す
				return ControllerState.Disconnect;
			}

			// Only player slots 0 and 1 are checked, and a null slot counts as unassigned; e.g.
			// PlayerInfo[1].Index == PlayerIndex.Three tints the third icon with AssignedPadColor.
			if ((playerManager.PlayerInfo[0] != null && plyIndex == playerManager.PlayerInfo[0].Index)
				|| (playerManager.PlayerInfo[1] != null && plyIndex == playerManager.PlayerInfo[1].Index))
			{
				// プレイヤーのインデックスとバッティングした場合はプレイヤーの操作状態を返す
				return ControllerState.Assign;
			}

			// それ以外は接続状態のみ
			return ControllerState.Connected;
		}

		/// <summary>
		/// コントローラーの操作状態から表示カラーを取得する
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		private Color GetControllerStateColor(ControllerState state)
		{
			switch (state)
			{
				case ControllerState.Disconnect:
					return parameters.DisconnectPadColor;
				case ControllerState.Connected:
					return parameters.ConnectedPadColor;
				case ControllerState.Assign:
					return parameters.AssignedPadColor;
				default:
					// Max, or any value outside the three real states, has no colour.
					throw new ArgumentOutOfRangeException();
			}
		}

		public void ChangePlayerAssign()
		{
		}
	}
}
