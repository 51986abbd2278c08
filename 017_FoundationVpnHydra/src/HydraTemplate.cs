/*
 * Static helpers over a JSON configuration template. They collect string values marked with '#' as
 * parameter references and build a filled copy of a prototype by swapping '#' and '$' markers for
 * supplied tokens. They also fetch the transport module object and the DNS proxy rules array at
 * fixed JSON paths. A node that is missing or of the wrong type at those paths is logged as fatal
 * and raised as InvalidApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Runtime;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using NLog;

namespace Foundation.Vpn.Hydra
{
	internal static class HydraTemplate
	{
		[NotNull]
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		[NotNull]
		private const String TransportModuleJPath = "$.modules.tranceport",
							 DnsProxyRulesJPath   = "$.modules.viper.dns-proxy.proxy-rules";

		[NotNull]
		[PublicAPI]
		public static IEnumerable<String> GatherReferences([NotNull] JObject template)
		{
			// Keeps each non-null string token starting with '#' and yields it without the mark,
			// so "#dns" gives "dns". The sequence is lazy and repeats are not removed.
			return template.AllTokens()
						   .Where(x => x.Type == JTokenType.String)
						   .Cast<JValue>()
						   .Where(x => x.Value != null)
						   .Select(x => (String) x.Value)
						   .Where(x => x.Length > 0 && x[0] == '#')
						   .Select(x => x.Substring(1));
		}

		[NotNull]
		public static (JObject Output, ISet<String> Referenced) Populate([NotNull] JObject prototype, [NotNull] IDictionary<String, JToken> parameters)
		{
			Check.NotNull(prototype, nameof(prototype));
			Check.NotNull(parameters, nameof(parameters));

			// Working on a deep clone leaves the prototype untouched, so it can be populated again
			// with other parameters.
			var output = (JObject) prototype.DeepClone();
			// Names are recorded ignoring case, so "Foo" and "foo" count once, while the lookup
			// itself uses the dictionary's own comparer.
			var referenced = new HashSet<String>(StringComparer.OrdinalIgnoreCase);

			foreach (var token in output.AllTokens())
			{
				if (token.Type != JTokenType.Property)
					continue;

				var prop = (JProperty) token;
				var val  = prop.Value;

				//	{
				//		foo: "#baz"
				//	}
				if (val.Type != JTokenType.String)
					continue;

				var str = (String) ((JValue) val).Value;

				if (String.IsNullOrEmpty(str))
					continue;

				// A '#' marks a caller parameter and a '$' marks an SDK value. Both are looked up
				// in the same dictionary by the text after the mark.
				var inParams = str[0] == '#';
				var fromSdk  = str[0] == '$';

				if (!inParams && !fromSdk)
					continue;

				// For "#baz" the key is "baz", and a lone "#" gives an empty key.
				var paramName = str.Substring(1);

				if (parameters.TryGetValue(paramName, out var paramVal))
				{
					//	Parameter value was found.
					//	Replace property value with it and mark parameters as referenced
					prop.Value = paramVal;
					// Only '#' hits are reported as referenced; a '$' hit is substituted but not
					// recorded.
					if (inParams)
						referenced.Add(paramName);
				}
				else
				{
					//	Replace 'nonreferenced' (optional) param values with empty JSON objects
					if (inParams)
						prop.Value = new JObject();
					//	SDK value wasn't found. Replace it with null
					else
						prop.Value = JValue.CreateNull();
				}
			}

			return (output, referenced);
		}

		[PublicAPI]
		[NotNull]
		public static JObject GetTransportObject([NotNull] JObject template)
		{
			Check.NotNull(template, nameof(template));

			// SelectToken gives null for an absent path, which is treated as a broken template.
			var transportNode = template.SelectToken(TransportModuleJPath);

			if (transportNode == null)
			{
				Logger.Fatal(CultureInfo.InvariantCulture, "'{0}' doesn't exist", TransportModuleJPath);
				throw new InvalidApplicationException("Hydra configuration template is broken.");
			}

			if (transportNode.Type != JTokenType.Object)
			{
				Logger.Fatal(CultureInfo.InvariantCulture, "'{0}' is not an object ({1})", TransportModuleJPath, transportNode.Type);
				throw new InvalidApplicationException("Hydra configuration template is broken.");
			}

			// The template's own node is returned, not a copy, so edits to it change the template.
			return (JObject) transportNode;
		}

		[PublicAPI]
		[NotNull]
		public static JArray GetDnsProxyRulesArray([NotNull] JObject template)
		{
			Check.NotNull(template, nameof(template));

			// The checks match GetTransportObject, except that the node must be an array; it is
			// returned without copying.
			var transportNode = template.SelectToken(DnsProxyRulesJPath);

			if (transportNode == null)
			{
				Logger.Fatal(CultureInfo.InvariantCulture, "'{0}' doesn't exist", DnsProxyRulesJPath);
				throw new InvalidApplicationException("Hydra configuration template is broken.");
			}

			if (transportNode.Type != JTokenType.Array)
			{
				Logger.Fatal(CultureInfo.InvariantCulture, "'{0}' is not an array ({1})", DnsProxyRulesJPath, transportNode.Type);
				throw new InvalidApplicationException("Hydra configuration template is broken.");
			}

			return (JArray) transportNode;
		}
	}
}
