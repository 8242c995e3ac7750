using System;

namespace Ekyc
{
    public class EKYCMSG
    {
        public const string MESSAGE1 = "No Connection, Contact sofware support.";
        public const string MESSAGE205 = "This library must run as a 64-bit process on a 64-bit operating system.";

        public const string MESSAGE1697 = "No. of Rows: ";
        public const string MESSAGE1728 = "Server Script Error : ";
        public static readonly string MESSAGE1775 = Environment.NewLine + "Function name: ";
        public static readonly string MESSAGE1815 = Environment.NewLine + "Inner exception : ";

        public const string MESSAGE4323 = "Error at Server Script : ";
        public static readonly string MESSAGE7509 = Environment.NewLine + "Function name: ";
        public const string MESSAGE7530 = " Line Error No." ;

        public const string MESSAGE36914 = " Line Error No." ;

        public const string MESSAGE70552 = "Data not available";

        public const string MESSAGE105476 = "Request URL is Blank";

        public const string MESSAGE105620 = "Partner Token is Blank";

        public const string MESSAGE162327 = "Bank account number is blank";

        public const string MESSAGE162404 = "IFSC Code is blank";

        public const string MESSAGE163836 = "Input Mode is blank";

        public const string MESSAGE163927 = "Entity Token is blank";

        public const string MESSAGE164042 = "Ekyc Integration details of API not configured";

        public const string MESSAGE164880 = " Line Error No.";
    }
}
