/*
 * Windows response slot states, implicitly 0, 1 and 2 in declared order.
 */
namespace WiFi.Core.Api.Command.Responder.Windows
{
    enum RespStatus
    {
        RespStatusFree,
        RespStatusFull,
        RespStatusPending
    }

}
