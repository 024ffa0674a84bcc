// Stands in for the RSG promise library (C-Sharp-Promise): the non-generic IPromise and Promise,
// written from the game's callers. Callbacks run synchronously when the promise settles.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise
    {
        void Done(Action onResolved);

        IPromise Catch(Action<Exception> onRejected);

        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Then(Action onResolved);
    }

    /// <summary>
    /// What the chaining code needs of any promise: the promise it was chained from (so a timer
    /// wait can be cancelled through a promise derived from it) and a way to reject it when a
    /// callback throws.
    /// </summary>
    internal interface IChainedPromise
    {
        object Source { get; set; }
        void Fail(Exception exception);
    }

    internal static class PromiseChain
    {
        /// <summary>
        /// Runs a callback for a derived promise; an exception thrown by it rejects that promise.
        /// </summary>
        public static void Run(IChainedPromise result, Action body)
        {
            try
            {
                body();
            }
            catch (Exception exception)
            {
                result.Fail(exception);
            }
        }

        /// <summary>
        /// A rejection that reaches Done without a handler is printed, as nobody else sees it.
        /// </summary>
        public static void ReportUnhandled(Exception exception)
        {
            // This stub prints the exception to the console. RSG instead raises its static
            // Promise.UnhandledException event, and drops the exception when that event has no
            // handler.
            Console.WriteLine("Unhandled promise rejection: " + exception);
        }

        /// <summary>
        /// Only this stub's own Promise can be followed. Any other IPromise implementation fails
        /// this cast, which rejects the derived promise with InvalidCastException, whereas RSG
        /// chains through the interface.
        /// </summary>
        public static void Follow(IPromise promise, Promise result)
        {
            ((Promise)promise).Listen(result.Resolve, result.Reject);
        }

        /// <summary>
        /// As with the non-generic overload, only this stub's Promise&lt;T&gt; can be followed. Any
        /// other IPromise&lt;T&gt; makes the cast throw, which rejects the derived promise.
        /// </summary>
        public static void Follow<T>(IPromise<T> promise, Promise<T> result)
        {
            ((Promise<T>)promise).Listen(result.Resolve, result.Reject);
        }
    }

    internal enum SettleState
    {
        Pending,
        Resolved,
        Rejected
    }

    public class Promise : IPromise, IChainedPromise
    {
        private SettleState _state = SettleState.Pending;
        private Exception _rejection;
        private List<Action> _resolveHandlers = new List<Action>();
        private List<Action<Exception>> _rejectHandlers = new List<Action<Exception>>();

        object IChainedPromise.Source { get; set; }

        void IChainedPromise.Fail(Exception exception)
        {
            if (_state == SettleState.Pending)
            {
                Reject(exception);
            }
        }

        public void Resolve()
        {
            if (_state != SettleState.Pending)
            {
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + _state);
            }
            _state = SettleState.Resolved;
            List<Action> handlers = _resolveHandlers;
            _resolveHandlers = null;
            _rejectHandlers = null;
            foreach (Action handler in handlers)
            {
                handler();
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
        internal void Listen(Action onResolved, Action<Exception> onRejected)
        {
            switch (_state)
            {
                case SettleState.Pending:
                    _resolveHandlers.Add(onResolved);
                    _rejectHandlers.Add(onRejected);
                    break;
                case SettleState.Resolved:
                    onResolved();
                    break;
                default:
                    onRejected(_rejection);
                    break;
            }
        }

        private R Chain<R>(R result, Action<R> onResolved, Action<R, Exception> onRejected) where R : IChainedPromise
        {
            result.Source = this;
            Listen(
                () => PromiseChain.Run(result, () => onResolved(result)),
                exception => PromiseChain.Run(result, () => onRejected(result, exception)));
            return result;
        }

        public static IPromise Sequence(params Func<IPromise>[] fns)
        {
            Promise result = new Promise();
            RunSequence(fns, 0, result);
            return result;
        }

        private static void RunSequence(Func<IPromise>[] fns, int index, Promise result)
        {
            if (index >= fns.Length)
            {
                result.Resolve();
                return;
            }
            IPromise next;
            try
            {
                next = fns[index]();
            }
            catch (Exception exception)
            {
                result.Reject(exception);
                return;
            }
            ((Promise)next).Listen(() => RunSequence(fns, index + 1, result), result.Reject);
        }

        public void Done(Action onResolved)
        {
            Listen(() => ReportIfThrows(onResolved), PromiseChain.ReportUnhandled);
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

        public IPromise Catch(Action<Exception> onRejected)
        {
            return Chain(new Promise(),
                result => result.Resolve(),
                (result, exception) =>
                {
                    onRejected(exception);
                    result.Resolve();
                });
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved)
        {
            return Chain(new Promise<ConvertedT>(),
                result => PromiseChain.Follow(onResolved(), result),
                (result, exception) => result.Reject(exception));
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            return Chain(new Promise(),
                result => PromiseChain.Follow(onResolved(), result),
                (result, exception) => result.Reject(exception));
        }

        public IPromise Then(Action onResolved)
        {
            return Chain(new Promise(),
                result =>
                {
                    onResolved();
                    result.Resolve();
                },
                (result, exception) => result.Reject(exception));
        }
    }
}
