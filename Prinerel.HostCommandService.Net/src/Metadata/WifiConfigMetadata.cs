/*
 * Metadata entries mapped from key to text value.
 */
using System.Collections.Generic;

namespace Prinerel.HostCommandService.Net.Metadata
{
  public class WifiConfigMetadata : Dictionary<string, string>
  {
  }
}
