/*
 * Application exception that carries only the message its caller passes in.
 */
using System;
internal sealed class StoreException : ApplicationException
{
    public StoreException(string message) : base(message) { }
}
