/*
 * Three choices of data source for Mpbr traffic.
 */
namespace CituInfra.Enums
{
    public enum MpbrDataSource
    {
        Urm,
        Regular,
        User
    }
}
