using System;
using System.Data;
using Ldcommon;

namespace Example
{
    /// <summary>
    /// Calls the library as its callers do: an ldclasslibrary with an opened connection, one job, its result.
    /// Usage: Example.exe "User Id=..;Password=..;Data Source=host:port/database" STATECODE PINCODE
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe CONNECTIONSTRING STATECODE [PINCODE]");
                return 2;
            }

            var loLdcommon = new ldclasslibrary(args[0]);
            loLdcommon.gcConn.Open();

            DataTable rows = new Ekyc.Ekyc().getStatePincode(loLdcommon, args[1], args.Length > 2 ? args[2] : "");
            if (rows == null)
            {
                Console.WriteLine(loLdcommon.gcErrormessage);
                return 1;
            }

            foreach (DataRow row in rows.Rows)
                Console.WriteLine("{0}  {1}  {2}  {3}", row["STATECODE"], row["STATENAME"], row["PINCODE"], row["DISTRICTNAME"]);
            return 0;
        }
    }
}
