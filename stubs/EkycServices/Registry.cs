// Part of the stand-in for the outside web services: its small registry file, one record a line,
// fields split by '|':  setting|name|value,  account|number|ifsc|holder name,  pan|number|name|dob|status
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EkycServices
{
    public sealed class Registry
    {
        private readonly List<string[]> records = new List<string[]>();

        public Registry(string file)
        {
            foreach (string line in File.ReadAllLines(file))
                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                    records.Add(line.Split('|').Select(x => x.Trim()).ToArray());
        }

        /// <summary>The value of a setting, or null.</summary>
        public string Setting(string name)
        {
            string[] record = Find("setting", r => r[1] == name);
            return record == null ? null : record[2];
        }

        /// <summary>The first record of a kind that matches, or null.</summary>
        public string[] Find(string kind, Func<string[], bool> match)
        {
            return records.FirstOrDefault(r => r[0] == kind && match(r));
        }
    }
}
