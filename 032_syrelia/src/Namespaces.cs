// Namespaces the tray app imports but takes no type from. Prinerel.Data (027) declares them empty,
// and an empty namespace is not carried into an assembly, so they are declared here as well for
// the imports to resolve.
namespace Prinerel.Data.Facade
{
}

namespace Prinerel.Data.Utilities
{
}
