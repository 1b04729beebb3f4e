// Stand-in for the host's context: replaces {Name} placeholders from its own values and logs to
// the console, keeping the user errors for its caller.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Host
{
    public class HostContext : IContext
    {
        public Dictionary<string, string> Placeholders { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> SecurePlaceholders { get; } = new Dictionary<string, string>();
        public List<string> UserErrors { get; } = new List<string>();

        public string ReplacePlaceholders(string text, ReplacePlaceholderOptions options = null)
        {
            if (text == null)
            {
                return null;
            }

            bool secure = options != null && options.IncludeSecurePlaceholders;
            return Regex.Replace(text, @"\{(\w+)\}", match =>
            {
                string name = match.Groups[1].Value;
                if (Placeholders.TryGetValue(name, out var value) || (secure && SecurePlaceholders.TryGetValue(name, out value)))
                {
                    return value;
                }
                return match.Value;
            });
        }

        public void LogDebugMessage(LogLevel level, string message)
        {
            Console.WriteLine("[" + level + "] " + message);
        }

        public void LogException(LogLevel level, Exception exception)
        {
            Console.WriteLine("[" + level + "] " + exception);
        }

        public void LogUserErrorMessage(string message)
        {
            UserErrors.Add(message);
            Console.WriteLine("[User] " + message);
        }
    }
}
