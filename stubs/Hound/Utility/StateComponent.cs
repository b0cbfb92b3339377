// Replacement for Hound's StateComponent<T>: a state machine component that runs the current state's function each update.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Hound.Utility
{
    public delegate void StateUpdateFunction(GameTime gameTime);

    public class StateComponent<T> : GameComponent
    {
        readonly List<KeyValuePair<T, StateUpdateFunction>> functions = new List<KeyValuePair<T, StateUpdateFunction>>();
        bool pending;
        T nextState;
        double waitMs;

        public StateComponent(Game game)
            : base(game)
        {
        }

        // Tells whether two states are the same (0 when equal); EqualityComparer is used when unset.
        public Comparison<T> CompareFunc { get; set; }

        public T State { get; private set; }

        public void AddStateFunction(T state, StateUpdateFunction function)
        {
            functions.Add(new KeyValuePair<T, StateUpdateFunction>(state, function));
        }

        public void ChangeState(T state)
        {
            ChangeState(state, 0);
        }

        // The switch happens on the first update after waitMs milliseconds of game time; while it
        // is pending no state function runs, and a later call replaces the pending one.
        public void ChangeState(T state, int waitMs)
        {
            pending = true;
            nextState = state;
            this.waitMs = waitMs;
        }

        public override void Update(GameTime gameTime)
        {
            if (pending)
            {
                waitMs -= gameTime.ElapsedGameTime.TotalMilliseconds;
                if (waitMs > 0)
                    return;
                pending = false;
                State = nextState;
            }
            StateUpdateFunction function = Find(State);
            if (function != null)
                function(gameTime);
            base.Update(gameTime);
        }

        StateUpdateFunction Find(T state)
        {
            foreach (KeyValuePair<T, StateUpdateFunction> pair in functions)
            {
                bool same = CompareFunc != null
                    ? CompareFunc(pair.Key, state) == 0
                    : EqualityComparer<T>.Default.Equals(pair.Key, state);
                if (same)
                    return pair.Value;
            }
            return null;
        }
    }
}
