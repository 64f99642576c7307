/*
 * Reads the current time behind one method that implementations supply.
 */
using System;

namespace CituInfra.Modules;

public interface IDateTimeProvider
{
    DateTime GetNow();
}
