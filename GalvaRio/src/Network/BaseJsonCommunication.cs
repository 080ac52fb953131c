/*
 * Specializes the request wrapper for a WWWForm upload, which can also be built from a flat JSON
 * object, and for a response parsed with Newtonsoft.Json. BASE_ADDRESS is empty, so the sub-URL
 * the caller passes is the whole URL, and POST bodies are sent as url-encoded form bytes. A
 * response is accepted only when its trimmed text starts with { and ends with }. ConvertResponse
 * then returns that text as is when T is string and otherwise deserializes it, reporting parse
 * failures through the base error path.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Send POST request, with Json upload data. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseJsonCommunication<T> : BaseCommunication<T, WWWForm> where T : class
    {
        /// <summary>
        /// Empty if using the exact url from caller. 
        /// </summary>
        public override string BASE_ADDRESS
        {
            get
            {
                // The base constructor prepends this, so callers must pass an absolute URL as
                // _subURL.
                return string.Empty;
            }
        }

        public override string POST_CONTENT_TYPE
        {
            get
            {
                // Matches the bytes produced by WWWForm.data, which ConvertUpload sends unchanged.
                return "application/x-www-form-urlencoded";
            }
        }

        /// <summary>
        /// JSON format - {"name1":"value1", "name2":123 }
        /// </summary>
        public BaseJsonCommunication(string _subURL,
                                      string _method,
                                      string _uploadJson,
                                      Action<T> _successCallback,
                                      Action<string> _netErrorCallback,
                                      bool _showLog = true) :
                                      base(_subURL, _method, JsonToWWWForm(_uploadJson), _successCallback, _netErrorCallback, _showLog)
        {
        }

        /// <summary>
        /// Takes a form the caller has already built, skipping the JSON conversion.
        /// </summary>
        public BaseJsonCommunication(string _subURL,
                                      string _method,
                                      WWWForm _uploadData,
                                      Action<T> _successCallback,
                                      Action<string> _netErrorCallback,
                                      bool _showLog = true) :
                                      base(_subURL, _method, _uploadData, _successCallback, _netErrorCallback, _showLog)
        {
        }

        /// <summary>
        /// Return error message. OK if empty or null. 
        /// </summary>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected override string CheckResponseError(string responseString)
        {
            // A null or empty body counts as an error, so a 204-style empty reply never reaches
            // the success callback.
            if (string.IsNullOrEmpty(responseString))
            {
                return "Request finished, but result is completely empty.";
            }

            responseString = responseString.Trim();
            // The check applies even when T is string, so "[1,2]" or a plain-text reply is
            // rejected, while " {\"a\":1} " passes once it is trimmed.
            if (!responseString.StartsWith("{") || !responseString.EndsWith("}"))
            {
                return "Request finished, but result is not a valid json, it's not start with { or end with }.";
            }
            return null;
        }

        protected override T ConvertResponse(string responseString)
        {
            responseString = responseString.Trim();

            // For string T the trimmed JSON text is returned without parsing.
            if (typeof(T) == typeof(string))
                return responseString as T;

            T retrunObj = null;

            try
            {
                retrunObj = JsonConvert.DeserializeObject<T>(responseString);
            }
            catch (Exception e)
            {
                // On a parse failure this reports the error and marks the communication finished
                // and unsuccessful; null is still returned, and the base class then skips the
                // success callback because success was cleared.
                ProcessCommunicationError("Request finished, but json parser has error. \r\nmessage=" + e.Message);
            }

            return retrunObj;
        }

        protected override byte[] ConvertUpload(WWWForm uploadData)
        {
            return uploadData.data;
        }

        public static WWWForm JsonToWWWForm(string jsonStr)
        {
            WWWForm returnForm = new WWWForm();
            if (string.IsNullOrEmpty(jsonStr))
            {
                return returnForm;
            }
            // An empty or null JSON string gives an empty form above, which adds no query to a GET
            // and sends an empty POST body; non-empty input is mapped by JsonToWWWFormConverter.
            returnForm = JsonConvert.DeserializeObject<WWWForm>(jsonStr, new JsonToWWWFormConverter());
            return returnForm;
        }
    }
}
