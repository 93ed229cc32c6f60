/*
 * Event data holding a ChangeMode and a paused flag, each read and written through paired getter
 * and setter overloads; a new instance starts with default values.
 */
using System;
internal sealed class ModeEventArgs : EventArgs
{
    private ChangeMode mode;
    private bool paused;
    public ModeEventArgs() {}
    public ChangeMode Mode()
    {
        return mode;
    }
    public void Mode(ChangeMode value)
    {
        mode = value;
    }
    public bool Paused()
    {
        return paused;
    }
    public void Paused(bool value)
    {
        paused = value;
    }
}
