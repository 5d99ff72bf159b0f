/*
 * Exception thrown when a pipe gets a zero or negative maximum length.
 */
using System;

namespace AsyncData
{
    internal class NoSenseZeroBufferError : Exception
    {
        public override string Message => "NoSenseCreateError: buffer No Sense with Negative or Zero length";
    }
}
