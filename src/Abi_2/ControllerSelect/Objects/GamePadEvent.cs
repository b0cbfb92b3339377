/*
 * Polls all four gamepads on every update, keeping the current and previous state of each, and
 * turns state changes into callbacks for disconnect, A or Start, B and Back presses. Per pad at
 * most one callback fires per update, checked in that order, so a disconnect hides any press and
 * an A/Start press hides a simultaneous B or Back press. Callbacks left unset are skipped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Abi_2.ControllerSelect.Objects {
	/// <summary>
	/// コントローラのイベント
	/// </summary>
	class GamePadEvent : GameComponent {
		public EventFunc EventFuncPushAorStart { get; set; }
		public EventFunc EventFuncPushB { get; set; }
		public EventFunc EventFuncPushBack { get; set; }
		public EventFunc EventFuncDisconnect { get; set; }

		/// <summary>
		/// Indexed [player 0–3, slot]: slot 0 holds this update's state, slot 1 the previous one.
		/// Slot 1 starts as a default state with nothing connected or pressed, so a button already
		/// held at startup counts as a new press on the first update.
		/// </summary>
		private GamePadState[,] gamePadStates;


		public GamePadEvent(Game game) : base(game) {
			EventFuncPushAorStart = null;
			EventFuncPushB = null;
			EventFuncPushBack = null;

			gamePadStates = new GamePadState[4, 2];
		}


		public override void Update(GameTime gameTime) {
			for (int i = 0; i <= 3; i++) {
				PlayerIndex plyIndex = (PlayerIndex)i;

				gamePadStates[i, 0] = GamePad.GetState(plyIndex);
				GamePadButtons newButtons = gamePadStates[i, 0].Buttons;
				GamePadButtons oldButtons = gamePadStates[i, 1].Buttons;

				// 切断だったらイベント呼び出し
				if(gamePadStates[i, 1].IsConnected && !gamePadStates[i, 0].IsConnected) {
					if(EventFuncDisconnect != null) {
						EventFuncDisconnect(plyIndex);
					}
				}
				else if((oldButtons.A == ButtonState.Released && oldButtons.Start == ButtonState.Released) &&
					(newButtons.A == ButtonState.Pressed || newButtons.Start == ButtonState.Pressed)) {
					// A or Start counts only when both were released on the previous update, so
					// pressing one while the other is held fires nothing.
					if(EventFuncPushAorStart != null) {
						EventFuncPushAorStart(plyIndex);
					}
				}
				else if(oldButtons.B == ButtonState.Released && newButtons.B == ButtonState.Pressed) {
					if(EventFuncPushB != null) {
						EventFuncPushB(plyIndex);
					}
				}
				else if(oldButtons.Back == ButtonState.Released && newButtons.Back == ButtonState.Pressed) {
					if(EventFuncPushBack != null) {
						EventFuncPushBack(plyIndex);
					}
				}
				// Must run after the checks above; it makes this state the baseline so the next
				// update sees only new presses, not held buttons.
				gamePadStates[i, 1] = gamePadStates[i, 0];
			}

			base.Update(gameTime);
		}

		public delegate void EventFunc(PlayerIndex plyIndex);
	}
}
