namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Allows capturing methods that have the readonly extension.
    /// <remarks>
    /// Message: Represents all struct instance methods that do not modify the struct instance.
    /// If a struct instance method doesn't modify the data fields, then it doesn't require a defensive copy
    /// </remarks>
    /// </summary>
    /// <seealso cref="System.Attribute" />
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsReadOnlyAttribute" /> class.
        /// </summary>
        public IsReadOnlyAttribute()
        {
        }
    }
}
