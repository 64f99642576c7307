namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// The compiler recognises this attribute by its full name, so keep the namespace and class
    /// name unchanged.
    /// </summary>
    internal sealed class EmbeddedAttribute :
        System.Attribute
    {
        ///<summary>This explicitly parameterless constructor ensures this can be used on all current TFMs</summary>
        public EmbeddedAttribute()
        { }
    }
}
