/*
 * Holds the fixed texts used by the Ekyc penny-drop request and the master-table lookups. These
 * are the user-facing error and status messages, the EKYCINTGMASTER column and code names, the
 * HTTP and timestamp settings, and the JSON key fragments that are concatenated into the request
 * body.
 */
using System;

namespace Ekyc
{
    /// <summary>
    /// Message texts that are written into the caller's gcErrormessage. The entries built with
    /// Environment.NewLine are static readonly rather than const, because a property value is not a
    /// compile-time constant.
    /// </summary>
    public class EKYCMSG
    {
        public const string MESSAGE1 = "No Connection, Contact sofware support.";
        public const string MESSAGE205 = "This library must run as a 64-bit process on a 64-bit operating system.";

        /// <summary>
        /// Prefix for success reports; the lookups append the row count, so a result with 4 rows
        /// reads back as "No. of Rows: 4".
        /// </summary>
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

    public class EKYCCONSTANT
    {
        /// <summary>
        /// CCODE and CVALUE name the key/value columns of EKYCINTGMASTER. The four lbl codes are
        /// compared with CCODE after both sides are upper-cased and trimmed, so their casing here
        /// does not matter.
        /// </summary>
        public const string constColumnccode = "CCODE";
        public const string constColumncvalue = "CVALUE";
        public const string constlblInputmode = "Inputmode";
        public const string constlblEntitytoken = "Entitytoken";
        public const string constlblPartnertoken = "Partnertoken";
        public const string constlblPennydropurl = "Pennydropurl";

        public const string constContenttypejson = "application/json";
        public const string constPost = "POST";
        /// <summary>
        /// Both formats give 14 digits on a 24-hour clock; the first becomes the request id and the
        /// second becomes the timestamp member.
        /// </summary>
        public const string constDatetimeformatddMMyyyyhhmmss = "ddMMyyyyHHmmss";
        public const string constDatetimeformatyyyymmddhhmmss = "yyyyMMddHHmmss";

        public const string constChanteltypedelimiter = "";
        /// <summary>
        /// Appended after each string value: it closes the value's quotes and adds the comma that
        /// separates it from the next member.
        /// </summary>
        public const string constChanteltypecommadelimiter = "\",";
        public const string constChanteltypeclosedelimiter = "\",";

        public const string constTransreletiontypelatest = "LATEST";
        public const string constNSDlntegratorpennydrop = "NSDLPENNYDROP";
        public const string constChanrelationcode = "PENNYDROP";
        public const string constChannelid = "NSDL";
        public const string constChanteltype = "IFSC:";
        public const string constNsdlpennydropchantranssubtyp = "PENNYDROP";

        /// <summary>
        /// Each JSON fragment holds the key, the colon and the value's opening quote, so the
        /// builder appends the value and then a closing delimiter. The fragments ending in "{" open
        /// nested objects, and blockclose ends one of them with a trailing comma.
        /// </summary>
        public const string constendtokenInputmode = "\"inputMode\": \"";
        public const string constendtokenentitytoken = "\"entityToken\": \"";
        public const string constendtokenacType = "\"acType\": \"SAVINGS\",";
        public const string constendtokenchantranid = "\"chanTranId\": \"";
        public const string constendtokenreqid = "\"reqId\": \"";
        public const string constendtokenPartnerrequestid = "\"partnerRequestId\": \"";
        public const string constendtokenchanneldetails = "\"channelDetails\": {";
        public const string constendtokenchanteltypecsv = "\"chanTelTypeCsv\": \"";
        public const string constendtokenchanrelationcode = "\"chanRelationCode\": \"";
        public const string constendtokeninqmachineip = "\"inqMachineIp\": \"";
        public const string constendtokenridelecblock = "\"ridElecBlock\": {";
        public const string constendtokenbankdetails = "\"bankDetails\": {";
        public const string constendtokenchanid = "\"chanId\": \"";
        public const string constendtokenbnkactnum = "\"bnkActNum\": \"";
        public const string constendtokenClientname = "\"clientName\": \"";
        public const string constendtokenIFSCcode = "\"ifscCode\": \"";
        public const string constendtokenblockclose = "},";
        public const string constendtokenridelimiter = "\"ridElimiter\": \"";
        public const string constendtokentransreletiontype = "\"transRelationType\": \"";
        public const string constendtokentimestamp = "\"timestamp\": \"";
        public const string constendtokenchantranssubtyp = "\"chanTranSubTyp\": \"";
        public const string constendtokenridelecsignature = "\"ridElecSignature\": \"";
        /// <summary>
        /// Closes the signature value and appends the fixed ridElecMatchingScheme member, which
        /// names the same HMAC-SHA512 algorithm that signaturechecksum uses.
        /// </summary>
        public const string constendtokenridelecmatchingscheme = "\",\n  \"ridElecMatchingScheme\": \"HMACSHA512\"";
        /// <summary>
        /// Closes channelDetails and then the root object, which ends the request body.
        /// </summary>
        public const string constendtokenridelecmatchingncurl = "}\n}";
    }
}
