using System;
public sealed class StatusEventArgs: EventArgs
{
    private ChangeSource source;
    /// <summary>
    /// The input's new state; null means none was reported.
    /// </summary>
    private bool? value;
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
    public bool? Value()
    {
        return value;
    }
    public void Value(bool? value)
    {
        this.value = value;
    }
}
