// Stand-in for the gateway's ("gtw") own upload calls that the tray app (032 syrelia) makes: where
// uploaded files go (upload/ in the host's working directory, the gateway's "upload_folder"
// setting) and the upload itself, a multipart/form-data body whose file parts are stored there
// under their file names. The runtime stand-in hands the body over one char per byte (Latin-1),
// so files of any kind come through unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("gtw")]
    internal class GtwService : IWtfService
    {
        internal GtwService()
        {
        }

        internal static string UploadFolder => Path.GetFullPath("upload");

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("upload_folder")]
        internal object GetUploadFolder() => new { upload_folder = UploadFolder };

        [ServiceEndPointUrl("upload")]
        internal object Upload(string body)
        {
            var lineEnd = body.IndexOf("\r\n", StringComparison.Ordinal);
            if (!body.StartsWith("--") || lineEnd < 0)
                return new { result = false, message = "Not a multipart/form-data body." };
            var stored = new List<string>();
            foreach (var part in body.Split(new[] { body.Substring(0, lineEnd) }, StringSplitOptions.None))
            {
                var headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var fileName = headersEnd < 0 ? null : Regex.Match(part.Substring(0, headersEnd), "filename=\"?([^\";\r\n]+)");
                if (fileName == null || !fileName.Success) continue;
                var content = part.Substring(headersEnd + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                Directory.CreateDirectory(UploadFolder);
                File.WriteAllBytes(Path.Combine(UploadFolder, Path.GetFileName(fileName.Groups[1].Value)), Encoding.Latin1.GetBytes(content));
                stored.Add(Path.GetFileName(fileName.Groups[1].Value));
            }

            return new { result = stored.Count > 0, message = "Stored: " + string.Join(", ", stored) };
        }
    }
}
