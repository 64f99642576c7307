/*
 * Holds the JSON search response whose Results list BuildFinder deserializes and then filters.
 */
using System.Collections.Generic;

namespace Artifactory.Core.Imp.Service.Build.Data
{
    internal class Result
    {
        public List<Url> Results { get; set; }
    }
}
