/*
 * Sends commands to an HTTP service by appending a command id to a fixed URI prefix, and turns
 * each JSON reply into a ResponseModel holding a result flag and a message. Both methods start
 * from a failure model and overwrite it only on a success status, so a non-success status, a
 * transport error or any other exception returns result false with "Failed to send command".
 * Exceptions are shown in a message box unless quiet is true.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace syrelia
{
    public class HandleRequest : IHandleRequest
    {
        /// <summary>
        /// Base address for every request. Command ids such as "prinerel/set_feedback" have no
        /// leading slash, so the prefix supplies the separator; the tray context also derives the
        /// address it opens from this value.
        /// </summary>
        public string m_uriPrefix { get; }
        public HandleRequest(string uriPrefix)
        {
            m_uriPrefix = uriPrefix;
        }

        public async Task<ResponseModel> GenericPostReq(string command_id, HttpContent content, HttpClient httpClient, Boolean quiet = false)
        {
            ResponseModel ret = new ResponseModel { result = false, message = "Failed to send command" };

            try
            {
                var res = await httpClient.PostAsync(m_uriPrefix + command_id, content);
                if (res.IsSuccessStatusCode)
                {
                    using (var streamReader = new System.IO.StreamReader(await res.Content.ReadAsStreamAsync(), Encoding.UTF8))
                    {
                        var result = streamReader.ReadToEnd();
                        // DeserializeObject without a target type yields a JToken, so the dynamic
                        // member reads below resolve against JSON properties.
                        dynamic res_json = JsonConvert.DeserializeObject(result);
                        try
                        {
                            // Each field is read in its own try, so a missing or non-boolean
                            // result gives false while a readable message is still kept, and the
                            // reverse.
                            ret.result = (bool)res_json.result;
                        }
                        catch
                        {
                            ret.result = false;
                        }

                        try
                        {
                            ret.message = res_json.message;
                        }
                        catch
                        {
                            ret.message = "Failed to parse the response message";
                        }
                    }
                }
            }
            catch (HttpRequestException e)
            {
                if (!quiet)
                {
                    MessageBox.Show("The server is not responding, err: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                if (!quiet)
                {
                    MessageBox.Show(e.ToString());
                }
            }
            return ret;
        }

        public async Task<ResponseModel> GenericGetReq(string command_id, HttpClient httpClient, Boolean quiet = false)
        {
            ResponseModel ret = new ResponseModel { result = false, message = "Failed to send command" };

            // A null id returns before any request is made, with no message box even when quiet is
            // false.
            if (command_id is null)
            {
                ret.message = "Failed to send command, invalid input.";
                return ret;
            }

            try
            {
                var res = await httpClient.GetAsync(m_uriPrefix + command_id);
                if (res.IsSuccessStatusCode)
                {
                    using (var streamReader = new System.IO.StreamReader(await res.Content.ReadAsStreamAsync(), Encoding.UTF8))
                    {
                        var result = streamReader.ReadToEnd();
                        dynamic res_json = JsonConvert.DeserializeObject(result);

                        // Unlike the POST path, if result or message cannot be read the call
                        // counts as a success and the whole parsed body becomes the message, so
                        // callers can read their own fields from it, as the dump-progress poll
                        // does with isDumpInProgress.
                        try
                        {
                            ret.result = (bool)res_json.result;
                            ret.message = res_json.message;
                        }
                        catch (Exception)
                        {
                            ret.result = true;
                            ret.message = res_json;
                        }
                    }
                }
            }
            catch (HttpRequestException e)
            {
                if (!quiet)
                {
                    MessageBox.Show("The server is not responding, err: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                if (!quiet)
                {
                    MessageBox.Show(e.ToString());
                }
            }
            return ret;
        }
    }
}
