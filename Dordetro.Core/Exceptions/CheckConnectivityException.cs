/*
 * Exception carrying only the message passed to its constructor.
 */
using System;

namespace Dordetro.Core.Exceptions
{
    public class CheckConnectivityException : Exception
    {
        public CheckConnectivityException(string message) : base(message)
        {
        }
    }
}
