// Stands in for the RSG promise library (C-Sharp-Promise): the value-carrying IPromise<T> and
// Promise<T>, written from the game's callers. Callbacks run synchronously when the promise settles.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise<PromisedT>
    {
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
        void Done(Action<PromisedT> onResolved);

        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<PromisedT, IPromise> onResolved);
        IPromise Then(Action<PromisedT> onResolved);
    }

    public class Promise<PromisedT> : IPromise<PromisedT>, IChainedPromise
    {
        private SettleState _state = SettleState.Pending;
        private PromisedT _value;
        private Exception _rejection;
        private List<Action<PromisedT>> _resolveHandlers = new List<Action<PromisedT>>();
        private List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();

        object IChainedPromise.Source { get; set; }

        void IChainedPromise.Fail(Exception exception)
        {
            if (_state == SettleState.Pending)
            {
                Reject(exception);
            }
        }

        public void Resolve(PromisedT value)
        {
            if (_state != SettleState.Pending)
            {
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + _state);
            }
            _state = SettleState.Resolved;
            _value = value;
            List<Action<PromisedT>> handlers = _resolveHandlers;
            _resolveHandlers = null;
            _rejectHandlers = null;
            foreach (Action<PromisedT> handler in handlers)
            {
                handler(value);
            }
        }

        public void Reject(Exception exception)
        {
            if (_state != SettleState.Pending)
            {
                throw new InvalidOperationException("Attempt to reject a promise that is already in state: " + _state);
            }
            _state = SettleState.Rejected;
            _rejection = exception;
            List<Action<Exception>> handlers = _rejectHandlers;
            _resolveHandlers = null;
            _rejectHandlers = null;
            foreach (Action<Exception> handler in handlers)
            {
                handler(exception);
            }
        }

        /// <summary>
        /// Calls one of the two handlers when the promise settles, or at once if it already has.
        /// </summary>
        internal void Listen(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            switch (_state)
            {
                case SettleState.Pending:
                    _resolveHandlers.Add(onResolved);
                    _rejectHandlers.Add(onRejected);
                    break;
                case SettleState.Resolved:
                    onResolved(_value);
                    break;
                default:
                    onRejected(_rejection);
                    break;
            }
        }

        private R Chain<R>(R result, Action<R, PromisedT> onResolved, Action<R, Exception> onRejected) where R : IChainedPromise
        {
            result.Source = this;
            Listen(
                value => PromiseChain.Run(result, () => onResolved(result, value)),
                exception => PromiseChain.Run(result, () => onRejected(result, exception)));
            return result;
        }

        /// <summary>
        /// Resolves with every value, in the order of the given promises, once all have resolved;
        /// rejects with the first rejection.
        /// </summary>
        public static IPromise<IEnumerable<PromisedT>> All(params IPromise<PromisedT>[] promises)
        {
            Promise<IEnumerable<PromisedT>> result = new Promise<IEnumerable<PromisedT>>();
            PromisedT[] values = new PromisedT[promises.Length];
            int remaining = promises.Length;
            if (remaining == 0)
            {
                result.Resolve(values);
                return result;
            }
            // Every promise passed in must be this stub's Promise<PromisedT>. The cast below
            // throws InvalidCastException for any other IPromise<PromisedT>, which RSG accepts.
            for (int i = 0; i < promises.Length; i++)
            {
                int index = i;
                ((Promise<PromisedT>)promises[i]).Listen(
                    value =>
                    {
                        values[index] = value;
                        remaining--;
                        if (remaining == 0 && result._state == SettleState.Pending)
                        {
                            result.Resolve(values);
                        }
                    },
                    exception =>
                    {
                        if (result._state == SettleState.Pending)
                        {
                            result.Reject(exception);
                        }
                    });
            }
            return result;
        }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            // An exception thrown by either handler is printed to the console. RSG sends it to its
            // static Promise.UnhandledException event instead.
            Listen(
                value => ReportIfThrows(() => onResolved(value)),
                exception => ReportIfThrows(() => onRejected(exception)));
        }

        public void Done(Action<PromisedT> onResolved)
        {
            Listen(value => ReportIfThrows(() => onResolved(value)), PromiseChain.ReportUnhandled);
        }

        private static void ReportIfThrows(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                PromiseChain.ReportUnhandled(exception);
            }
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved)
        {
            return Chain(new Promise<ConvertedT>(),
                (result, value) => PromiseChain.Follow(onResolved(value), result),
                (result, exception) => result.Reject(exception));
        }

        public IPromise Then(Func<PromisedT, IPromise> onResolved)
        {
            return Chain(new Promise(),
                (result, value) => PromiseChain.Follow(onResolved(value), result),
                (result, exception) => result.Reject(exception));
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            return Chain(new Promise(),
                (result, value) =>
                {
                    onResolved(value);
                    result.Resolve();
                },
                (result, exception) => result.Reject(exception));
        }
    }
}
