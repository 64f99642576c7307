/*
 * Chooses one type from a set of candidate GenericInfo types to fit a given trace buffer, and it
 * is visible only inside the assembly.
 */
using Etw.Core.Api.Buffer;
using System;
using System.Collections.Generic;

namespace Etw.Core.BT.TypeFinder
{
    internal interface IGenericInfoTypeFinder
    {
        Type GetGenericInfoType(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer);
    }
}
