/*
 * Declares a converter that turns a sequence of GenericInfo items, together with a base directory,
 * into YoyoFileFormatterContext objects.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using System.Collections.Generic;
using Evdaren.Data.Formatter.Context;

namespace Etw.Core.Api.WiFi.DataConverter
{
    public interface IGenericInfosToTextContextConverter
    {
        IEnumerable<YoyoFileFormatterContext>
            ConvertGenericInfoToTextContext(string baseDirectory, IEnumerable<GenericInfo> items);
    }
}
