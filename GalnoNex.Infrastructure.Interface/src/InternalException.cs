/*
 * Declares an exception visible only inside its assembly that carries no message.
 */
using System;

namespace GalnoNex.Infrastructure.Interface
{
    class InternalException : Exception
    {
        public InternalException() { }
    }
}
