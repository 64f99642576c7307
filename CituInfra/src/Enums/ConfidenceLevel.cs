/*
 * Three confidence levels, with underlying values 0, 1 and 2.
 */
namespace CituInfra.Enums
{
    public enum ConfidenceLevel
    {
        Low,
        Medium,
        High
    }
}
