// Replacement for Hound's ThreadPool: a game service whose worker threads run the queued UpdateFunction jobs when Start is called.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Hound.Utility
{
    public class ThreadPool : GameComponent
    {
        readonly object sync = new object();
        readonly List<UpdateFunction> queued = new List<UpdateFunction>();
        readonly Queue<KeyValuePair<UpdateFunction, GameTime>> running = new Queue<KeyValuePair<UpdateFunction, GameTime>>();
        readonly Thread[] threads;
        int outstanding;
        Exception failure;
        bool stopping;

        public ThreadPool(Game game, int threadCount)
            : base(game)
        {
            if (threadCount < 1)
                threadCount = 1;
            threads = new Thread[threadCount];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(Work) { IsBackground = true, Name = "Hound.ThreadPool " + i };
                threads[i].Start();
            }
            // The game's users look the pool up as a service.
            if (game.Services.GetService(typeof(ThreadPool)) == null)
                game.Services.AddService(typeof(ThreadPool), this);
        }

        public ThreadPool(Game game)
            : this(game, 3)
        {
        }

        // Queues a job; it runs at the next Start.
        public void AddQueue(UpdateFunction function)
        {
            if (function == null)
                throw new ArgumentNullException("function");
            lock (sync)
                queued.Add(function);
        }

        // Hands the queued jobs to the threads; with wait, returns once all of them have run
        // (and rethrows the first exception a job threw).
        public void Start(GameTime gameTime, bool wait)
        {
            lock (sync)
            {
                if (stopping)
                    throw new ObjectDisposedException("ThreadPool");
                foreach (UpdateFunction f in queued)
                {
                    running.Enqueue(new KeyValuePair<UpdateFunction, GameTime>(f, gameTime));
                    outstanding++;
                }
                queued.Clear();
                Monitor.PulseAll(sync);
                if (!wait)
                    return;
                while (outstanding > 0)
                    Monitor.Wait(sync);
                Exception e = failure;
                failure = null;
                if (e != null)
                    ExceptionDispatchInfo.Capture(e).Throw();
            }
        }

        void Work()
        {
            while (true)
            {
                KeyValuePair<UpdateFunction, GameTime> job;
                lock (sync)
                {
                    while (running.Count == 0 && !stopping)
                        Monitor.Wait(sync);
                    if (stopping)
                        return;
                    job = running.Dequeue();
                }
                try
                {
                    job.Key(job.Value);
                }
                catch (Exception e)
                {
                    lock (sync)
                    {
                        if (failure == null)
                            failure = e;
                    }
                }
                lock (sync)
                {
                    outstanding--;
                    Monitor.PulseAll(sync);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (sync)
                {
                    if (stopping)
                        return;
                    stopping = true;
                    running.Clear();
                    outstanding = 0;
                    Monitor.PulseAll(sync);
                }
                foreach (Thread t in threads)
                    t.Join();
                if (Game.Services.GetService(typeof(ThreadPool)) == this)
                    Game.Services.RemoveService(typeof(ThreadPool));
            }
            base.Dispose(disposing);
        }
    }
}
