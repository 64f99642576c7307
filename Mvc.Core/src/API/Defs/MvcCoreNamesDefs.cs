/*
 * Holds the name strings that tag core model items, matched against ItemAttribute names during
 * lookups.
 */
namespace Mvc.Core.API.Defs
{
    public static class MvcCoreNamesDefs
    {
        public const string InstanceProvider = "InstanceProvider";
        public const string TypeCacheService = "TypeCacheService";
    }
}
