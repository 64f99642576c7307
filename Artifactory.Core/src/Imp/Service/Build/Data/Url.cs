/*
 * Represents one artifact address from the search response and supplies a comparer that treats two
 * addresses as equal when their file names match.
 */
using System.Collections.Generic;
using System.IO;

namespace Artifactory.Core.Imp.Service.Build.Data
{
    internal class Url
    {
        public string Uri { get; set; }

        internal static IEqualityComparer<Url> UriComparer { get; } = new UriEqualityComparer();
        
        private sealed class UriEqualityComparer : IEqualityComparer<Url>
        {
            public bool Equals(Url x, Url y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x.GetType() != y.GetType()) return false;
                
                // Example: a/fw.tgz and b/fw.tgz compare equal, so Distinct keeps only the first
                // one it meets.
                return Path.GetFileName(x.Uri) == Path.GetFileName(y.Uri);
            }

            public int GetHashCode(Url obj)
            {
                return Path.GetFileName(obj.Uri).GetHashCode();
            }
        }
    }
}
