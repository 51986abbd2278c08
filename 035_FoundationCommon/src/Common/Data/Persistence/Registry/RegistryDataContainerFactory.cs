using System;
using Foundation.Annotations;
using Microsoft.Win32;

namespace Foundation.Common.Data.Persistence.Registry
{
    public sealed class RegistryDataContainerFactory : IRegistryDataContainerFactory
    {
        public IRegistryDataContainer Open([NotNull] string name, bool readOnly = false)
        {
            Check.NotEmpty(name, nameof(name));

            ParseName(name, out var hive, out var view, out var path);

            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                var key = readOnly ? baseKey.OpenSubKey(path, false) : baseKey.CreateSubKey(path);

                return new RegistryDataContainer(key);
            }
        }

        private static void ParseName(string name, out RegistryHive hive, out RegistryView view, out string path)
        {
            string root;
            var colon = name.IndexOf(':');
            if (colon > 0)
            {
                root = name.Substring(0, colon);
                path = name.Substring(colon + 1);
            }
            else
            {
                var slash = name.IndexOf('\\');
                root = slash > 0 ? name.Substring(0, slash) : name;
                path = slash > 0 ? name.Substring(slash + 1) : string.Empty;
            }

            view = RegistryView.Default;
            if (root.EndsWith("32", StringComparison.Ordinal))
            {
                view = RegistryView.Registry32;
                root = root.Substring(0, root.Length - 2);
            }
            else if (root.EndsWith("64", StringComparison.Ordinal))
            {
                view = RegistryView.Registry64;
                root = root.Substring(0, root.Length - 2);
            }

            switch (root.ToUpperInvariant())
            {
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    hive = RegistryHive.CurrentUser;
                    break;
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    hive = RegistryHive.LocalMachine;
                    break;
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    hive = RegistryHive.ClassesRoot;
                    break;
                case "HKU":
                case "HKEY_USERS":
                    hive = RegistryHive.Users;
                    break;
                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    hive = RegistryHive.CurrentConfig;
                    break;
                default:
                    throw new ArgumentException($"Unknown registry hive in `{name}`.", nameof(name));
            }

            path = path.Trim('\\');
        }
    }
}
