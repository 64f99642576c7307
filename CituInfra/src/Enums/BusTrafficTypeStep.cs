/*
 * Three traffic type step values, kept under their short names.
 */
namespace CituInfra.Enums;

public enum BusTrafficTypeStep
{
    Lfsr,
    Mpbr,
    Tgtc

}
