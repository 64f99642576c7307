/*
 * Result codes where zero is success and the negative values name failures.
 */
namespace WiFi.Core.Api.Command.Responder.Linux
{
    public enum ResponseResult
    {
        Success = 0,
        NoResponse = -1,
        BadFormat = -2

    }

}
