/*
 * Collects telemetry key/value pairs as an ordered list of one-field JSON objects, each value
 * stored as a string. Pops.PostTelemetry copies the list into the key_values array, and the two
 * dictionary methods flatten it into maps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
    //------------------------------------------------------------------------
	//			Telemetry
	//------------------------------------------------------------------------
    public class TelemetryParameters
    {
        private List<JSONObject> parameters = new List<JSONObject>();

        public void Add(string key, string value)
        {
            JSONObject param = new JSONObject();
            param.AddField(key, value);

            parameters.Add(param);
        }

        public void Add(string key, int value)
        {
            JSONObject param = new JSONObject();
            // Non-string values become their ToString text. For example, 5 gives "5" and true
            // gives "True"; a float follows the current culture, so 1.5 may become "1,5".
            param.AddField(key, value.ToString());
            parameters.Add(param);
        }

        public void Add(string key, float value)
        {
            JSONObject param = new JSONObject();
            param.AddField(key, value.ToString());
			parameters.Add(param);
        }

        public void Add(string key, bool value)
        {
            JSONObject param = new JSONObject();
            param.AddField(key, value.ToString());
			parameters.Add(param);
        }

        public List<JSONObject> Parameters
        {
            get { return parameters; }
        }

        public Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            foreach (JSONObject param in parameters)
            {

                // Dictionary.Add throws ArgumentException if the same key was added twice, e.g.
                // two "loadtype" entries.
                foreach(string keyString in param.keys) {
                    dictionary.Add(keyString, param.GetField(keyString).str);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Same flattening as ToDictionary, including the exception on duplicate keys, but typed as
        /// object values for APIs that expect that form.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, object> ToIDictionary() {
			System.Collections.Generic.IDictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>();

			foreach (JSONObject param in parameters)
			{

				foreach(string keyString in param.keys) {
					dictionary.Add(keyString, param.GetField(keyString).str);
				}
			}

			return dictionary;
        }

    }
