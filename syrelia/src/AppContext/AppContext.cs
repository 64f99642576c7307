/*
 * Declares two JSON-serialized data holders: a name with its options, and a single upload folder
 * path.
 */
using System;
using System.Windows.Forms;
using System.Net.Http;
using Newtonsoft.Json;

namespace syrelia.AppContext
{
    public class ReportDetailsData
    {
        [JsonProperty]
        public string Name;
        [JsonProperty]
        public string[] Options;
    }
    public class UploadFolderData
    {
        [JsonProperty]
        public string upload_folder { get; set; }
    }


}
