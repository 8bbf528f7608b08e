using System;

namespace Common.Util
{
    /// <summary>
    /// The outcome of an operation with no value: a Success or a Failure carrying its Error.
    /// </summary>
    public abstract class Try
    {
        public bool IsSuccess { get; protected set; }

        public bool IsFailure { get; protected set; }

        public Exception Error { get; protected set; }
    }

    /// <summary>
    /// The outcome of an operation that gives a value: Success carries Value, Failure carries Error.
    /// </summary>
    public abstract class Try<TValue> : Try
    {
        public TValue Value { get; protected set; }
    }
}
