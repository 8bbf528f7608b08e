/*
 * Sealed success and failure results, each with and without a value, set only the flags and
 * payload inherited from Try or Try<T> in their constructors.
 */
using System;
using Common.Util;

namespace Common.Types
{
    public sealed class Success : Try
    {
        public Success()
        {
            IsSuccess = true;
        }
    }

    public sealed class Success<TValue> : Try<TValue>
    {
        public Success(TValue result)
        {
            IsSuccess = true;
            // Value is assigned only on this success path.
            Value = result;
        }
    }

    public sealed class Failure : Try
    {
        public Failure(Exception error)
        {
            Error = error;
            IsFailure = true;
        }
    }

    public sealed class Failure<T> : Try<T>
    {
        /// <summary>
        /// Only Error and IsFailure are set, so Value is left as it is.
        /// </summary>
        public Failure(Exception error)
        {
            Error = error;
            IsFailure = true;
        }
    }
}
