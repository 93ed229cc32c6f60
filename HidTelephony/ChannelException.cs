/*
 * Application exception that carries only the message its caller passes in.
 */
using System;
internal sealed class ChannelException: ApplicationException
{
    public ChannelException(string message): base(message) { }
}
