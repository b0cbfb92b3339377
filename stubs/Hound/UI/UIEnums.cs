// Replacement for the Hound UI enums and callback delegates.
namespace Hound.UI
{
    /// <summary>
    /// How a button was pushed. The affirmative names share one value (the pad's decision button,
    /// Hound.VirtualPad.Decision); Return/Cancel is the cancel button; Up fires when the decision
    /// button is let go; Disable takes no push.
    /// </summary>
    public enum PadPressType
    {
        Decide = 0,
        Decision = 0,
        Click = 0,
        Ok = 0,
        Press = 0,
        Enter = 0,
        Touch = 0,
        Return = 1,
        Cancel = 1,
        Up = 2,
        Disable = 3,
    }

    /// <summary>How ChangeFocus moves the focus (with or without animation); the stand-in moves it at once.</summary>
    public enum UINaviType
    {
        Auto,
        None,
        Overwrite,
    }

    /// <summary>The transition a scene change plays; the stand-in changes at once whatever the preset.</summary>
    public enum NamedFramePresetType
    {
        FinalStep,
        ReturnIn,
    }

    public struct UIPushEventArg
    {
        public PadPressType Type;
    }

    public delegate void UIButtonCallBack(object sender, ref UIPushEventArg arg);

    public delegate void UIChangeFocusCallBack(object sender, ref UIPushEventArg arg);

    public delegate void UITransitionCallBack(object sender, ref UIPushEventArg arg);
}
