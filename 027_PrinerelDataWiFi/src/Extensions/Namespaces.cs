// Namespaces that the first commit imports from Prinerel.Data but takes no type from (026 imports
// Extensions, the tray app Facade and Utilities); declared so that those imports resolve.
namespace Prinerel.Data.Extensions
{
}

namespace Prinerel.Data.Facade
{
}

namespace Prinerel.Data.Utilities
{
}
