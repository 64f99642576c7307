/*
 * Kinds of test a run can perform.
 */
namespace CituInfra.Enums;

public enum TestType
{
    Basic,
    Marginal,
    Load,
    Regular,
    Mpbr
}
