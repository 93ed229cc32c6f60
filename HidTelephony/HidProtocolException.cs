/*
 * The exception RetCodeHandler throws when a device request returns a failure code.
 */
using System;
internal sealed class HidProtocolException : ApplicationException
{
    public HidProtocolException(string message) : base(message) { }
}
