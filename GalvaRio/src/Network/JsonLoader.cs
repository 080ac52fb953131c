/*
 * Fetches a URL as UTF-8 text and turns it into T. The text is passed through as-is when T is
 * string; otherwise Json.NET deserializes it. It plugs ObjectConverter into DataLoaderGeneral as
 * the converter. After a successful load it can also pass the untrimmed raw text to a second
 * callback. The non-generic JsonLoader is the string form without that raw callback.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace GalvaRio.Network
{
	public class JsonLoader<T> : DataLoaderGeneral<T> where T : class
	{
		private Action<string> successRawCallback;

		public JsonLoader(string _url, Action<T> _successCallBack, Action<string> _successRawCallback, Action<string> _errorCallback)
			: base(_url, _successCallBack, _errorCallback, ObjectConverter)
		{
			this.successRawCallback = _successRawCallback;
		}

        protected override void LoadFinished()
        {
			// The base finishes first, so success and loadedByte are final before the raw callback
			// is considered.
			base.LoadFinished();

			if(base.success && successRawCallback != null )
            {
				successRawCallback(System.Text.Encoding.UTF8.GetString(loadedByte));
			}
        }

        /// <summary>
        /// Static because it is passed to the base constructor, where instance members are not yet
        /// usable.
        /// </summary>
        protected static T ObjectConverter(byte[] inputData)
		{
			T obj = null;
			// Leading and trailing whitespace is trimmed first; for example "  {\"a\":1}\n" is
			// deserialized from {"a":1}.
			string result = System.Text.Encoding.UTF8.GetString(inputData).Trim();

			if (typeof(T) == typeof(string))
                obj = result as T;
            else
                obj = JsonConvert.DeserializeObject<T>(result);

			return obj;
		}
	}

	public class JsonLoader : JsonLoader<string>
	{
		public JsonLoader(string _url, Action<string> _successCallBack, Action<string> _errorCallback)
			: base(_url, _successCallBack, null, _errorCallback) { }
	}
}
