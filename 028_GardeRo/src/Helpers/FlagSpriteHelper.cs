using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using GardeRo.Properties;

namespace GardeRo.Helpers
{
    public static class FlagSpriteHelper
    {
        /// <summary>
        /// The flag of a country code (as the server list names it, e.g. "de_fra"), cut from the
        /// flag sprite where the sprite's style sheet places ".flag-&lt;code&gt;"; null for a code
        /// the style sheet does not know.
        /// </summary>
        public static Bitmap GetFlagImage(string countryCode)
        {
            var rule = Regex.Match(Resources.flagspritescss,
                @"\.flag-" + Regex.Escape(countryCode) + @"\s*\{[^}]*?height:\s*(\d+)px;\s*width:\s*(\d+)px;\s*background-position:\s*(-?\d+)px\s+(-?\d+)px");
            if (!rule.Success)
                return null;

            int height = int.Parse(rule.Groups[1].Value, CultureInfo.InvariantCulture);
            int width = int.Parse(rule.Groups[2].Value, CultureInfo.InvariantCulture);
            int x = -int.Parse(rule.Groups[3].Value, CultureInfo.InvariantCulture);
            int y = -int.Parse(rule.Groups[4].Value, CultureInfo.InvariantCulture);
            var sprite = Resources.flagsprites;
            return sprite.Clone(new Rectangle(x, y, width, height), sprite.PixelFormat);
        }
    }
}
