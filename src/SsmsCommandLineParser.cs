using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Ssms Command Line Parser
    /// </summary>
    public class SsmsCommandLineParser
    {
        HashSet<string> _keyValuePairs = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        {
            "s", "d", "u", "log", "p"
        };

        private readonly string _commandLineArgs;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsmsCommandLineParser" /> class.
        /// </summary>
        /// <param name="commandLine">The commandline passed to Ssms.</param>
        public SsmsCommandLineParser(string commandLine)
        {
            _commandLineArgs = commandLine ?? string.Empty;

            // SSMS accepts multiple filenames separated by a comma, strip them out
            _commandLineArgs = _commandLineArgs.Replace(",", " ");
        }

        /// <summary>
        /// Gets the query file names.
        /// </summary>
        /// <returns>The enumerable list of file names</returns>
        public IEnumerable<string> GetQueryFileNames()
        {
            var queryFileNames = new List<string>();

            var splitInput = new List<string>(Regex.Matches(_commandLineArgs, @"[\""].+?[\""]|[^ ]+").Cast<Match>().Select(m => m.Value));
            var index = 0;
            while (index < splitInput.Count)
            {
                var s = splitInput[index];
                if (s.StartsWith("-") || s.StartsWith("/"))
                {
                    var arg = s.Substring(1);
                    if (_keyValuePairs.Contains(arg))
                    {
                        index += 2;
                    }
                    else
                    {
                        index += 1;
                    }
                    continue;
                }

                index += 1;
                queryFileNames.Add(s);
            }

            return queryFileNames;
        }

        /// <summary>
        /// Checks if the arguments have a specific query to open
        /// </summary>
        public bool WasOpenedWithSpecificQuery()
        {
            return GetQueryFileNames().Any();
        }
    }
}
