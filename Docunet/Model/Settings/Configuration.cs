using System;
using System.Collections.Generic;
using Docunet.Model.Documents;

namespace Docunet.Model.Settings
{
    /// <summary>
    /// The settings a docunet://settings?name=value&amp;... link asks for, read against the current
    /// configuration; DocunetConfiguration.ConfigureUsingURI applies them.
    /// </summary>
    public class Configuration
    {
        public Configuration(DocunetConfiguration current)
        {
            Current = current;
        }

        public DocunetConfiguration Current { get; }

        /// <summary>
        /// The requested values by setting name (any case).
        /// </summary>
        public IDictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Takes one "name=value" pair split at '='; anything else is ignored.
        /// </summary>
        public void AssignValues(string[] keyValue)
        {
            if (keyValue != null && keyValue.Length == 2 && !string.IsNullOrEmpty(keyValue[0]))
            {
                Values[keyValue[0]] = keyValue[1];
            }
        }
    }
}
