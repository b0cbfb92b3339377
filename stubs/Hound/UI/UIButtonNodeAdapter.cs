// Replacement for Hound.UI.UIButtonNodeAdapter: a button of a running UI scene and its push events.
namespace Hound.UI
{
    public class UIButtonNodeAdapter : UINodeAdapter
    {
        internal UIButtonNodeAdapter(UISceneAdapter scene, NodeData node) : base(scene, node)
        {
        }

        public event UIButtonCallBack PushEvent;

        /// <summary>Raised on the UI update after the push (the push's frame has ended).</summary>
        public event UIButtonCallBack PushEndEvent;

        /// <summary>True from the push until the UI manager's next update.</summary>
        public bool IsPush { get; internal set; }

        internal void RaisePush(ref UIPushEventArg arg)
        {
            IsPush = true;
            UIButtonCallBack handler = PushEvent;
            if (handler != null)
                handler(this, ref arg);
        }

        internal void RaisePushEnd(ref UIPushEventArg arg)
        {
            IsPush = false;
            UIButtonCallBack handler = PushEndEvent;
            if (handler != null)
                handler(this, ref arg);
        }
    }
}
