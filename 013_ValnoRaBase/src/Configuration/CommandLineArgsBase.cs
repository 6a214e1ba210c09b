/*
 * Fills a settings object's properties from command-line arguments of the form /name value. The
 * constructor drops null and empty arguments, lowercases the rest, and runs Reload. Reload asks
 * GetProperty for each property under the key "/" plus the lowercased property name. Reload runs
 * before any derived constructor body, so assignments made there overwrite the parsed values.
 */
using ValnoRa.Base.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

namespace ValnoRa.Base.Configuration
{
    public abstract class CommandLineArgsBase :  AutoSetPropertiesObject
    {
        private readonly List<string> commandLineArgs;

        public CommandLineArgsBase(string[] args)
        {
            this.commandLineArgs = FilterArgs(args);

            this.Reload();
        }

        protected override object GetProperty(PropertyInfo pi, object defaultValue)
        {
            var key = "/" + pi.Name.ToLower(CultureInfo.InvariantCulture);

            if (pi.PropertyType == typeof(bool))
            {
                // A bool becomes true when its switch is present; when it is absent the default is
                // returned, so no switch can set a bool to false.
                if (commandLineArgs.Contains(key))
                {
                    return true;
                }
            }
            else
            {
                int index = commandLineArgs.IndexOf(key);

                if (index >= 0)
                {
                    var valueIndex = index + 1;
                    if (commandLineArgs.Count > valueIndex)
                    {
                        var value = commandLineArgs[valueIndex];

                        // A following argument that starts with / is read as the next switch, and
                        // the default is used. For example, /Port 8080 becomes /port 8080, so an
                        // int Port gets 8080. Values are lowercased too.
                        if (!(value.StartsWith("/")))
                        {
                            return TypeDescriptor.GetConverter(pi.PropertyType).ConvertFromInvariantString(value);
                        }
                    }
                }
            }

            return defaultValue;
        }

        private List<string> FilterArgs(string[] args)
        {
            var result = new List<string>();

            if (args != null && args.Length > 0)
            {
                result.AddRange(args.Where(x => !String.IsNullOrEmpty(x)).Select(x => x.ToLower(CultureInfo.InvariantCulture)));
            }

            return result;
        }
    }
}
