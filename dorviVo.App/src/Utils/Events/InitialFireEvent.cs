using System;
using System.Collections.Generic;
using System.Linq;

namespace dorviVo.App.Utils.Events
{
    /// <summary>
    /// An event that hands its current value to each handler: once at once when the handler is
    /// registered, and again on every <see cref="Invoke"/>, on the invoking thread.
    /// </summary>
    /// <typeparam name="T">type of the value</typeparam>
    public class InitialFireEvent<T>
    {
        private readonly Func<T> mValueGetter;

        private readonly List<KeyValuePair<object, Action<T>>> mHandlers = new List<KeyValuePair<object, Action<T>>>();

        public InitialFireEvent(Func<T> valueGetter)
        {
            mValueGetter = valueGetter;
        }

        /// <summary>
        /// Registers a handler for an owner and calls it with the current value.
        /// </summary>
        public void Register(object owner, Action<T> handler)
        {
            lock (mHandlers)
            {
                mHandlers.Add(new KeyValuePair<object, Action<T>>(owner, handler));
            }

            handler(mValueGetter());
        }

        /// <summary>
        /// Removes every handler the owner registered.
        /// </summary>
        public void Unregister(object owner)
        {
            lock (mHandlers)
            {
                mHandlers.RemoveAll(h => h.Key == owner);
            }
        }

        /// <summary>
        /// Calls every handler with the current value.
        /// </summary>
        public void Invoke()
        {
            Action<T>[] handlers;
            lock (mHandlers)
            {
                handlers = mHandlers.Select(h => h.Value).ToArray();
            }

            T value = mValueGetter();
            foreach (Action<T> handler in handlers)
            {
                handler(value);
            }
        }
    }
}
