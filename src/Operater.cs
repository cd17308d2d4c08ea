/*
 * Holds shared settings and transaction values as public static fields in five static classes, so
 * any code in the assembly can write a value in one place and read it elsewhere without passing
 * objects. Nothing here validates, resets or locks these fields. Each field keeps the last value
 * written, so callers must assign inputs before the code that reads them runs. String fields start
 * empty rather than null, and int and decimal fields start at zero.
 */
using System.Windows.Forms;
using System.Media;
using System.Data.SqlClient;
using System.Reflection.Emit;
using System.Collections; //ArrayList

namespace Ixletra
{
    /// <summary>
    /// Every field here is a string that starts empty, so readers can concatenate or compare them
    /// without null checks. Any numeric value stored here stays text and must be parsed by the
    /// reader.
    /// </summary>
    public static class tprn
    {
        public static string szIdModul = "";
        public static string szIdDocument = "";
        public static string szFile = "";
        public static string szHost = "";
        public static string szDatabase = "";
        public static string szDatumOd = "";
        public static string szDatumDo = "";
        public static string szDocOd = "";
        public static string szDocDo = "";
        public static string szDesc1 = "";
        public static string szDesc2 = "";
        public static string szText0 = "";
        public static string szText1 = "";
        public static string szText2 = "";
        public static string szText3 = "";
        public static string szText4 = "";         
        public static string szText5 = "";         
        public static string szText6 = "";
        public static string szText7 = "";
        public static string szText8 = "";
        public static string szText9 = "";
        public static string szOperater = "";
        public static string szIdOper = "";
        public static string szDate = "";
        public static string szMjeTroska = "";
        public static string szMtOpis = "";        
        public static string szSifFirme = "";
        public static string szFirmaVlasnik = "";
        public static string szFirmaVl2 = "";
        public static string szProm = "";
        public static string szToDo = "";
        public static string szLang = "";
        public static string szMKD = "";
        public static string szStr1 = "";
        public static string szStr2 = "";
        public static string szStr3 = "";
        public static string szStr4 = "";
    }
    public static class cecr
    {
        /// <summary>
        /// These four fields hold their values as the text "0" rather than as ints, so code that
        /// tests them compares or parses strings.
        /// </summary>
        public static string sziPort_I = "0";
        public static string szbPort_I = "0";
        public static string szbSum_I = "0";
        public static string szbLogWrite = "0";
        public static string szParam_I = "";
        public static string szProtIdent = "";
        public static string szTerminalID = "";
        public static string szSourceID = "";
        // input
        public static int iSequentNum = 0;
        public static string szTransType = "";
        public static string szPrintFlag = "";
        public static string szCashierID = "";
        public static string szUlaz = "";
        public static string szBlag = "";
        public static string szPom = "";
        public static string szRacun = "";
        public static string szNpSif = "";
        /// <summary>
        /// Because this is an int, a value with a fractional part must be scaled or rounded before
        /// assignment, unlike the decimal fields in the next class.
        /// </summary>
        public static int iIznos = 0;
        public static string szEsc2 = "";
        public static string szEsc3 = "";
        public static string szEsc6 = "";
        public static string szEsc28 = "";
        public static string szEsc21 = "";
    }
    /// <summary>
    /// The trailing numbers 0 to 22 give the fields a position in declaration order; the last two
    /// fields carry no number and so sit outside that sequence.
    /// </summary>
    public static class XAns
    {
        public static string szUlaz = ""; // 0
        public static string szBlagajna = ""; // 1
        public static string szRacun = ""; // 2
        public static string szProtocol = ""; // 3
        public static string szSeqNum = ""; // 4
        public static string szTransType = ""; // 5
        public static string szTransFlag = ""; // 6
        public static string szNumDatVrij = ""; // 7
        public static string szPinEntry = ""; // 8
        /// <summary>
        /// Kept as decimal, so fractional values are held exactly; it starts at 0.
        /// </summary>
        public static decimal dIznos1 = 0; // 9     
        public static string szCardSource = ""; // 10
        public static string szCardNumb = ""; // 11     
        public static string szExpirDate = ""; // 12
        public static string szBrOdobr = ""; // 13    
        public static string szTID = ""; // 14 
        public static string szMID = ""; // 15
        public static string szCardAssoc = ""; // 16
        public static string szSale = ""; // 17 
        public static string szCurrency = ""; // 18
        public static string szMerchantName = ""; // 19
        public static string szMsgForDisp = ""; // 20
        public static string szAppIdent = ""; // 21
        /// <summary>
        /// Held as an int with 0 as its starting value, so readers test it numerically rather than
        /// as text.
        /// </summary>
        public static int bPotpis = 0; // 22
        public static string gatewayPaymentId = "";
        public static decimal dNapojnica = 0;
    }

    /// <summary>
    /// Every value here is a string starting empty, including expiresIn, interval and lastRefresh,
    /// which need parsing before any numeric use; an empty value means nothing has been assigned
    /// yet.
    /// </summary>
    public static class Teya
    {
        public static string clientId = string.Empty;
        public static string clientSecret = string.Empty;
        public static string deviceCode = string.Empty;
        public static string interval = string.Empty;
        public static string accessToken = string.Empty;
        public static string refreshToken = string.Empty;
        public static string expiresIn = string.Empty;
        public static string tokenType = string.Empty;
        public static string storeId = string.Empty;
        public static string terminalId = string.Empty;
        public static string szPrintFlag = string.Empty;
        public static string lastRefresh = string.Empty;
        public static string instanceId = string.Empty;
        public static string uUid = string.Empty;
        public static string enableRefund = string.Empty;
        public static string apiUrl = string.Empty;
        public static string idUrl = string.Empty;
    }
    /// <summary>
    /// Holds a single string, initially empty, shared the same way as the fields above.
    /// </summary>
    public static class bpar
    {
        public static string szPosOperationId = "";
    }
}
