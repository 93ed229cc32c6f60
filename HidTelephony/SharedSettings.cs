/*
 * Exposes one session's entry in the cross-process shared store as typed get/set pairs. Each
 * getter checks the session id, takes a snapshot from ReadSnapshot and looks up one key in its
 * value map, falling back to null, false or 0 when the entry or key is missing. Each setter checks
 * the session id, validates the value, turns it into text and hands it to WriteValue under the
 * same key its getter reads. Values travel as strings, so booleans go through bool.ToString and
 * Convert.ToBoolean, and versions through Version.ToString and the Version constructor. A session
 * id must be assigned through the base class first, or every accessor throws
 * InvalidOperationException.
 */
using System;
internal sealed class SharedSettings : SharedStore
{
    /// <summary>
    /// Opens the shared mutex and memory block named by the two resource strings, sized at 30000
    /// bytes and refreshing every 20 ms.
    /// </summary>
    public SharedSettings() : base(StringResources.GetString(254471002), StringResources.GetString(254471349), 30000, 20) { }
    /// <summary>
    /// Returns 0 when the shared area holds no entry for this session.
    /// </summary>
    public int Count()
    {
        int ret = 0;
        // Every accessor requires a session id to be set first. An empty Guid would address no
        // session's entry in the shared container.
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // ReadSnapshot hands back a SettingsSnapshot.Copy taken while it holds the shared mutex,
        // and each getter takes its own, so two getters called one after another can reflect
        // different writes made in between.
        SettingsSnapshot map = ReadSnapshot();
        // A null map covers three cases: an empty area, no entry for this session, or a
        // SerializationException that ReadSnapshot swallowed; all three read as 0 here.
        if (map != null)
            ret = map.ChangeCount();
        return ret;
    }
    public string Label()
    {
        string ret = null;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // Returns null when no entry or no label key exists, so callers must handle a missing
        // label.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471406)))
            ret = map.Values()[StringResources.GetString(254471406)];
        return ret;
    }
    public void Label(string value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Label is the only text field that rejects null. Title, Description and Tag store null as
        // an empty string instead.
        if (value == null)
            throw new ArgumentNullException(StringResources.GetString(254471406));
        // Text fields are capped at 100 characters; 100 is accepted and 101 throws.
        if (value.Length > 100)
            throw new ArgumentOutOfRangeException(StringResources.GetString(254471406), StringResources.GetString(254471410));
        // The key passed here must be the same resource the getter looks up, or a written label
        // would never read back.
        WriteValue(StringResources.GetString(254471406), value);
    }
    public Version FirmwareVersion()
    {
        Version ret = null;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Each getter reads the shared block afresh under the mutex, so frequent polling of
        // several fields costs one lock and one deserialize per call.
        SettingsSnapshot map = ReadSnapshot();
        // The stored text goes straight into new Version, so a malformed value such as a single
        // component "7" throws ArgumentException instead of yielding null.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471379)))
            ret = new Version(map.Values()[StringResources.GetString(254471379)]);
        return ret;
    }
    public void FirmwareVersion(Version value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Unlike the text fields, there is no length check here, since the written text is
        // whatever Version.ToString produces.
        if (value == null)
            throw new ArgumentNullException(StringResources.GetString(254471379));
        // Stored as Version.ToString(), so the value read back compares equal to the value
        // written.
        WriteValue(StringResources.GetString(254471379), value.ToString());
    }
    public bool Enabled()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // Convert.ToBoolean accepts "True" and "False" in any case, which is the form
        // bool.ToString writes; a null stored value gives false, and any other text throws
        // FormatException.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471226)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471226)]);
        return ret;
    }
    public void Enabled(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Writes "True" or "False", which the matching getter reads back through
        // Convert.ToBoolean.
        WriteValue(StringResources.GetString(254471226), value.ToString());
    }
    public bool Blinking()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // A missing entry and a missing key both read as false, so false cannot tell a flag that
        // was never written from one set to false.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471173)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471173)]);
        return ret;
    }
    public void Blinking(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        WriteValue(StringResources.GetString(254471173), value.ToString());
    }
    public bool AlarmOn()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471276)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471276)]);
        return ret;
    }
    public void AlarmOn(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        WriteValue(StringResources.GetString(254471276), value.ToString());
    }

    /// <summary>
    /// Locked follows the same boolean pattern as Enabled, with its own key; renaming or reusing a
    /// key here would make two properties share one stored value.
    /// </summary>
    public bool Locked()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471292)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471292)]);
        return ret;
    }
    public void Locked(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        WriteValue(StringResources.GetString(254471292), value.ToString());
    }
    public string Title()
    {
        string ret = null;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // Title returns null only when nothing was ever written, while a title cleared with null
        // reads back as "", so callers can tell the two apart.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471250)))
            ret = map.Values()[StringResources.GetString(254471250)];
        return ret;
    }
    public void Title(string value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Null becomes an empty string, so a cleared title reads back as "" rather than null.
        if (value == null)
            value = string.Empty;
        // The check runs after null becomes "", so null always passes; for example a 101-character
        // title throws with this field's key as the parameter name and its own message resource.
        if (value.Length > 100)
            throw new ArgumentOutOfRangeException(StringResources.GetString(254471250), StringResources.GetString(254471613));
        WriteValue(StringResources.GetString(254471250), value);
    }
    public bool Silent()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471575)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471575)]);
        return ret;
    }
    public void Silent(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        WriteValue(StringResources.GetString(254471575), value.ToString());
    }
    public string Description()
    {
        string ret = null;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // Like Title, Description reads null only when the key was never written.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471630)))
            ret = map.Values()[StringResources.GetString(254471630)];
        return ret;
    }
    public void Description(string value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Null is stored as an empty string here as well, so Description can be cleared but never
        // reads back null after a write.
        if (value == null)
            value = string.Empty;
        // Each text setter passes its own key and message resource to the exception, so the error
        // identifies which field exceeded 100 characters.
        if (value.Length > 100)
            throw new ArgumentOutOfRangeException(StringResources.GetString(254471630), StringResources.GetString(254471466));
        WriteValue(StringResources.GetString(254471630), value);
    }
    public bool Repeat()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471429)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471429)]);
        return ret;
    }
    public void Repeat(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        WriteValue(StringResources.GetString(254471429), value.ToString());
    }
    public string Tag()
    {
        string ret = null;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // Tag reads the raw stored string with no conversion, so whatever text any process wrote
        // under this key comes back unchanged.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471548)))
            ret = map.Values()[StringResources.GetString(254471548)];
        return ret;
    }
    public void Tag(string value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        if (value == null)
            value = string.Empty;
        // The same 100-character cap as Title and Description applies; 100 characters are written,
        // 101 throw before anything reaches the shared block.
        if (value.Length > 100)
            throw new ArgumentOutOfRangeException(StringResources.GetString(254471548), StringResources.GetString(254471512));
        WriteValue(StringResources.GetString(254471548), value);
    }
    public bool Visible()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        // Visible and Active use the same read path as the other flags, so a stored value that is
        // not boolean text makes the getter throw rather than return false.
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471859)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471859)]);
        return ret;
    }
    public void Visible(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        WriteValue(StringResources.GetString(254471859), value.ToString());
    }
    public bool Active()
    {
        bool ret = false;
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        SettingsSnapshot map = ReadSnapshot();
        if (map != null && map.Values().ContainsKey(StringResources.GetString(254471836)))
            ret = Convert.ToBoolean(map.Values()[StringResources.GetString(254471836)]);
        return ret;
    }
    public void Active(bool value)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));
        // Setting several fields means several separate WriteValue calls, and this class holds no
        // lock across them.
        WriteValue(StringResources.GetString(254471836), value.ToString());
    }
}
