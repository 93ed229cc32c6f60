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
    public int og()
    {
        return changeCount;
    }
    public void og(int value)
    {
        changeCount = value;
    }
    public Dictionary<string, string> oh()
    {
        return values;
    }
    /// <summary>
    /// Returns a copy of t that shares none of its values.
    /// </summary>
    public static SettingsSnapshot ka(SettingsSnapshot t)
    {
        SettingsSnapshot copy = new SettingsSnapshot();
        copy.changeCount = t.changeCount;
        copy.values = new Dictionary<string, string>(t.values);
        return copy;
    }
}
