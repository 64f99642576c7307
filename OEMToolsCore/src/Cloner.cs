using System.Runtime.Serialization;

namespace OEMToolsCore;

/// <summary>
/// Copy/Deep clone c# generic class that implements XML serialization/deserialization.
/// </summary>
/// <typeparam name="T">Generic class to serialize/deserialize.</typeparam>
public class Cloner<T>
{
    /// <summary>
    /// The serializer is bound to the declared type T, so the cloned graph must be serializable by
    /// data contract for T.
    /// </summary>
    private readonly DataContractSerializer _serializer = new(typeof(T));

    /// <summary>
    /// Clone an object of type "T" by serializing/deserializing it using XML serialization concepts.
    /// </summary>
    /// <param name="graph">Original c# generic object to deserialize.</param>
    /// <returns>Deserialized cloned object.</returns>
    public T Clone(T graph)
    {
        using var stream = new MemoryStream();
        // The stream position is at its end after writing.
        _serializer.WriteObject(stream, graph);

        // Rewinding is required; without it ReadObject would start at the end of the stream and
        // find nothing to read.
        stream.Seek(0, SeekOrigin.Begin);

        return (T)_serializer.ReadObject(stream)!;
    }
}
