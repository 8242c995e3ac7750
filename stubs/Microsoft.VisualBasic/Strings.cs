// Stand-in for the .NET Framework's Microsoft.VisualBasic (not shipped by Mono on Debian): the
// string function the Ekyc library calls.
using System;

namespace Microsoft.VisualBasic
{
    public enum CompareMethod
    {
        Binary = 0,
        Text = 1
    }

    public static class Strings
    {
        /// <summary>'Expression' cut at each 'Delimiter', into at most 'Limit' pieces (-1: no limit).</summary>
        public static string[] Split(string Expression, string Delimiter = " ", int Limit = -1, CompareMethod Compare = CompareMethod.Binary)
        {
            if (string.IsNullOrEmpty(Expression))
                return new[] { string.Empty };
            if (string.IsNullOrEmpty(Delimiter) || Limit == 1)
                return new[] { Expression };
            var comparison = Compare == CompareMethod.Text ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal;
            var pieces = new System.Collections.Generic.List<string>();
            int start = 0, found;
            while ((Limit < 0 || pieces.Count < Limit - 1) && (found = Expression.IndexOf(Delimiter, start, comparison)) >= 0)
            {
                pieces.Add(Expression.Substring(start, found - start));
                start = found + Delimiter.Length;
            }
            pieces.Add(Expression.Substring(start));
            return pieces.ToArray();
        }
    }
}
