/*
 * Ways a test run can be bounded or selected.
 */
namespace CituInfra.Enums;

public enum TestMode
{
    Default,
    Time,
    Continuous,
    Packets
}
