// Stand-in for the .NET Framework's Microsoft.VisualBasic (not shipped by Mono on Debian): the
// string functions and conversion the Ekyc library calls, with Visual Basic's 1-based positions.
using System;
using System.Globalization;

namespace Microsoft.VisualBasic
{
    public enum CompareMethod
    {
        Binary = 0,
        Text = 1
    }

    public static class Strings
    {
        /// <summary>The position (from 1) of the first 'String2' in 'String1', or 0.</summary>
        public static int InStr(string String1, string String2, CompareMethod Compare = CompareMethod.Binary)
        {
            if (string.IsNullOrEmpty(String1))
                return 0;
            if (string.IsNullOrEmpty(String2))
                return 1;
            return String1.IndexOf(String2, Compare == CompareMethod.Text ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal) + 1;
        }

        /// <summary>The characters of 'str' from position 'Start' (from 1) to its end.</summary>
        public static string Mid(string str, int Start)
        {
            if (Start <= 0)
                throw new ArgumentException("Argument 'Start' must be greater than zero.", "Start");
            if (str == null || Start > str.Length)
                return string.Empty;
            return str.Substring(Start - 1);
        }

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

namespace Microsoft.VisualBasic.CompilerServices
{
    public static class Conversions
    {
        public static string ToString(int Value)
        {
            return Value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
