/*
 * Plain data holder for a profile that Newtonsoft.Json maps through the key names in its
 * attributes; the Tags and Labels setters store the array reference as given.
 */
using Newtonsoft.Json;

namespace App.Profiles
{
    internal class ProfileRecord
    {
        private string id;
        
        private string[] tags;
        
        private string[] labels;

        [JsonProperty("id")]
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Serialized under the attribute's short key, not the property name, so renaming the
        /// property leaves the JSON format unchanged.
        /// </summary>
        [JsonProperty("d4")]
        public string[] Tags
        {
            get
            {
                return tags;
            }
            set
            {
                tags = value;
            }
        }

        [JsonProperty("d6")]
        public string[] Labels
        {
            get
            {
                return labels;
            }
            set
            {
                labels = value;
            }
        }
    }
}
