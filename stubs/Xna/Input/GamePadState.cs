// Stand-in for XNA 3.1 GamePadState: what one pad holds in the current frame.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadState
    {
        // A stick or trigger past this counts as the matching Buttons value in IsButtonDown.
        const float Threshold = 0.5f;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            Buttons held = 0;
            if (buttons != null)
                foreach (Buttons button in buttons)
                    held |= button;
            ThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            Triggers = new GamePadTriggers(leftTrigger, rightTrigger);
            Buttons = new GamePadButtons(held);
            DPad = new GamePadDPad(Get(held, Input.Buttons.DPadUp), Get(held, Input.Buttons.DPadDown),
                Get(held, Input.Buttons.DPadLeft), Get(held, Input.Buttons.DPadRight));
            IsConnected = true;
        }

        public GamePadButtons Buttons { get; }
        public GamePadDPad DPad { get; }
        public GamePadThumbSticks ThumbSticks { get; }
        public GamePadTriggers Triggers { get; }
        /// <summary>
        /// Settable within the assembly, unlike the public XNA property, so that GamePad.GetState
        /// can mark stored states connected.
        /// </summary>
        public bool IsConnected { get; internal set; }

        public bool IsButtonDown(Buttons button)
        {
            return (Held() & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (Held() & button) == 0;
        }

        // Every button, direction, trigger and stick direction held, as Buttons flags.
        Buttons Held()
        {
            Buttons held = 0;
            if (Buttons.A == ButtonState.Pressed) held |= Input.Buttons.A;
            if (Buttons.B == ButtonState.Pressed) held |= Input.Buttons.B;
            if (Buttons.X == ButtonState.Pressed) held |= Input.Buttons.X;
            if (Buttons.Y == ButtonState.Pressed) held |= Input.Buttons.Y;
            if (Buttons.Back == ButtonState.Pressed) held |= Input.Buttons.Back;
            if (Buttons.Start == ButtonState.Pressed) held |= Input.Buttons.Start;
            if (Buttons.BigButton == ButtonState.Pressed) held |= Input.Buttons.BigButton;
            if (Buttons.LeftShoulder == ButtonState.Pressed) held |= Input.Buttons.LeftShoulder;
            if (Buttons.RightShoulder == ButtonState.Pressed) held |= Input.Buttons.RightShoulder;
            if (Buttons.LeftStick == ButtonState.Pressed) held |= Input.Buttons.LeftStick;
            if (Buttons.RightStick == ButtonState.Pressed) held |= Input.Buttons.RightStick;
            if (DPad.Up == ButtonState.Pressed) held |= Input.Buttons.DPadUp;
            if (DPad.Down == ButtonState.Pressed) held |= Input.Buttons.DPadDown;
            if (DPad.Left == ButtonState.Pressed) held |= Input.Buttons.DPadLeft;
            if (DPad.Right == ButtonState.Pressed) held |= Input.Buttons.DPadRight;
            // The test is strictly greater, so a trigger at exactly 0.5 is not down, while the
            // script's LT and RT give 1.
            if (Triggers.Left > Threshold) held |= Input.Buttons.LeftTrigger;
            if (Triggers.Right > Threshold) held |= Input.Buttons.RightTrigger;
            Vector2 left = ThumbSticks.Left, right = ThumbSticks.Right;
            // A left stick at (0.6, -0.2) adds only LeftThumbstickRight, since -0.2 is not below
            // -0.5.
            if (left.X < -Threshold) held |= Input.Buttons.LeftThumbstickLeft;
            if (left.X > Threshold) held |= Input.Buttons.LeftThumbstickRight;
            if (left.Y > Threshold) held |= Input.Buttons.LeftThumbstickUp;
            if (left.Y < -Threshold) held |= Input.Buttons.LeftThumbstickDown;
            if (right.X < -Threshold) held |= Input.Buttons.RightThumbstickLeft;
            if (right.X > Threshold) held |= Input.Buttons.RightThumbstickRight;
            if (right.Y > Threshold) held |= Input.Buttons.RightThumbstickUp;
            if (right.Y < -Threshold) held |= Input.Buttons.RightThumbstickDown;
            return held;
        }

        static ButtonState Get(Buttons held, Buttons button)
        {
            return (held & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
