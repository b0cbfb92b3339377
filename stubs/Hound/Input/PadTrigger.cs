// Replacement for Hound.Input.PadTrigger: one pad's previous and current state, compared for edges.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Hound.Input
{
    public class PadTrigger : GameComponent
    {
        const float StickThreshold = 0.5f;

        readonly PlayerIndex index;
        GamePadState previous;
        GamePadState current;

        public PadTrigger(Game game, PlayerIndex index) : base(game)
        {
            this.index = index;
        }

        public GamePadState State
        {
            get { return current; }
        }

        public override void Initialize()
        {
            // A button already held when the trigger starts does not count as a press.
            current = GamePad.GetState(index);
            previous = current;
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            previous = current;
            current = GamePad.GetState(index);
            base.Update(gameTime);
        }

        public bool IsPress(Buttons button)
        {
            return current.IsButtonDown(button) && !previous.IsButtonDown(button);
        }

        public bool IsLeftStickLeft()
        {
            return current.ThumbSticks.Left.X < -StickThreshold && previous.ThumbSticks.Left.X >= -StickThreshold;
        }

        public bool IsLeftStickRight()
        {
            return current.ThumbSticks.Left.X > StickThreshold && previous.ThumbSticks.Left.X <= StickThreshold;
        }
    }
}
