// Stand-in for ActiveDs.NameTranslateClass (Active DS Type Library, Windows COM): translates a canonical name
// (example.com/Sales/John Smith) into its distinguished name (CN=John Smith,OU=Sales,DC=example,DC=com). The COM class
// asks a Global Catalog; none is reachable here, so the name is translated by its form: the domain becomes DC parts,
// each container an OU and the last part the CN. Callers bind to the result, which tells whether the object is there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ActiveDs
{
    public class NameTranslateClass
    {
        private string canonicalName;

        public int ChaseReferral { get; set; }

        public void InitEx(int lnSetType, string bstrADsPath, string bstrUserID, string bstrDomain, string bstrPassword)
        {
        }

        public void Set(int lnSetType, string bstrADsPath)
        {
            if (bstrADsPath == null || bstrADsPath.IndexOf('/') <= 0)
            {
                throw new ArgumentException(string.Format("'{0}' is not a canonical name (domain/container/name).", bstrADsPath));
            }

            canonicalName = bstrADsPath;
        }

        public string Get(int lnFormatType)
        {
            var parts = canonicalName.Replace("\\/", "\0").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Replace("\0", "/")).ToList();
            var rdns = new List<string>();
            for (int i = parts.Count - 1; i > 0; i--)
            {
                rdns.Add((i == parts.Count - 1 ? "CN=" : "OU=") + Escape(parts[i]));
            }

            rdns.AddRange(parts[0].Split('.').Select(label => "DC=" + label));
            return string.Join(",", rdns);
        }

        private static string Escape(string value)
        {
            var builder = new StringBuilder();
            foreach (char c in value)
            {
                if (",+\"\\<>;=".IndexOf(c) >= 0)
                {
                    builder.Append('\\');
                }

                builder.Append(c);
            }

            return builder.ToString();
        }
    }
}
