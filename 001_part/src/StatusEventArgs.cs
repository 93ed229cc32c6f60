using System;
public sealed class StatusEventArgs: EventArgs
{
    private ChangeSource source;
    /// <summary>
    /// Null means confirmation was not given either way.
    /// </summary>
    private bool? confirmed;
    public StatusEventArgs() {}
    /// <summary>
    /// Reports where a status change came from.
    /// </summary>
    public ChangeSource Source()
    {
        return source;
    }
    public void Source(ChangeSource value)
    {
        source = value;
    }
    public bool? Confirmed()
    {
        return confirmed;
    }
    public void Confirmed(bool? value)
    {
        confirmed = value;
    }
}
