using System;
using System.Threading;
using System.Runtime.Serialization;
internal partial class SharedStore
{
    private volatile bool stopWatching;
    /// <summary>
    /// Sets key to value in this session's snapshot and raises its change count, under the mutex,
    /// then wakes this store's watcher.
    /// </summary>
    protected void WriteValue(string key, string value)
    {
        try
        {
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The previous holder crashed; the mutex is held now all the same.
            }

            using (var stream = sharedMemory.CreateViewStream())
            {
                var serializer = new SnapshotSerializer();
                SnapshotContainer container;
                try
                {
                    container = serializer.Deserialize(stream);
                }
                catch (SerializationException)
                {
                    // The area holds no container yet.
                    container = new SnapshotContainer();
                }
                SettingsSnapshot snapshot;
                if (!container.Snapshots().TryGetValue(SessionId(), out snapshot))
                {
                    snapshot = new SettingsSnapshot();
                    container.Snapshots()[SessionId()] = snapshot;
                }
                snapshot.Values()[key] = value;
                snapshot.ChangeCount(snapshot.ChangeCount() + 1);
                stream.Position = 0;
                serializer.Serialize(stream, container);
            }
        }
        finally
        {
            mutex.ReleaseMutex();
        }
        if (changeWaitHandle != null)
            changeWaitHandle.Set();
    }
    /// <summary>
    /// Starts the watcher thread, which raises dataChanged whenever this session's change count
    /// moves.
    /// </summary>
    private void StartWatching()
    {
        changeWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, NewEventName());
        changeEvent = new AutoResetEvent(false);
        threadExitEvent = new AutoResetEvent(false);
        watchThread = new Thread(Watch);
        watchThread.IsBackground = true;
        watchThread.Start();
    }
    /// <summary>
    /// Asks the watcher thread to stop.
    /// </summary>
    private void StopWatching()
    {
        stopWatching = true;
    }
    private void Watch()
    {
        WaitHandle[] handles = { changeWaitHandle, changeEvent };
        AutoResetEvent exitEvent = threadExitEvent;
        try
        {
            SettingsSnapshot snapshot = ReadSnapshot();
            int count = snapshot == null ? 0 : snapshot.ChangeCount();
            while (!stopWatching)
            {
                WaitHandle.WaitAny(handles, refreshTime);
                if (stopWatching)
                    break;
                snapshot = ReadSnapshot();
                int current = snapshot == null ? 0 : snapshot.ChangeCount();
                if (current != count)
                {
                    count = current;
                    EventHandler handler = dataChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }
        catch (Exception) when (stopWatching)
        {
            // Dispose closed a handle under the watcher while it was stopping.
        }
        finally
        {
            exitEvent.Set();
        }
    }
}
