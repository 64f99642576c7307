/*
 * Converts an object to bytes and fills an existing object from bytes.
 */
namespace WiFi.Core.Api.Serialization
{
    public interface IPropertySerializer<in T>
    {
        byte[] SerializeObjectToByteArray(T objectToSerialize);
        void DeserializeObjectFromByteArray(T Object, byte[] array);
    }
}
