/*
 * FirstValidPattern and LastValidPattern bracket the five concrete patterns, whose Description
 * gives their eight-bit text.
 */
using System.ComponentModel;

namespace CituInfra.Enums;

public enum DataPattern
{
    Invalid,
    FirstValidPattern,
    [Description("00000000")]
    Zeros,
    [Description("11111111")]
    Ones,
    [Description("01010101")]
    Alternate01,
    [Description("00110011")]
    Alternate0011,
    [Description("00001111")]
    Alternate00001111,
    LastValidPattern,
    [Description("all")]
    All
}
