// Stands in for the RSG promise library's PromiseTimer: waits that resolve as the owner ticks
// Update with elapsed time; the timer has no clock of its own.
using System;
using System.Collections.Generic;

namespace RSG
{
    public class PromiseTimer
    {
        private class Wait
        {
            public Promise promise;
            public float timeStarted;
            public float duration;
        }

        private float _currentTime;
        private readonly List<Wait> _waiting = new List<Wait>();

        /// <summary>
        /// Resolves once Update has advanced the timer by the given seconds.
        /// </summary>
        public IPromise WaitFor(float seconds)
        {
            Wait wait = new Wait
            {
                promise = new Promise(),
                timeStarted = _currentTime,
                duration = seconds
            };
            _waiting.Add(wait);
            return wait.promise;
        }

        /// <summary>
        /// Cancels the wait behind the given promise: the wait itself or a promise chained from it
        /// (as `WaitFor(...).Then(...)` returns). The wait is rejected, so its callbacks never run.
        /// Returns false when no pending wait is found.
        /// </summary>
        public bool Cancel(IPromise promise)
        {
            object current = promise;
            while (current != null)
            {
                Wait wait = _waiting.Find(w => ReferenceEquals(w.promise, current));
                if (wait != null)
                {
                    _waiting.Remove(wait);
                    wait.promise.Reject(new OperationCanceledException("Promise was cancelled by user."));
                    return true;
                }
                IChainedPromise chained = current as IChainedPromise;
                current = chained != null ? chained.Source : null;
            }
            return false;
        }

        /// <summary>
        /// Advances the timer and resolves every wait whose time has come, in the order they began.
        /// </summary>
        public void Update(float deltaTime)
        {
            _currentTime += deltaTime;
            foreach (Wait wait in _waiting.ToArray())
            {
                if (!_waiting.Contains(wait))
                {
                    continue;
                }
                if (_currentTime - wait.timeStarted >= wait.duration)
                {
                    _waiting.Remove(wait);
                    wait.promise.Resolve();
                }
            }
        }
    }
}
