// Stands in for the SafetyNet library's Option<T>: a value that is either present (Some) or
// absent (None), written from the game's callers.
using System;

namespace SafetyNet
{
    public struct Option<T>
    {
        private readonly bool _hasValue;
        private readonly T _value;

        private Option(T value)
        {
            _hasValue = true;
            _value = value;
        }

        public static Option<T> Some(T value)
        {
            return new Option<T>(value);
        }

        public static Option<T> None()
        {
            return new Option<T>();
        }

        /// <summary>
        /// Calls `some` with the value when there is one, else `none`.
        /// </summary>
        public void Match(Action<T> some, Action none)
        {
            if (_hasValue)
            {
                some(_value);
            }
            else
            {
                none();
            }
        }

        /// <summary>
        /// Calls `some` with the value when there is one; does nothing otherwise.
        /// </summary>
        public void MatchSome(Action<T> some)
        {
            if (_hasValue)
            {
                some(_value);
            }
        }
    }
}
