using System;
using System.Collections.Generic;
/// <summary>
/// What the shared area holds: every session's snapshot by session id.
/// </summary>
[Serializable]
internal sealed class SnapshotContainer
{
    private readonly Dictionary<Guid, SettingsSnapshot> snapshots = new Dictionary<Guid, SettingsSnapshot>();
    public Dictionary<Guid, SettingsSnapshot> Snapshots()
    {
        return snapshots;
    }
}
