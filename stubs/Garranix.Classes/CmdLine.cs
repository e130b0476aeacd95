// Stand-in for the maker's Garranix.Classes (which we don't have): command-line parsing.
// Syntax: /name=value, or /name alone for "true"; names are case-insensitive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Garranix.Classes
{
    public interface ICmdLineClass
    {
        string GetHelpDescription();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ArgumentAttribute : Attribute
    {
        public ArgumentAttribute(string[] names)
        {
            Names = names;
        }

        public string[] Names { get; private set; }

        public string HelpText { get; set; }
    }

    public static class CmdLineToClass
    {
        /// <summary>
        /// Fills the target's [Argument] properties; an unknown argument throws with the help text.
        /// </summary>
        public static T ParseArguments<T>(string[] args, T target) where T : ICmdLineClass
        {
            var properties = target.GetType().GetProperties()
                .Select(p => new { Property = p, Argument = p.GetCustomAttribute<ArgumentAttribute>() })
                .Where(p => p.Argument != null).ToList();

            foreach (var pair in CmdParams.Split(args))
            {
                var match = properties.FirstOrDefault(p => p.Argument.Names.Contains(pair.Key, StringComparer.OrdinalIgnoreCase));
                if (match == null)
                {
                    var help = new StringBuilder();
                    help.AppendLine("Unknown argument: " + pair.Key);
                    help.AppendLine(target.GetHelpDescription());
                    foreach (var p in properties)
                        help.AppendLine(string.Format("  /{0}: {1}", string.Join(", /", p.Argument.Names), p.Argument.HelpText));
                    throw new ArgumentException(help.ToString());
                }
                match.Property.SetValue(target, Convert.ChangeType(pair.Value, match.Property.PropertyType));
            }
            return target;
        }
    }

    public class CmdParams
    {
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CmdParams(string[] args)
        {
            foreach (var pair in Split(args))
                _params[pair.Key] = pair.Value;
        }

        public string this[string name]
        {
            get
            {
                string value;
                return _params.TryGetValue(name, out value) ? value : null;
            }
        }

        public int Count
        {
            get { return _params.Count; }
        }

        internal static IEnumerable<KeyValuePair<string, string>> Split(string[] args)
        {
            foreach (string arg in args ?? new string[0])
            {
                string text = arg.TrimStart('/');
                int eq = text.IndexOf('=');
                yield return eq < 0
                    ? new KeyValuePair<string, string>(text, "true")
                    : new KeyValuePair<string, string>(text.Substring(0, eq), text.Substring(eq + 1));
            }
        }
    }
}
