using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
/// <summary>
/// Reads and writes the container in the shared area. An area that holds no container yet (all
/// zero bytes) makes the read throw SerializationException.
/// </summary>
internal sealed class SnapshotSerializer
{
    private readonly BinaryFormatter formatter = new BinaryFormatter();
    public SnapshotContainer Deserialize(Stream stream)
    {
        return (SnapshotContainer)formatter.Deserialize(stream);
    }
    public void Serialize(Stream stream, SnapshotContainer container)
    {
        formatter.Serialize(stream, container);
    }
}
