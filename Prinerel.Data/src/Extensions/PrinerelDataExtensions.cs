namespace Prinerel.Data.Extensions
{
    /// <summary>
    /// Holds no member: a namespace only reaches another assembly through a type in it, and 026
    /// imports this one.
    /// </summary>
    internal static class PrinerelDataExtensions
    {
    }
}
