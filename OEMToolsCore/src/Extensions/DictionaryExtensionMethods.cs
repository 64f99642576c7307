namespace OEMToolsCore.Extensions;

/// <summary>
///     Dictionary extension methods.
/// </summary>
public static class DictionaryExtensionMethods
{
    /// <summary>
    ///     Append dictionary to another,
    ///     in case of an existing key value pair, the value will be updated.
    /// </summary>
    /// <typeparam name="T">Dictionary Key Type.</typeparam>
    /// <typeparam name="K">Dictionary Value Type.</typeparam>
    /// <param name="src">Original dictionary.</param>
    /// <param name="updated">Dictionary to append to original dictionary.</param>
    public static void Append<T, K>(this IDictionary<T, K> src, IDictionary<T, K> updated)
    {
        // Later values overwrite existing ones, so after appending {a:2} to {a:1,b:1} the result
        // is {a:2,b:1}. The dictionary src is modified in place.
        foreach (var item in updated)
        {
            if (src.ContainsKey(item.Key))
            {
                src[item.Key] = item.Value;
            }
            else
            {
                src.Add(item.Key, item.Value);
            }
        }
    }
}
