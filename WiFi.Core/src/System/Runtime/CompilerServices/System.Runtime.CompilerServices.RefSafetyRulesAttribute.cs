namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Safety rules attributes for references
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Ref safety rules version.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Initializes a new instance of the <see cref="RefSafetyRulesAttribute" /> class.
        /// </summary>
        /// <param name="b">The ref safety rules version.</param>
        public RefSafetyRulesAttribute(int b)
        {
            // The compiler finds this type by its full name and stores the rules version here;
            // keep the namespace and the single int constructor.
            this.Version = b;
        }
    }
}
