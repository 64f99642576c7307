/*
 * Thunder is 0 through Blazar 16 implicitly; Unknown is fixed at 17, so inserting a member
 * collides with it.
 */
namespace XvtCommandsDotNetWrapper.Enums
{
    public enum MacType : int
    {
        Thunder,
        Pnj,
        Qnj,
        Snj,
        Pulsar,
        Quasar_b,
        Quasar_v,
        Quasar_z,
        Sunny,
        Cyclone,
        Typhoon,
        Solar,
        Solar_f,
        Magnetar,
        Gale,
        Bnj,
        Blazar,
        Unknown = 17
    }
}
