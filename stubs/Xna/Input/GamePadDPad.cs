// Stand-in for XNA 3.1 GamePadDPad.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadDPad
    {
        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
        {
            Up = upValue;
            Down = downValue;
            Left = leftValue;
            Right = rightValue;
        }

        public ButtonState Up { get; }
        public ButtonState Down { get; }
        public ButtonState Left { get; }
        public ButtonState Right { get; }
    }
}
