/*
 * RF module types as plain enum values, numbered from zero in the order listed.
 */
namespace OEMToolsCore.Enums
{
    public enum RfType
    {
        Jefferson,
        Jefferson1x1,
        HarrisonCDB,
        Harrison,
        Harrison1x1,
        Cyclone,
        Typhoon,
        Garfield,
        Monroe,
        Medison,
        Fillmore
    }
}
