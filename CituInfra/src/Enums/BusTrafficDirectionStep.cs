/*
 * Four direction step values, kept under their short names.
 */
namespace CituInfra.Enums;

public enum BusTrafficDirectionStep
{
    I2R,
    I2I,
    R2I,
    R2R

}
