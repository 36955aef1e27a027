/*
 * Passes each reported exception to every subscribed IObserver<Exception>. Subscribing returns a
 * handle whose Dispose detaches that observer, and Dispose on the observable completes and removes
 * all remaining observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dorviVo.Base.Utils
{
    public class ExceptionObservable : IObservable<Exception>
    {
        #region Class variables

        private List<IObserver<Exception>> _observers;

        #endregion

        #region Properties

        #endregion

        #region Events

        #endregion

        #region Construction and destruction

        public ExceptionObservable() { this._observers = new List<IObserver<Exception>>(); }

        #endregion

        #region Public class methods

        public void Notify(Exception e)
        {
            // Iterates over a snapshot, so an observer can unsubscribe inside OnNext without
            // breaking the loop.
            foreach (IObserver<Exception> observer in _observers.ToArray())
                observer.OnNext(e);
        }

        public IDisposable Subscribe(IObserver<Exception> observer)
        {
            // There is no duplicate check: an observer added twice is notified twice and needs
            // both handles disposed.
            _observers.Add(observer);
            return new Unsubscriber(_observers, observer);
        }

        public void Dispose()
        {
            // Contains is checked again because an earlier OnCompleted may already have
            // unsubscribed a later observer.
            foreach (IObserver<Exception> o in _observers.ToArray())
                if (_observers.Contains(o))
                    o.OnCompleted();

            _observers.Clear();
        }

        #endregion

        #region Class helper methods

        #endregion

        #region Private classes

        private class Unsubscriber : IDisposable
        {
            private List<IObserver<Exception>> _observers;
            private IObserver<Exception> _observer;

            public Unsubscriber(List<IObserver<Exception>> observers, IObserver<Exception> observer)
            {
                this._observers = observers;
                this._observer = observer;
            }

            public void Dispose()
            {
                // List.Remove drops only one occurrence. After the observable's Dispose has
                // cleared the list, this call does nothing.
                if (_observer != null && _observers.Contains(_observer))
                    _observers.Remove(_observer);
            }
        }

        #endregion
    }
}
