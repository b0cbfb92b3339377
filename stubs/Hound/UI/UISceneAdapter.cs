// Replacement for Hound.UI.UISceneAdapter: one running UI scene (its node adapters, focus, pad input and links).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hound.UI
{
    public class UISceneAdapter
    {
        const float StickThreshold = 0.5f;

        // Scenes that links in the UI data can reach, by name.
        static readonly Dictionary<string, UISceneAdapter> linkScenes = new Dictionary<string, UISceneAdapter>();

        readonly NodeData scene;
        readonly Dictionary<string, UINodeAdapter> adapters = new Dictionary<string, UINodeAdapter>();
        readonly Dictionary<NodeData, UINodeAdapter> byNode = new Dictionary<NodeData, UINodeAdapter>();
        readonly List<UINodeAdapter> order = new List<UINodeAdapter>();
        readonly GamePadState[] previous = new GamePadState[4];
        UIButtonNodeAdapter armed;

        public UISceneAdapter(NodeData scene)
        {
            if (scene == null)
                throw new ArgumentNullException("scene");
            this.scene = scene;
            PadIndexs = new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
            PlayerCount = 4;
            foreach (NodeData child in scene.Nodes)
                Build(child);
        }

        void Build(NodeData node)
        {
            UINodeAdapter adapter;
            if (node is ButtonNode)
                adapter = new UIButtonNodeAdapter(this, node);
            else if (node is TextNode)
                adapter = new UITextNodeAdapter(this, node);
            else if (node is LocalizedTextNode)
                adapter = new UILocalizedTextNodeAdapter(this, node);
            else if (node is CursorNode)
                adapter = new UICursorNodeAdapter(this, node);
            else
                adapter = new UINodeAdapter(this, node);
            byNode[node] = adapter;
            order.Add(adapter);
            if (!string.IsNullOrEmpty(node.Name))
                adapters[node.Name] = adapter;
            foreach (NodeData child in node.Nodes)
                Build(child);
        }

        public Dictionary<string, UINodeAdapter> Adapters
        {
            get { return adapters; }
        }

        /// <summary>The pads that drive this scene; the first PlayerCount of them are read.</summary>
        public PlayerIndex[] PadIndexs { get; private set; }

        public int PlayerCount { get; set; }

        public NodeData NodeData
        {
            get { return scene; }
        }

        /// <summary>Offset of the whole scene on the screen.</summary>
        public Vector2 Position { get; set; }

        internal Vector2 Origin
        {
            get { return Position; }
        }

        public UINodeAdapter Focus { get; private set; }

        /// <summary>True while the scene runs in a UIManager.</summary>
        public bool IsEnable
        {
            get { return Manager != null; }
        }

        internal UIManager Manager { get; set; }

        public event UIChangeFocusCallBack ChangeFocusEvent;

        /// <summary>Raised when the scene appears.</summary>
        public event UITransitionCallBack TransFromCallBack;

        /// <summary>Raised when the scene goes away.</summary>
        public event UITransitionCallBack TransToCallBack;

        public static void SetLinkScene(UISceneAdapter scene)
        {
            linkScenes[scene.NodeData.Name] = scene;
        }

        public void ChangeFocus(string name, UINaviType mode)
        {
            // Moves at once whatever the mode; only moves made with the pad raise ChangeFocusEvent.
            UINodeAdapter target;
            if (name != null && adapters.TryGetValue(name, out target))
                Focus = target;
        }

        /// <summary>Leaves this scene for the linked scene of that name, or just closes it when name is null.</summary>
        public void ChangeScene(string name, NamedFramePresetType preset)
        {
            if (Manager == null)
                return;
            UISceneAdapter target = null;
            if (name != null && !linkScenes.TryGetValue(name, out target))
                return;
            Manager.Replace(this, target);
        }

        public void Dispose()
        {
            if (Manager != null)
                Manager.Remove(this, false);
            foreach (KeyValuePair<string, UISceneAdapter> pair in new List<KeyValuePair<string, UISceneAdapter>>(linkScenes))
            {
                if (pair.Value == this)
                    linkScenes.Remove(pair.Key);
            }
        }

        internal void Enter()
        {
            // Buttons held when the scene appears do not count as presses in it.
            for (int i = 0; i < previous.Length; i++)
                previous[i] = GamePad.GetState((PlayerIndex)i);
            armed = null;
            Focus = DefaultFocus();
            UIPushEventArg arg = new UIPushEventArg();
            UITransitionCallBack handler = TransFromCallBack;
            if (handler != null)
                handler(this, ref arg);
        }

        internal void Leave()
        {
            armed = null;
            UIPushEventArg arg = new UIPushEventArg();
            UITransitionCallBack handler = TransToCallBack;
            if (handler != null)
                handler(this, ref arg);
        }

        UINodeAdapter DefaultFocus()
        {
            SceneNode root = scene as SceneNode;
            UINodeAdapter first;
            if (root != null && root.Focus != null && adapters.TryGetValue(root.Focus, out first))
                return first;
            foreach (UINodeAdapter adapter in order)
            {
                if (adapter.CanFocus)
                    return adapter;
            }
            return null;
        }

        void RaiseFocus()
        {
            UIPushEventArg arg = new UIPushEventArg();
            UIChangeFocusCallBack handler = ChangeFocusEvent;
            if (handler != null)
                handler(this, ref arg);
        }

        internal void UpdateInput()
        {
            int count = Math.Min(PlayerCount, PadIndexs.Length);
            for (int i = 0; i < count && Manager != null; i++)
            {
                PlayerIndex pad = PadIndexs[i];
                GamePadState now = GamePad.GetState(pad);
                GamePadState before = previous[(int)pad];
                previous[(int)pad] = now;
                HandlePad(now, before);
            }
        }

        void HandlePad(GamePadState now, GamePadState before)
        {
            // A and Start both decide, as the game's entry (PlayerManager.EntryPlayer) takes either.
            if (Decide(now) && !Decide(before))
            {
                UIButtonNodeAdapter button = Focus as UIButtonNodeAdapter;
                if (button != null && button.Enable)
                {
                    PadPressType type = ((ButtonNode)button.NodeData).PressType;
                    if (type == PadPressType.Up)
                        armed = button;
                    else if (type != PadPressType.Disable)
                        Push(button, type);
                }
                return;
            }
            if (armed != null && Decide(before) && !Decide(now))
            {
                UIButtonNodeAdapter button = armed;
                armed = null;
                if (button == Focus && button.Enable && ((ButtonNode)button.NodeData).PressType == PadPressType.Up)
                    Push(button, PadPressType.Up);
                return;
            }
            if (Pressed(now, before, Buttons.B))
            {
                SceneNode root = scene as SceneNode;
                UINodeAdapter cancel;
                if (root != null && root.Cancel != null && adapters.TryGetValue(root.Cancel, out cancel) && cancel is UIButtonNodeAdapter)
                    Push((UIButtonNodeAdapter)cancel, PadPressType.Return);
                return;
            }
            if (Direction(now, 0) && !Direction(before, 0))
                Move(0);
            else if (Direction(now, 1) && !Direction(before, 1))
                Move(1);
            else if (Direction(now, 2) && !Direction(before, 2))
                Move(2);
            else if (Direction(now, 3) && !Direction(before, 3))
                Move(3);
        }

        static bool Decide(GamePadState state)
        {
            return state.IsButtonDown(Buttons.A) || state.IsButtonDown(Buttons.Start);
        }

        static bool Pressed(GamePadState now, GamePadState before, Buttons button)
        {
            return now.IsButtonDown(button) && !before.IsButtonDown(button);
        }

        // 0 up, 1 down, 2 left, 3 right: the D-pad or the left stick past half way.
        static bool Direction(GamePadState state, int direction)
        {
            Vector2 stick = state.ThumbSticks.Left;
            switch (direction)
            {
                case 0: return state.DPad.Up == ButtonState.Pressed || stick.Y > StickThreshold;
                case 1: return state.DPad.Down == ButtonState.Pressed || stick.Y < -StickThreshold;
                case 2: return state.DPad.Left == ButtonState.Pressed || stick.X < -StickThreshold;
                default: return state.DPad.Right == ButtonState.Pressed || stick.X > StickThreshold;
            }
        }

        void Push(UIButtonNodeAdapter button, PadPressType type)
        {
            UIPushEventArg arg = new UIPushEventArg();
            arg.Type = type;
            UIManager manager = Manager;
            button.RaisePush(ref arg);
            if (manager != null)
                manager.QueuePushEnd(button, arg);
            string link = ((ButtonNode)button.NodeData).Link;
            if (!string.IsNullOrEmpty(link) && Manager != null)
                ChangeScene(link, NamedFramePresetType.FinalStep);
        }

        void Move(int direction)
        {
            UINodeAdapter start = Focus;
            UINodeAdapter target = null;
            if (start == null)
            {
                target = DefaultFocus();
            }
            else
            {
                string name = NaviName(start.NodeData, direction);
                if (!string.IsNullOrEmpty(name))
                {
                    // Follow the named chain past nodes that cannot take the focus.
                    UINodeAdapter step = start;
                    for (int guard = 0; guard < order.Count && !string.IsNullOrEmpty(name); guard++)
                    {
                        if (!adapters.TryGetValue(name, out step) || step == start)
                            break;
                        if (step.CanFocus)
                        {
                            target = step;
                            break;
                        }
                        name = NaviName(step.NodeData, direction);
                    }
                }
                else
                {
                    int delta = direction == 0 || direction == 2 ? -1 : 1;
                    int index = order.IndexOf(start);
                    for (int n = 1; n < order.Count; n++)
                    {
                        UINodeAdapter candidate = order[((index + delta * n) % order.Count + order.Count) % order.Count];
                        if (candidate.CanFocus)
                        {
                            target = candidate;
                            break;
                        }
                    }
                }
            }
            if (target != null && target != Focus)
            {
                Focus = target;
                RaiseFocus();
            }
        }

        static string NaviName(NodeData node, int direction)
        {
            switch (direction)
            {
                case 0: return node.Up;
                case 1: return node.Down;
                case 2: return node.Left;
                default: return node.Right;
            }
        }

        internal void Draw(SpriteBatch batch)
        {
            if (!scene.Visible)
                return;
            DrawChildren(batch, scene, Origin + scene.Position);
        }

        void DrawChildren(SpriteBatch batch, NodeData parent, Vector2 origin)
        {
            foreach (NodeData child in parent.Nodes)
            {
                if (!child.Visible)
                    continue;
                byNode[child].Draw(batch, origin);
                DrawChildren(batch, child, origin + child.Position);
            }
        }
    }
}
