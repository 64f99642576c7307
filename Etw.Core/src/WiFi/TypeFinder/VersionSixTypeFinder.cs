/*
 * Returns null for every buffer, so a provider using it files no parsed events and builds only
 * trigger keys.
 */
using System;
using System.Collections.Generic;

using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.WiFi.TypeFinder
{
    internal class VersionSixTypeFinder : IGenericInfoTypeFinder
    {
        public Type GetGenericInfoType(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            return null;
        }
    }
}
