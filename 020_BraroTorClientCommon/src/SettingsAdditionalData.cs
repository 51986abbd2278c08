using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraroTor.Client.Common
{
    public static partial class Settings
    {
        /// <summary>
        /// The JSON object in AdditionalJson as URL query pairs, e.g. {"a":1,"b":"x y"} gives
        /// "a=1&amp;b=x%20y"; empty when there is no JSON object.
        /// </summary>
        private static String GetAdditionalJsonDataURLFormat()
        {
            JObject data;
            try
            {
                data = JsonConvert.DeserializeObject(GlobalInfo.Settings.AdditionalJson ?? "") as JObject;
            }
            catch (JsonException)
            {
                return "";
            }
            if (data == null)
                return "";
            return String.Join("&", data.Properties().Select(p =>
                Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None))));
        }
    }
}
