// Namespaces the tray app imports but takes no type from. An empty namespace is not carried into an
// assembly, so they are declared here for the imports to resolve.
namespace Prinerel.Data.Facade
{
}

namespace Prinerel.Data.Utilities
{
}
