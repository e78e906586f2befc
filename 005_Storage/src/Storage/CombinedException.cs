/*
 * Wraps a list of exceptions so they can be thrown as one.
 */
using System;
using System.Collections.Generic;

namespace Storage
{
    public class CombinedException : Exception
    {
        private readonly List<Exception> _exceptions;
        public CombinedException(List<Exception> exceptions)
        {
            // Keeps the caller's list itself, not a copy.
            _exceptions = exceptions;
        }
    }
}
