/*
 * Keeps settings snapshots in a named memory-mapped region that every process opening the same id
 * shares, guarding each access with a named mutex. Snapshots sit in one serialized container keyed
 * by session Guid, so an instance sees only the entry for its own SessionId. A derived class must
 * set a non-empty SessionId before Subscribe, which registers a handler and calls StartWatching.
 * Dispose calls StopWatching, wakes changeEvent, closes the handles and waits for the watch
 * thread's exit signal before releasing the shared memory.
 */
using System;
using System.Threading;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization;
internal partial class SharedStore : IDisposable
{
    /// <summary>
    /// Handlers added by Subscribe and removed by Unsubscribe.
    /// </summary>
    private System.EventHandler dataChanged;

    private Mutex mutex;
    private MemoryMappedFile sharedMemory;           // Shared area/data across processes.

    private AutoResetEvent changeEvent;
    private Thread watchThread;
    private AutoResetEvent threadExitEvent;
    private EventWaitHandle changeWaitHandle;

    private string entryName;
    private readonly int refreshTime;  // Polling interval (ms) for shared data changes
    /// <summary>
    /// Selects this instance's entry in the shared container; Guid.Empty means no session is chosen
    /// yet.
    /// </summary>
    private Guid sessionId;
    protected SharedStore(string mutexId, string sharedMemoryId, long memorySize, int refreshTime = 20)
    {
        // Starting from Guid.Empty makes Subscribe throw until a derived class assigns a real id.
        SessionId(Guid.Empty);
        this.refreshTime = refreshTime;
        bool isNewMutex;
        try
        {
            // Passing false means this process does not hold the lock after construction;
            // isNewMutex reports whether this call created the named mutex.
            mutex = new Mutex(false, mutexId, out isNewMutex);
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            isNewMutex = false;
        }

        // When the constructor could not open the existing mutex, it is opened by name so that all
        // processes share one lock.
        if (!isNewMutex && mutex == null)
            mutex = Mutex.OpenExisting(mutexId);

        // The first caller creates the region with memorySize bytes; later callers with the same
        // id attach to that region.
        sharedMemory = MemoryMappedFile.CreateOrOpen(sharedMemoryId, memorySize);
    }
    protected Guid SessionId()
    {
        return sessionId;
    }
    protected void SessionId(Guid value)
    {
        sessionId = value;
    }
    /// <summary>
    /// Order matters: the watch thread is stopped and changeEvent signalled first, and shared
    /// memory is released only after threadExitEvent has been signalled.
    /// </summary>
    public void Dispose()
    {
        StopWatching();

        if (changeEvent != null)
            changeEvent.Set();

        if (mutex != null)
        {
            mutex.Close();
            mutex.Dispose();
            mutex = null;
        }

        if (changeWaitHandle != null)
        {
            changeWaitHandle.Close();
            changeWaitHandle.Dispose();
            changeWaitHandle = null;
        }

        if (watchThread != null)
        {
            // Blocks without a timeout until threadExitEvent is signalled.
            threadExitEvent.WaitOne();
            watchThread = null;
        }

        if (sharedMemory != null)
        {
            sharedMemory.Dispose();
            sharedMemory = null;
        }

        if (threadExitEvent != null)
        {
            threadExitEvent.Close();
            threadExitEvent.Dispose();
            threadExitEvent = null;
        }

        if (changeEvent != null)
        {
            changeEvent.Close();
            changeEvent.Dispose();
            changeEvent = null;
        }
    }
    /// <summary>
    /// Returns this session's snapshot, or null when the region is empty, holds no entry for
    /// SessionId, or fails to deserialize.
    /// </summary>
    protected SettingsSnapshot ReadSnapshot()
    {
        SettingsSnapshot ret = null;

        // A SerializationException is swallowed and null returned; any other exception propagates,
        // with the finally block releasing the mutex either way.
        try
        {
            // lock the mutex
            try
            {
                // WaitOne has no timeout. An AbandonedMutexException still hands ownership to this
                // thread, which is why the finally block can always call ReleaseMutex.
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // Mutex was abandoned, meaning the previous holder crashed. This is not an error, so continue.
            }

            using (var stream = sharedMemory.CreateViewStream())
            {
                // deserialize from the shared memory
                if (stream.Length > 0)
                {
                    // shared area contains some data - deserialize data block
                    var serializer = new SnapshotSerializer();
                    SnapshotContainer container = serializer.Deserialize(stream);
                    // check if the shared area contains the current session identifier
                    SettingsSnapshot snapshot;
                    // A missing session leaves ret null.
                    if (container.Snapshots().TryGetValue(SessionId(), out snapshot))
                        ret = SettingsSnapshot.Copy(snapshot);
                }
                stream.Close();
            }
        }
        catch (SerializationException) { }
        catch (Exception) { throw; }
        finally
        {
            // release mutex
            mutex.ReleaseMutex();
        }
        return ret;
    }
    private string NewEventName()
    {
        // The fresh Guid gives each call a distinct name built on the session's event name.
        return string.Format(StringResources.GetString(254471058), SessionEventName(), Guid.NewGuid().ToString());
    }
    private string SessionEventName()
    {
        // The same session id always formats to the same name.
        return string.Format(StringResources.GetString(254471136), SessionId().ToString());
    }
    /// <summary>
    /// Throws InvalidOperationException while SessionId is Guid.Empty.
    /// </summary>
    public void Subscribe(EventHandler handler)
    {
        if (SessionId() == Guid.Empty)
            throw new InvalidOperationException(StringResources.GetString(254471038));

        // The handler is added and watching started only while changeWaitHandle is null; otherwise
        // the call has no effect.
        if (changeWaitHandle == null)
        {
            dataChanged += handler;
            StartWatching();
        }
    }
    /// <summary>
    /// Removing a handler that was never added leaves dataChanged unchanged.
    /// </summary>
    public void Unsubscribe(EventHandler handler)
    {
        dataChanged -= handler;
    }
}
