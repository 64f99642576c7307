// BtCoExtSarService names this Etw.Core namespace in a using directive but takes no type from it, and
// 009 declares no such namespace; declaring it here lets that directive resolve.
namespace Etw.Core.Api.Logger.Data
{
}
