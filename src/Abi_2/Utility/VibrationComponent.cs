using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Abi_2.Utility
{
	/// <summary>
	/// Drives one pad's two motors from timers in milliseconds. Each motor keeps its level until
	/// its own timer runs out.
	/// </summary>
	public class VibrationComponent : GameComponent
	{
		private PlayerIndex padindex;
		private float leftMotor;
		private float rightMotor;
		private int leftTime;
		private int rightTime;

		public VibrationComponent(Game game, PlayerIndex padindex)
			: base(game)
		{
			this.padindex = padindex;
		}

		/// <summary>
		/// Allows the game component to perform any initialization it needs to before starting
		/// to run.  This is where it can query for any required services and load content.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Releases the resources used by the VibrationComponent object, and optionally releases
		/// the managed resources.
		/// </summary>
		/// <param name="disposing">If true, managed resources should be released;
		/// otherwise, only unmanaged resources should be released.</param>
		protected override void Dispose(bool disposing)
		{
			// パッドのモーター動作を停止させて解放時に終了
			GamePad.SetVibration(padindex, 0, 0);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Allows the game component to update itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Update(GameTime gameTime)
		{
			if (leftTime > 0)
			{
				// Elapsed time is truncated to whole milliseconds, so a 16.67 ms frame counts as
				// 16 and the vibration runs slightly longer than asked.
				leftTime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
				if (leftTime <= 0)
				{
					leftMotor = 0;
					// Clamping to zero stops the timer, and later frames then skip this block.
					leftTime = 0;
				}
			}
			if (rightTime > 0)
			{
				rightTime -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
				if (rightTime <= 0)
				{
					rightMotor = 0;
					rightTime = 0;
				}
			}

			// パッドのモーター動作の更新
			GamePad.SetVibration(padindex, leftMotor, rightMotor);
			base.Update(gameTime);
		}

		/// <summary>
		/// Vibrate a motor manually.
		/// </summary>
		/// <param name="type">モーータイプ</param>
		/// <param name="level">レベル</param>
		/// <param name="time">時間[ms]</param>
		public void Set(MotorType type, float level, int time)
		{
			if (type == MotorType.Left)
			{
				leftMotor = level;
				leftTime = time;
			}
			else
			{
				rightMotor = level;
				rightTime = time;
			}
		}
	}
}
