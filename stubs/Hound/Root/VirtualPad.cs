// Replacement for Hound.VirtualPad: the abstract pad buttons; their values line up with PadPressType.
namespace Hound
{
    public enum VirtualPad
    {
        Decision = 0,
        Cancel = 1,
    }
}
