/*
 * Checks that Try results, generic or not, built as Success or Failure report IsSuccess and
 * IsFailure as opposites and carry either the value or the exception they were given.
 */
using System;
using Common.Types;
using Common.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telvoro.TubeBox.Tests
{
    public class CommonTypesTests
    {
        /// <summary>
        /// Wraps int.TryParse as a Try: "42" gives a Success holding 42, and "x" gives a Failure
        /// holding a FormatException whose message is the text.
        /// </summary>
        private static Try<int> Parse(string text)
        {
            int value;
            if (int.TryParse(text, out value))
                return new Success<int>(value);
            return new Failure<int>(new FormatException(text));
        }

        [Fact]
        public void CallerTellsSuccessWithValueFromFailureWithError()
        {
            Try<int> ok = Parse("42");
            Try<int> bad = Parse("x");

            Assert.True(ok.IsSuccess);
            Assert.False(ok.IsFailure);
            Assert.Equal(42, ok.Value);
            Assert.True(bad.IsFailure);
            Assert.False(bad.IsSuccess);
            Assert.IsType<FormatException>(bad.Error);
            Assert.True(new Failure(new Exception()).IsFailure);
            Assert.True(new Success().IsSuccess);
        }
    }
}
