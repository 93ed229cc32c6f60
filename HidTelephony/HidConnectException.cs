/*
 * An ApplicationException that carries only a message.
 */
using System;
internal sealed class HidConnectException : ApplicationException
{
    public HidConnectException(string message) : base(message) { }
}
