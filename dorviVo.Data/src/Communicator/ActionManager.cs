using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Communicator.Action
{
    /// <summary>
    /// A worker thread that runs queued work one item after the other.
    /// </summary>
    public class RequestAction : IDisposable
    {
        private readonly BlockingCollection<System.Action> mQueue = new BlockingCollection<System.Action>();
        private readonly Thread mThread;

        public RequestAction(string name)
        {
            mThread = new Thread(() =>
            {
                foreach (var work in mQueue.GetConsumingEnumerable())
                    work();
            }) { IsBackground = true, Name = name };
            mThread.Start();
        }

        public bool IsDisposed => mQueue.IsAddingCompleted;

        public void Enqueue(System.Action work)
        {
            mQueue.Add(work);
        }

        public void Dispose()
        {
            mQueue.CompleteAdding();
            if (Thread.CurrentThread != mThread)
                mThread.Join();
        }
    }

    /// <summary>
    /// Hands out the named actions, each created on first use and again after it was disposed.
    /// </summary>
    public class ActionManager
    {
        public static ActionManager Instance { get; } = new ActionManager();

        private readonly Dictionary<string, RequestAction> mActions = new Dictionary<string, RequestAction>();

        public RequestAction GetAction(string name)
        {
            lock (mActions)
            {
                if (!mActions.TryGetValue(name, out var action) || action.IsDisposed)
                    mActions[name] = action = new RequestAction(name);
                return action;
            }
        }
    }
}
