using System;
using System.Globalization;

namespace Vpn.Service
{
    /// <summary>
    /// The start arguments of the client's service launcher: the names of the ready and stop events
    /// and the SID of the user it runs for, each as a flag followed by its value.
    /// </summary>
    internal sealed class ServiceArguments
    {
        public string ReadyEventName { get; private set; }

        public string StopEventName { get; private set; }

        public string UserSid { get; private set; }

        /// <exception cref="ArgumentException">A flag is unknown or has no value.</exception>
        public static ServiceArguments Parse(string[] args)
        {
            var arguments = new ServiceArguments();
            for (var i = 0; i < args.Length; i += 2)
            {
                if (i + 1 == args.Length)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The argument {0} has no value.", args[i]), nameof(args));
                }

                switch (args[i])
                {
                    case "--ready":
                        arguments.ReadyEventName = args[i + 1];
                        break;
                    case "--stop":
                        arguments.StopEventName = args[i + 1];
                        break;
                    case "--sid":
                        arguments.UserSid = args[i + 1];
                        break;
                    default:
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown argument {0}.", args[i]), nameof(args));
                }
            }

            return arguments;
        }
    }
}
