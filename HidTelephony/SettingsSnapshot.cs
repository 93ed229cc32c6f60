using System;
using System.Collections.Generic;
/// <summary>
/// One session's settings in the shared area: its values by key, and a change count raised by one
/// on each write.
/// </summary>
[Serializable]
internal sealed class SettingsSnapshot
{
    private int changeCount;
    private Dictionary<string, string> values = new Dictionary<string, string>();
    public int ChangeCount()
    {
        return changeCount;
    }
    public void ChangeCount(int value)
    {
        changeCount = value;
    }
    public Dictionary<string, string> Values()
    {
        return values;
    }
    /// <summary>
    /// Returns a copy that shares none of the original's values.
    /// </summary>
    public static SettingsSnapshot Copy(SettingsSnapshot original)
    {
        SettingsSnapshot copy = new SettingsSnapshot();
        copy.changeCount = original.changeCount;
        copy.values = new Dictionary<string, string>(original.values);
        return copy;
    }
}
