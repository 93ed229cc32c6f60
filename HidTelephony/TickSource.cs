using System;
internal static class TickSource
{
    /// <summary>
    /// The current tick count.
    /// </summary>
    public static long TickCount()
    {
        return Environment.TickCount;
    }
}
