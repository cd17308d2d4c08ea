/*
 * Static helpers that link a cash register to card-payment terminals. They read settings and the
 * current bill from the registry and tprn.szText2 into cecr. They build framed request strings or
 * JSON request models, parse the terminal's answer into the shared XAns fields, and save or reload
 * those fields through the saldo and glava_dnevnih_racuna tables. All state lives in the static
 * cecr, XAns, Teya, tprn and bpar members, so the order of calls matters: FillRegParams or
 * FillRegParamsTeya fills cecr, a GetRequest* builder uses it and advances the sequence number, a
 * ParsePosAnswer* variant fills XAns, and an XDbCreateSaldoXAns* call stores it. Storno builders
 * later find that stored answer again through the 18-character reference kept in opis_c.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Text;
using Microsoft.Win32;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Ixletra.Models;

namespace Ixletra
{
	public class uttp
	{
		/// <summary>
		/// Appends one line of text to a per-register log file named after tprn.szText0 with the
		/// extension .POS, inside the C:\1XSERVIS folder.
		/// </summary>
		public static bool CreateInfoPosFile(string sAction, string sMessage)
		{
			StringBuilder sb = new StringBuilder("C:\\1XSERVIS\\");

			sb.Append(tprn.szText0);
			sb.Append(".POS");

			// File.AppendText creates the file if it is missing, but the folder must already
			// exist; otherwise the call throws and the method does not return.
			using (StreamWriter sw = File.AppendText(sb.ToString()))
			{
				// Each call writes one line holding the action, a space, then the message, so
				// repeated calls accumulate in order.
				sw.WriteLine("{0} {1}", sAction, sMessage);
				sw.Flush();
				sw.Close();
			}
			// The result is always true; every failure surfaces as an exception instead.
			return (true);
		}
		/// <summary>
		/// Removes every .POS file from the service folder, typically the log files written by
		/// CreateInfoPosFile.
		/// </summary>
		public static bool CheckAndDeletePosFiles()
		{
			string sPath = @"C:\1XSERVIS";
			string sPatern = "*.POS";

			// Returns false, and logs through utt.TrcLog, only when the folder itself is missing;
			// an empty folder still gives true.
			if (!Directory.Exists(sPath)) 
			{
				utt.TrcLog(" Ixletra - CheckAndDeletePosFiles()", "Error service folder: " + sPath); 
				return (false);
			}

			DirectoryInfo directoryInfo = new DirectoryInfo(sPath);
			FileInfo[] files = directoryInfo.GetFiles(sPatern);

			int iLen = files.Count<FileInfo>();
			string sFilePath = "";

			for (int i = 0; i < iLen; i++)
			{
				sFilePath = files[i].FullName.ToString();
				// The file is checked again before deleting because it may have disappeared after
				// the directory was listed.
				if (System.IO.File.Exists(sFilePath))
				{
					System.IO.File.Delete(sFilePath);
				}
			}
			return (true);
		}
		/// <summary>
		/// Loads terminal settings from the registry into cecr, sets the framing characters, loads
		/// the sequence number, and parses the bill passed in tprn.szText2. The result is false
		/// with a reason in sPor if the key is unavailable, the bill has the wrong number of
		/// fields, or the amount is too long.
		/// </summary>
		public static bool FillRegParams(string sBase, out string sPor)
		{
			sPor = string.Empty;
			string szTmp = string.Empty;

			bool bRet = true;
			// CreateSubKey opens the key or creates it, so on first use every GetValue below
			// returns its default value.
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			if (rk != null)
			{
                cecr.szbPort_I = (string)rk.GetValue("szbPort_I", "0");
                cecr.sziPort_I = (string)rk.GetValue("sziPort_I", "0");
                cecr.szParam_I = (string)rk.GetValue("szParam_I", "9600,N,8,1");
                // The protocol identifier is fixed at "00" and is not read from the registry.
                cecr.szProtIdent = "00";

				cecr.szTerminalID = (string)rk.GetValue("szTerminalID", "00");
                cecr.szSourceID = (string)rk.GetValue("szSourceID", "00");

                // Registers whose tprn.szText0 starts with EBLG use szSequentNum and all others
                // use szSequentNumZ; SetSeqNumbAddOne writes back to the same name chosen by the
                // same test.
                if (tprn.szText0.StartsWith("EBLG"))
                {
                    szTmp = (string)rk.GetValue("szSequentNum", "0");
                }
                else
                {
                    szTmp = (string)rk.GetValue("szSequentNumZ", "0");
                }

                cecr.szTransType = (string)rk.GetValue("szTransType", "01");
                cecr.szPrintFlag = (string)rk.GetValue("szPrintFlag", "1");
                cecr.szCashierID = (string)rk.GetValue("szCashierID", "00");

				rk.Close();
			}
			else
			{
				// A registry failure only marks the result false; the framing characters and the
				// bill below are still processed, and a later bill error replaces this message.
				sPor = "ECRPOS Control RegistryKey BLAGAJNE not exist"; 
				bRet = false;
			}
			// These characters delimit every request: 2 opens a frame, 3 closes it and 28
			// separates fields, as the request layouts below show.
			char[] ispisniZnakovi = { (char)2, (char)3, (char)6, (char)28, (char)21 };

			cecr.szEsc2 = ispisniZnakovi[0].ToString();
			cecr.szEsc3 = ispisniZnakovi[1].ToString();
			cecr.szEsc6 = ispisniZnakovi[2].ToString();
			cecr.szEsc28 = ispisniZnakovi[3].ToString();
			cecr.szEsc21 = ispisniZnakovi[4].ToString();

			int iTmp = 0;
            // A stored sequence that is not numeric restarts at 0.
            if (int.TryParse(szTmp, out iTmp))
            {
                cecr.iSequentNum = iTmp;
            }
            else
            {
                cecr.iSequentNum = 0;
            }
			
			// An empty szText2 leaves szBlag, szRacun, iIznos and the other bill fields at
			// whatever values they held before.
			if (tprn.szText2.Length > 0)
			{
				string[] s = tprn.szText2.Split(new char[] { '|' });
				// The bill must have exactly six pipe-separated parts: register, bill number, an
				// unnamed code, amount, entry and price-list code (szPom, later used by
				// XDbGetLastRacPom).
				if (s.Count<string>() == 6)
				{
					cecr.szBlag = s[0].Trim();
					cecr.szRacun = s[1].Trim();
					cecr.szNpSif = s[2].Trim();

					// Iznos u NetProdaji treba zapisati npr. "1.50", "5", "500.25", i sl.
					string sTmp = s[3].Trim().Replace('.', ',');
					// The amount becomes whole hundredths. "1.50" becomes "1,50", splits into "1"
					// and "50", and gives "150"; "5" gives "500"; "1.5" pads "5" to "500", keeps
					// "50", and gives "150". With more than one separator the commas stay,
					// int.TryParse fails, and the amount becomes 0.
					string[] sIznt = sTmp.Split(new char[] { ',' });

					if (sIznt.Length == 1)
					{
						sTmp = sIznt[0] + "00";
					}
					else if (sIznt.Length == 2)
					{
						string sPom = sIznt[1] + "00";
						sTmp = sIznt[0] + sPom.Substring(0, 2);
					}

					// More than nine digits is rejected so the value fits an int; "12345678.90"
					// gives "1234567890", which is ten digits and fails.
					if (sTmp.Length > 9)
					{
						sPor = "Error limit, iznos knjiženja je prevelik:" + sTmp;
						bRet = false;
					}
					else
					{
						// A non-numeric amount becomes 0, which CheckBillParams then rejects.
						if (!int.TryParse(sTmp, out cecr.iIznos))
						{
							cecr.iIznos = 0;
						}
					}
					cecr.szUlaz = s[4].Trim();
					cecr.szPom  = s[5].Trim();
				}
				else
				{
					sPor = "Error dobiveni parametri sa blagajne nisu kompletni"; 
					bRet = false;
				}
			}
			return (bRet);
		}
		/// <summary>
		/// Writes the port, line and identification settings from cecr back to the registry. It
		/// does not write the sequence number, the protocol identifier or any bill data.
		/// </summary>
		public static bool SaveRegParams(string sBase, out string sPor)
		{
			sPor = string.Empty;
			bool bRet = true;

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			if (rk != null)
			{
                rk.SetValue("szbPort_I", cecr.szbPort_I);
                rk.SetValue("sziPort_I", cecr.sziPort_I);
                rk.SetValue("szParam_I", cecr.szParam_I);
				rk.SetValue("szTerminalID", cecr.szTerminalID);
                rk.SetValue("szSourceID", cecr.szSourceID);
                rk.SetValue("szTransType", cecr.szTransType);
				rk.SetValue("szPrintFlag", cecr.szPrintFlag);
				rk.SetValue("szCashierID", cecr.szCashierID);
				rk.Close();
			}
			else
			{
				sPor = "ECRPOS Control RegistryKey BLAGAJNE not exist";
				bRet = false;
			}
			return (bRet);
		}
		/// <summary>
		/// Stores the given string under the LockSequence value, creating the key if needed;
		/// nothing happens if the key cannot be opened.
		/// </summary>
		public static void LockSequence(string szSequnc)
		{
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			if (rk != null)
			{
				rk.SetValue("LockSequence",  szSequnc);
				rk.Close(); 
			}
		}
		/// <summary>
		/// Clears the answer fields before a new answer is parsed or loaded. dNapojnica and
		/// gatewayPaymentId are not touched here, so they keep earlier values until something
		/// overwrites them.
		/// </summary>
		public static void ZeroXAns()
		{
			XAns.szUlaz = "";
			XAns.szBlagajna = "";
			XAns.szRacun = "";
			XAns.szProtocol = "";
			XAns.szSeqNum = "";
			XAns.szTransType =  "";
			XAns.szTransFlag =  "";
			XAns.szNumDatVrij = "";
			XAns.szPinEntry =   "";
			XAns.dIznos1 = 0;
			XAns.szCardSource =  "";
			XAns.szCardNumb =  "";
			XAns.szExpirDate =  "";
			XAns.szBrOdobr =  "";
			XAns.szTID =  "";
			XAns.szMID =  "";
			XAns.szCardAssoc =  "";
			XAns.szSale =  "";
			XAns.szCurrency =  "";
			XAns.szMerchantName =  "";
			XAns.szMsgForDisp =  "";
			XAns.szAppIdent =  "";
			XAns.bPotpis = 0;
		}
        /// <summary>
        /// Parses an answer whose fields are separated by character 28. Field 0 is the card number,
        /// then card association, expiry, transaction flag, amount, the first part of the
        /// reference, merchant name, the second part of the reference, approval code, application
        /// id, TID, MID, and the display message in field 12.
        /// </summary>
        public static void ParsePosAnswer(string pszReceEvent)
        {
            // Resetting first means any field missing from the answer ends up empty rather than
            // stale.
            ZeroXAns();

            int iCounter = 0;
            int iSubCntr = 0;

            string sPom1, sPom2, sPom3, sPom4;
            sPom1 = sPom2 = sPom3 = sPom4 = "";

            int len = pszReceEvent.Length;

            for (int i = 0; i < len; i++)
            {
                // Only characters with code 28 or higher are handled, so the lower control
                // characters such as the frame markers are dropped.
                if (pszReceEvent[i] >= (char)28 || pszReceEvent[i] < (char)0)
                {
                    // Each separator moves to the next field and restarts the per-field character
                    // count.
                    if (pszReceEvent[i] == (char)28)
                    {
                        iSubCntr = 0;
                        iCounter++;
                    }
                    else
                    {
                        // Anything after field 12 is ignored.
                        if (iCounter <= 12)
                        {
                            if (iCounter == 0)
                            {
                                XAns.szCardNumb += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 1)
                            {
                              XAns.szCardAssoc += pszReceEvent[i];
                              iSubCntr++;
                            }
                            if (iCounter == 2)
                            {
                                XAns.szExpirDate += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 3)
                            {
                                XAns.szTransFlag += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 4)
                            {
                                sPom1 += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 5)
                            {
                                sPom2 += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 6)
                            {
                                // The merchant name is capped at 26 characters, because characters
                                // are appended while the count is 0 through 25.
                                if (iSubCntr <= 25)
                                {
                                    XAns.szMerchantName  += pszReceEvent[i];
                                    iSubCntr++;
                                }
                            }
                            if (iCounter == 7)
                            {
                                sPom3 += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 8)
                            {
                                XAns.szBrOdobr += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 9)
                            {
                                XAns.szAppIdent += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 10)
                            {
                                XAns.szTID += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 11)
                            {
                                XAns.szMID += pszReceEvent[i];
                                iSubCntr++;
                            }
                            if (iCounter == 12)
                            {
                                if (iSubCntr <= 25)
                                {
                                    sPom4 += pszReceEvent[i];
                                    iSubCntr++;
                                }
                            }
                        }
                    }
                }
            }

            // The amount arrives in hundredths: "1250" becomes 12.50, and text that is not numeric
            // becomes 0.
            if (decimal.TryParse(sPom1, out XAns.dIznos1))
            {
                XAns.dIznos1 /= (decimal)100.00;
            }
            else
            {
                XAns.dIznos1 = (decimal)0.00;
            }

            // Builds the 18-character reference: the field 5 text is left-aligned in 6 characters
            // and the field 7 text is right-aligned in 12. GetNumDatTime and the storno lookups
            // depend on this width and layout.
            XAns.szNumDatVrij  = string.Format("{0,-6}{1,12}", sPom2, sPom3);
            // The display message is converted so the Croatian letters show correctly.
            XAns.szMsgForDisp  = ChangePosCodePage(sPom4);
        }
		/// <summary>
		/// Returns a copy of the string in which ten specific character codes are replaced by the
		/// Croatian letters listed below; every other character is kept, and an empty input gives
		/// an empty output.
		/// </summary>
		public static string ChangePosCodePage(string pszStr)
		{
			int i, iLen;

			char[] esc = pszStr.ToCharArray();
			iLen       = esc.Length;

			for (i = 0; i < iLen; i++)
			{
				try
				{
					if (esc[i] == (char)203)
						esc[i] = 'Č';
					else if (esc[i] == (char)380)
						esc[i] = 'č';
					else if (esc[i] == (char)176)
						esc[i] = 'Ć';
					else if (esc[i] == (char)168)
						esc[i] = 'ć';
					else if (esc[i] == (char)212)
						esc[i] = 'Đ';
					else if (esc[i] == (char)211)
						esc[i] = 'đ';
					else if (esc[i] == (char)341)
						esc[i] = 'Š';
					else if (esc[i] == (char)225)
						esc[i] = 'š';
					else if (esc[i] == (char)262)
						esc[i] = 'Ž';
					else if (esc[i] == (char)199)
						esc[i] = 'ž';
				}
				catch (OverflowException)
				{
					string.Format("Unable to convert {0} to a byte.", Convert.ToInt16(esc[i]).ToString());
				}
			}
			return (new string(esc));
		}
		/// <summary>
		/// XORs all ASCII bytes of the string together and returns the result as a single
		/// character. For "AB", 0x41 XOR 0x42 = 0x03, so the result is the character with code 3.
		/// </summary>
		public static string GetXorCheckSumAscii(string str)
		{
			// Encoding.ASCII turns any non-ASCII character into '?' (0x3F) before the XOR.
			byte[] buffer = Encoding.ASCII.GetBytes(str); 
		
			byte checksum = 0;
			for (int i = 0; i < buffer.Length; i++)
			{
				checksum ^= buffer[i];
			}
			return (Convert.ToChar(checksum).ToString());
		}
		/// <summary>
		/// Adds up the UTF-16 little-endian bytes modulo 256 and returns the two's complement as
		/// four hex digits. For "A" the bytes are 0x41 and 0x00, the sum is 0x41, and (0x41 XOR
		/// 0xFF) + 1 = 0xBF, giving "00BF"; an empty string gives "0000".
		/// </summary>
		public static string GetXorCheckSumUnicode(string s)
		{
			int sum = 0;
			foreach (byte b in System.Text.Encoding.Unicode.GetBytes(s))
			{
				sum = (sum + b) & 0xff;
			}
			sum = ((sum ^ 0xff) + 1) & 0xff;

			return (sum.ToString("X4"));
		}
		/// <summary>
		/// Builds the fixed totals request: "B", five field separators and the end marker, with the
		/// start marker in front and the checksum behind. No sequence number is used.
		/// </summary>
		public static string GetRequestTotalStr()
		{
			string str1, str2;
			str1 = str2 = string.Empty;

			// Request: <STX>B<FS><FS><FS><FS><FS><ETX>>

			str1 = string.Format("B{0,1}{1,1}{2,1}{3,1}{4,1}{5,1}", cecr.szEsc28, cecr.szEsc28, cecr.szEsc28,
				                                           cecr.szEsc28, cecr.szEsc28, cecr.szEsc3);
			// The checksum covers the command letter through the end marker but not the leading
			// start marker.
			str2 = GetXorCheckSumAscii(str1);
			return (string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2));
		}
		/// <summary>
		/// Same frame as GetRequestTotalStr, but with command letter "C".
		/// </summary>
		public static string GetRequestReconcStr()
		{
			string str1, str2;
			str1 = str2 = string.Empty;

			// Request: <STX>C<FS><FS><FS><FS><FS><ETX>>
			str1 = string.Format("C{0,1}{1,1}{2,1}{3,1}{4,1}{5,1}", cecr.szEsc28, cecr.szEsc28, cecr.szEsc28,
				                                           cecr.szEsc28, cecr.szEsc28, cecr.szEsc3);
			str2 = GetXorCheckSumAscii(str1);
			return (string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2));
		}
		/// <summary>
		/// Checks the bill fields in order and reports only the first failure: the amount must be
		/// non-zero, then the register and bill numbers must be non-empty. Negative amounts pass,
		/// and the builders treat them as refunds.
		/// </summary>
		public static bool CheckBillParams(out string sMsg)
		{
			sMsg = string.Empty;

			if (cecr.iIznos == 0)
			{
				sMsg = "Error iznos knjiženja ne može biti jednak nuli?";
				return (false);
			}
			if (cecr.szBlag.Length == 0)
			{
				sMsg = "Error broj blagajne mora biti poznat ?";
				return (false);
			}
			if (cecr.szRacun.Length == 0)
			{
				sMsg = "Error broj računa mora biti poznat ?";
				return (false);
			}
			return (true);
		}
		/// <summary>
		/// Reads opis_c for the bill identified by register and bill number. In this code opis_c
		/// holds either a 4-digit sequence number or the 18-character answer reference.
		/// </summary>
		public static bool XDbGetCtrl(string szBlagajna, string szStol, out string szControl, out string szMsg)
		{
			szControl = szMsg = String.Empty;
			SqlHelper sqlHelper = new SqlHelper();
			DataTable dataTable = new DataTable();

			// RTRIM lets padded column values match the trimmed arguments.
			StringBuilder strSqlCommand = new StringBuilder("SELECT TOP 1 opis_c FROM glava_dnevnih_racuna WHERE RTRIM(sifra_blagajne) = '");
			strSqlCommand.Append(SqlStr(szBlagajna) + "'  AND RTRIM(arhivski_racun) = '" + SqlStr(szStol) + "'");

			sqlHelper.OpenConnection();
			dataTable = sqlHelper.ExecuteDataTable(strSqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			// With no matching row the result is false, szControl stays empty, and szMsg is never
			// set.
			if (dataTable.Rows.Count == 0)
			{
				return false;
			}

			DataRow dataRow = dataTable.Rows[0];
			szControl = dataRow["opis_c"].ToString().Trim();

			return true;
		}
		/// <summary>
		/// Makes sure saldo has a pos_operation_id column and an index on it, and returns true only
		/// if both exist once the script has run.
		/// </summary>
		public static bool XDbEnsurePosOperationIdColumn()
		{
			SqlHelper sqlHelper = new SqlHelper();

			try
			{
				sqlHelper.OpenConnection();

				// Each step is guarded, so running the script again changes nothing. The NOT NULL
				// DEFAULT ('') fills existing rows with an empty string. EXEC defers compiling the
				// CREATE INDEX until run time, after the ALTER in the same batch.
				string sql = @"
                IF COL_LENGTH('dbo.saldo', 'pos_operation_id') IS NULL
                BEGIN
                    ALTER TABLE dbo.saldo
                    ADD pos_operation_id VARCHAR(40) NOT NULL DEFAULT ('')
                END

                IF NOT EXISTS (
                    SELECT 1
                    FROM dbo.sysindexes
                    WHERE id = OBJECT_ID('dbo.saldo')
                      AND name = 'IX_saldo_pos_operation_id'
                )
                BEGIN
                    EXEC('CREATE NONCLUSTERED INDEX IX_saldo_pos_operation_id ON dbo.saldo (pos_operation_id)')
                END

                SELECT CASE
                    WHEN COL_LENGTH('dbo.saldo', 'pos_operation_id') IS NOT NULL
                     AND EXISTS (
                        SELECT 1
                        FROM dbo.sysindexes
                        WHERE id = OBJECT_ID('dbo.saldo')
                          AND name = 'IX_saldo_pos_operation_id'
                     )
                    THEN '1'
                    ELSE '0'
                END";

				string retString = sqlHelper.ExecuteToString(sql, CommandType.Text);
				// Any result other than "1", including null, counts as failure.
				return retString != null && retString.Trim() == "1";
			}
			catch (Exception ex)
			{
				// Errors are logged and turned into false; the finally block closes the connection
				// on both paths.
				utt.TrcLog("ERROR XDbEnsurePosOperationIdColumn()", ex.ToString());
				return false;
			}
			finally
			{
				sqlHelper.CloseConnection();
			}
		}
		/// <summary>
		/// Returns the highest archive bill number for the register and price list, or "" when none
		/// matches. Only bills with an 8-character archive number, a 6-character daily number, an
		/// 18-character opis_c, no storno status and a positive total are counted.
		/// </summary>
		public static string XDbGetLastRacPom(string szBlagajna, string szPom)
		{
			SqlHelper sqlHelper = new SqlHelper();

			StringBuilder strSqlCommand = new StringBuilder("SELECT ISNULL(MAX(a.arhivski_racun), '') FROM glava_dnevnih_racuna a, dnevni_racuni b WHERE a.sifra_blagajne = '");
			strSqlCommand.Append(SqlStr(szBlagajna) + "' AND LEN(a.arhivski_racun) = 8 AND LEN(a.dnevni_racun) = 6 ");
			strSqlCommand.Append("AND LEN(a.opis_c) = 18 AND a.status_storna <> 'S' AND a.total > 0 AND(a.arhivski_racun = b.broj_racuna) ");
			strSqlCommand.Append("AND b.sifra_cjenika = '" + SqlStr(szPom) + "'");

			sqlHelper.OpenConnection();
			string retString = sqlHelper.ExecuteToString(strSqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			return retString;
		}
        /// <summary>
        /// Moves the terminal sequence number on by one, stores it in cecr.iSequentNum and the
        /// registry, and optionally in the bill's opis_c. It returns the new number. Every request
        /// builder that calls it uses up a number even if the request is never sent.
        /// </summary>
        public static int SetSeqNumbAddOne(int iSeqNum, bool bSaveDb, out string sMsg)
        {
            sMsg = string.Empty;
            int iNextSeqNum;
            iNextSeqNum = iSeqNum + 1;
            // The number wraps to stay within four digits: 9999 + 1 gives 0, and the text becomes
            // "0000".
            if (iNextSeqNum > 9999)
            {
                iNextSeqNum = 0;
            }
            cecr.iSequentNum = iNextSeqNum;
            string szNextSeqNum = iNextSeqNum.ToString("0000");

            if (bSaveDb)
            {
                // Writes the 4-digit number into the current bill's opis_c. The result is ignored,
                // and sMsg stays empty because XDbUpdtCtrl never sets it.
                XDbUpdtCtrl(cecr.szBlag, cecr.szRacun, szNextSeqNum, out sMsg);
            }

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
            if (rk != null)
            {
                // The same EBLG test as FillRegParams picks which registry value receives the
                // number.
                if (tprn.szText0.StartsWith("EBLG"))
                {
                    rk.SetValue("szSequentNum", szNextSeqNum);
                }
                else
                {
                    rk.SetValue("szSequentNumZ", szNextSeqNum);
                }
                                
                rk.Close();
            }
            else
            {
                // A registry failure is only logged; the new number is still returned and kept in
                // cecr.
                utt.TrcLog("Error save iNewSeqNum", "Registry error");
            }
            return iNextSeqNum;
        }
		/// <summary>
		/// Sets opis_c on the bill matched by register and bill number. The result is true when at
		/// least one row changed.
		/// </summary>
		public static bool XDbUpdtCtrl(string szBlagajna, string szStol, string szControl, out string szMsg)
		{
			szMsg = string.Empty;

			StringBuilder strSqlCommand = new StringBuilder("UPDATE glava_dnevnih_racuna SET opis_c = '");
			strSqlCommand.Append(SqlStr(szControl) + "' WHERE RTRIM(sifra_blagajne) = '");
			strSqlCommand.Append(SqlStr(szBlagajna) + "'  AND RTRIM(arhivski_racun) = '" + SqlStr(szStol) + "'");

			SqlHelper sqlHelper = new SqlHelper();

			sqlHelper.OpenConnection();
			int iRet = sqlHelper.ExecuteNonQuery(strSqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			return (iRet > 0);
		}
		/// <summary>
		/// Builds a sale or refund request for the current bill after CheckBillParams passes. The
		/// frame holds type, amount, four empty fields, the sequence number and the end marker,
		/// each separated by character 28.
		/// </summary>
		public static bool GetRequestRacun(out string sRequest, out string sMsg)
		{
			sMsg = sRequest = string.Empty;
			string str1, str2;
			str1 = str2 = string.Empty;

			string szCtrl = string.Empty;

			if (!CheckBillParams(out sMsg)) 
			{ 
				return (false); 
			}
			XDbGetCtrl(cecr.szBlag, cecr.szRacun, out szCtrl, out sMsg);

            int iSeq = 0;
            // Passing true stores the new sequence number in the bill's opis_c, replacing whatever
            // value was there before.
            iSeq = SetSeqNumbAddOne(cecr.iSequentNum, true, out sMsg);

            int iVrZap = 0;
            // The amount is sent without a sign, and the sign selects the type: -150 is sent as
            // 150 with type "3", while 150 is sent with type "1".
            if (cecr.iIznos < 0)
            {
                iVrZap = (-1) * cecr.iIznos;
                cecr.szTransType = "3";   // Povrat
            }
            else
            {
                iVrZap = cecr.iIznos;
                cecr.szTransType = "1";  // Uplata
            }

            // Amount and sequence are written without padding, so 7 is sent as "7", not "0007".
            str1 = string.Format("{0,1}{1,1}{2}{3,1}{4,1}{5,1}{6,1}{7}{8,1}{9,1}",
                                    cecr.szTransType, cecr.szEsc28, iVrZap.ToString(), cecr.szEsc28, 
                                    cecr.szEsc28, cecr.szEsc28, cecr.szEsc28, iSeq.ToString(),
                                    cecr.szEsc28, cecr.szEsc3);

            str2 = GetXorCheckSumAscii(str1);

            sRequest = string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2);
            return (true);
		}
		/// <summary>
		/// Builds a storno request, which is allowed only for a positive amount on the register's
		/// latest qualifying bill that already holds an 18-character answer reference in opis_c.
		/// </summary>
		public static bool GetRequestStorno(out string sRequest, out string sMsg)
		{
			sMsg = sRequest = string.Empty;
			string str1, str2;
			str1 = str2 = string.Empty;

			string szCtrl = string.Empty;

			if (!CheckBillParams(out sMsg)) 
			{ 
				return (false); 
			}
			XDbGetCtrl(cecr.szBlag, cecr.szRacun, out szCtrl, out sMsg);
			// 18 is the width of the szNumDatVrij reference that the answer parsers build, so a
			// shorter value means no stored answer exists for this bill.
			if (szCtrl.Length != 18)
			{
				sMsg = "Podaci za storno nisu potpuni - možete koristiti povrat ?";
				return (false);
			}
            if (cecr.iIznos < 0)
            {
                sMsg = "Negativni iznos se ne može stornirati - napravite (+) račun ?";
                return (false);
            }

            // XDbGetLastRacPom must return exactly this bill number; any older bill is refused,
            // and the message points the user to a refund.
            if (XDbGetLastRacPom(cecr.szBlag, cecr.szPom) != cecr.szRacun)
            {
                sMsg = "Stornirati možemo samo zadnji račun - možete koristiti povrat ?";
                return (false);
            }
            int iSeq = 0;
            // Passing false keeps the 18-character reference in opis_c instead of overwriting it
            // with the sequence number.
            iSeq = SetSeqNumbAddOne(cecr.iSequentNum, false, out sMsg);

            int iVrZap = 0;

            iVrZap = cecr.iIznos;
            cecr.szTransType = "6";  // Storno

            str1 = string.Format("{0,1}{1,1}{2}{3,1}{4,1}{5,1}{6,1}{7}{8,1}{9,1}",
                                    cecr.szTransType, cecr.szEsc28, iVrZap.ToString(), cecr.szEsc28,
                                    cecr.szEsc28, cecr.szEsc28, cecr.szEsc28, iSeq.ToString(),
                                    cecr.szEsc28, cecr.szEsc3);

            str2 = GetXorCheckSumAscii(str1);

            sRequest = string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2);
            return (true);
		}
		/// <summary>
		/// Reads part of an 18-character reference. iTip 1 gives the first six characters trimmed,
		/// 2 gives a date as DD.MM.20YY, and 3 gives a time. The layout of the last twelve
		/// characters depends on iBanka. Inputs shorter than 18 characters and unknown iTip values
		/// return false with "Error ".
		/// </summary>
		public static bool GetNumDatTime(string szAll, int iTip, int iBanka, out string szRet)
		{
			szRet = string.Empty;
			
			if (szAll.Length < 18)
			{
				szRet = "Error ";
				return (false);
			}

			// For iBanka 0, characters 8-9 are the year, 10-11 the month, 12-13 the day and 14-17
			// the hours and minutes, and the seconds are set to "00". Characters 6-7 are not used.
			// This matches the yyMMddHHmm value that ParsePosAnswerTeya right-aligns in 12
			// characters.
			if (iBanka == 0)
			{
				if (iTip == 1)
				{
					szRet = szAll.Substring(0, 6).Trim();
				}
				else if (iTip == 2)
				{
					// Transaction Date
					szRet += szAll[12];
					szRet += szAll[13];
					szRet += ".";
					szRet += szAll[10];
					szRet += szAll[11];
					szRet += ".";
					szRet += "2";
					szRet += "0";
					szRet += szAll[8];
					szRet += szAll[9];
				}
				else if (iTip == 3)
				{
					szRet += szAll[14];
					szRet += szAll[15];
					szRet += ":";
					szRet += szAll[16];
					szRet += szAll[17];
					szRet += ":";
					szRet += "0";
					szRet += "0";
				}
				else
				{
					szRet = "Error ";
					return (false);
				}
			}
			else
			{
				// For any other iBanka, characters 6-7 are the day, 8-9 the month, 10-11 the year
				// and 12-17 the hours, minutes and seconds.
				if (iTip == 1)
				{
					szRet = szAll.Substring(0, 6).Trim();
				}
				else if (iTip == 2)
				{
					// Transaction Date
					szRet += szAll[6];
					szRet += szAll[7];
					szRet += ".";
					szRet += szAll[8];
					szRet += szAll[9];
					szRet += ".";
					szRet += "2";
					szRet += "0";
					szRet += szAll[10];
					szRet += szAll[11];
				}
				else if (iTip == 3)
				{
					szRet += szAll[12];
					szRet += szAll[13];
					szRet += ":";
					szRet += szAll[14];
					szRet += szAll[15];
					szRet += ":";
					szRet += szAll[16];
					szRet += szAll[17];
				}
				else
				{
					szRet = "Error ";
					return (false);
				}
			}
			return (true);
		}
		/// <summary>
		/// Inserts the parsed answer in XAns as one saldo row. XDbGetSaldoXAns reads the row back
		/// with the same column mapping, so both methods must change together.
		/// </summary>
		public static bool XDbCreateSaldoXAns(int iBanka, out string szMsg)
		{
			szMsg = string.Empty;

			string str1, str2, str3, str5;
			str1 = str2 = str3 = str5 = string.Empty;

			// The results are ignored. If szNumDatVrij is too short, both values are "Error ",
			// which the CONVERT calls below cannot read as a date or a time.
			GetNumDatTime(XAns.szNumDatVrij, 2, iBanka, out str1);
			GetNumDatTime(XAns.szNumDatVrij, 3, iBanka, out str2);
			// broj_dostavnice holds the TID padded to 10 characters followed by the approval code
			// padded to 10.
			str3 = string.Format("{0,-10}{1,-10}", XAns.szTID, XAns.szBrOdobr);

			// napomena holds the merchant name padded to 50 characters followed by the application
			// id; the reader splits it again at position 50.
			str5 = string.Format("{0,-50}{1}", XAns.szMerchantName, XAns.szAppIdent);

			StringBuilder strSqlCommand = new StringBuilder("INSERT INTO saldo(sifra_mjesta_troska, izbor_ulaz_izlaz, datum_dokumenta, datum_knjizenja, broj_ulaza, sifra_vrste_dokumenta, sifra_nacina_placanja, sifra_vrste_poreza, tip_racuna, sifra_partnera, naziv_partnera, porezni_broj, mjesto, broj_dostavnice, broj_fakture, broj_dokumenta_veza, napomena, text_jedan, text_dva, operater, duguje, sifra_operatera, pos_operation_id, status_knjizenja) VALUES('");
			strSqlCommand.Append(SqlStr(XAns.szCurrency) + "','");
			strSqlCommand.Append(SqlStr(XAns.szProtocol) + "',");
			// Style 104 reads dd.mm.yyyy and style 108 reads hh:mi:ss, which are the formats
			// GetNumDatTime produces.
			strSqlCommand.Append("CONVERT(datetime,'" + SqlStr(str1) + "',104),");
			strSqlCommand.Append("CONVERT(datetime,'" + SqlStr(str2) + "',108),'");
			strSqlCommand.Append(SqlStr(XAns.szUlaz) + "','");
			strSqlCommand.Append(SqlStr(XAns.szTransType) + "','");
			strSqlCommand.Append(SqlStr(XAns.szCardSource) + "','");
			strSqlCommand.Append(SqlStr(XAns.szPinEntry) + "','");
			strSqlCommand.Append(SqlStr(XAns.szTransFlag) + "','");
			strSqlCommand.Append(SqlStr(XAns.szSeqNum) + "','");
			strSqlCommand.Append(SqlStr(XAns.szMsgForDisp) + "','");
			strSqlCommand.Append(SqlStr(XAns.szBlagajna) + "','");
			strSqlCommand.Append(SqlStr(XAns.szNumDatVrij) + "','");
			strSqlCommand.Append(SqlStr(str3) + "','");
			strSqlCommand.Append(SqlStr(XAns.szMID) + "','");
			strSqlCommand.Append(SqlStr(XAns.szCardNumb) + "','");
			strSqlCommand.Append(SqlStr(str5) + "','");
			strSqlCommand.Append(SqlStr(XAns.szCardAssoc) + "','");
			strSqlCommand.Append(SqlStr(XAns.szSale) + "','");
			strSqlCommand.Append(SqlStr(XAns.szRacun) + "',");
			// The comma is replaced so the amount is a dot-decimal SQL literal whatever the
			// current culture is, e.g. 12,50 becomes 12.50.
			strSqlCommand.Append(XAns.dIznos1.ToString("0.00").Replace(",", ".") + ",'");
			strSqlCommand.Append(SqlStr(XAns.szExpirDate) + "','");
            strSqlCommand.Append(SqlStr(bpar.szPosOperationId) + "',");
 			// The signature flag (0 or 1) is stored in status_knjizenja, which the readers cast
 			// back to bool.
 			strSqlCommand.Append(XAns.bPotpis.ToString() + ")");

			SqlHelper sqlHelper = new SqlHelper();

			sqlHelper.OpenConnection();
			int iRet = sqlHelper.ExecuteNonQuery(strSqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			return (iRet > 0);
		}
		/// <summary>
		/// Reloads a stored answer into XAns, looking it up by register (porezni_broj) and
		/// 18-character reference (mjesto). The result is false with a message if no row exists.
		/// </summary>
		public static bool XDbGetSaldoXAns(string szBlag, string szNumDatVri, out string szMsg)
		{
			szMsg = string.Empty;
			bool bRet = true;
			DataTable dataTable = new DataTable();
			SqlHelper sqlHelper = new SqlHelper();

			string szAll = string.Empty;

			StringBuilder sqlCommand = new StringBuilder("SELECT TOP 1 sifra_mjesta_troska,izbor_ulaz_izlaz,broj_ulaza,sifra_vrste_dokumenta,sifra_nacina_placanja,sifra_vrste_poreza,tip_racuna,sifra_partnera,naziv_partnera,broj_dostavnice,broj_fakture,broj_dokumenta_veza,napomena,text_jedan,text_dva,operater,duguje,sifra_operatera,status_knjizenja ");
			sqlCommand.Append("FROM saldo WHERE porezni_broj = '" + SqlStr(szBlag));
			sqlCommand.Append("' AND mjesto = '" + SqlStr(szNumDatVri) + "'");

			sqlHelper.OpenConnection();
			dataTable = sqlHelper.ExecuteDataTable(sqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			if ((dataTable == null) || (dataTable.Rows.Count == 0))
			{
				szMsg = "Error no any database version present ?";
				bRet = false;
				return (bRet);
			}
			DataRow dataRow = dataTable.Rows[0];

			szAll = dataRow["napomena"].ToString();
			// The merchant name and application id are split only when napomena is longer than 50
			// characters; otherwise both stay as they were.
			if (szAll.Length > 50)
			{
				XAns.szMerchantName  = szAll.Substring(0, 50).Trim();
				XAns.szAppIdent      = szAll.Substring(50).Trim();
			}
			szAll = dataRow["broj_dostavnice"].ToString().Trim();
			// The TID is taken from the first 8 characters and the approval code from position 10
			// onward, following the 10-plus-10 layout written on insert.
			if (szAll.Length > 15)
			{
				XAns.szTID     = szAll.Substring(0, 8).Trim();
				XAns.szBrOdobr = szAll.Substring(10).Trim();
			}
			// This cast requires duguje to hold a decimal value.
			XAns.dIznos1 = (decimal)dataRow["duguje"];

			if ((bool)dataRow["status_knjizenja"])
			{
				XAns.bPotpis = 1;
			}
			else
			{
				XAns.bPotpis = 0;
			}

			XAns.szBlagajna   =      szBlag;
			XAns.szNumDatVrij =      szNumDatVri;
			XAns.szUlaz       =      dataRow["broj_ulaza"].ToString().Trim();
			XAns.szRacun      =      dataRow["operater"].ToString().Trim();
			XAns.szProtocol   =      dataRow["izbor_ulaz_izlaz"].ToString().Trim();
			XAns.szSeqNum     =      dataRow["sifra_partnera"].ToString().Trim();
			XAns.szTransType  =      dataRow["sifra_vrste_dokumenta"].ToString().Trim();
			XAns.szTransFlag  =      dataRow["tip_racuna"].ToString().Trim();
			XAns.szPinEntry   =      dataRow["sifra_vrste_poreza"].ToString().Trim();
			XAns.szCardSource =      dataRow["sifra_nacina_placanja"].ToString().Trim();
			XAns.szCardNumb   =      dataRow["broj_dokumenta_veza"].ToString().Trim();
			XAns.szExpirDate  =      dataRow["sifra_operatera"].ToString().Trim();
			XAns.szMID        =      dataRow["broj_fakture"].ToString().Trim();
			XAns.szCardAssoc  =      dataRow["text_jedan"].ToString().Trim();
			XAns.szSale       =      dataRow["text_dva"].ToString().Trim();
			XAns.szCurrency   =      dataRow["sifra_mjesta_troska"].ToString().Trim();
			XAns.szMsgForDisp =      dataRow["naziv_partnera"].ToString().Trim();

			return (bRet);
		}
		/// <summary>
		/// Parses an answer that starts at the first start marker in the received text. The fixed
		/// header offsets are read first, and then the fields separated by character 28 are read up
		/// to the signature flag in field 33.
		/// </summary>
		public static void ParsePosAnswerErstePayten(string szReceEvent)
		{
			// Kod za kontrolu validnosti paketa
			int iPos = szReceEvent.IndexOf(cecr.szEsc2);
            if (iPos == -1)
            {
                return;
            }
            string sTmp = szReceEvent.Substring(iPos);

            ZeroXAns();

            sTmp = sTmp.Trim();
            // The header needs at least 37 characters, because the last fixed part is read from
            // offset 25 with length 12.
            if (sTmp.Length < 37)
            {
                return;
            }

            if (sTmp[0] == (char)6)
            {
                sTmp = sTmp.Substring(1);
            }
			
			// Header fields sit at fixed offsets: protocol at 1, sequence at 7, type at 11, flag
			// at 13, and the two parts of the reference at 15 and 25.
			XAns.szProtocol = sTmp.Substring(1, 2);
			XAns.szSeqNum   = sTmp.Substring(7, 4);
			XAns.szTransType  =  sTmp.Substring(11, 2);
			XAns.szTransFlag  =  sTmp.Substring(13, 2);

			string str0, str1;
			str0 = sTmp.Substring(15, 6);
			str1 = sTmp.Substring(25, 12);
			// Both parts of the reference are right-aligned here, in widths 6 and 12.
			XAns.szNumDatVrij = string.Format("{0,6}{1,12}", str0, str1);

			string szRet = string.Empty;
			string szIzn = string.Empty;
			string szMsg = string.Empty;

			int iCounter = 0;
			int iSubCntr = 0;

			int iLen = sTmp.Length;

			// Field 1 holds PIN entry, 2 the amount, 6 the card source, 7 the card number, 8 the
			// expiry, 12 the approval code, 14 the TID, 15 the MID, 16 the association, 17 the
			// sale text, 18 the currency, 19 and 20 the merchant name and address, 23 the message,
			// 31 the application id and 33 the signature flag. All other fields are skipped.
			for (int i = 0; i < iLen; i++)
			{
				if (sTmp[i] == (char)28)
				{
					iSubCntr = 0;
					iCounter++;
				}
				else
				{
					if (iCounter == 0)
					{
						continue;   // XAns.szProtocol
					}
					if (iCounter == 1)
					{
						XAns.szPinEntry += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 2)
					{
						szIzn += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 3)
					{
						continue;  // XAns.szSeqNum
					}
					if (iCounter == 4)
					{
						szRet += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 5)
					{
						szMsg += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 6)
					{
						XAns.szCardSource += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 7)
					{
						XAns.szCardNumb += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 8)
					{
						XAns.szExpirDate += sTmp[i];
						iSubCntr++;
						// A slash goes in after the second expiry character, so "1234" becomes
						// "12/34"; the count then jumps past 2, so no second slash is added.
						if (iSubCntr == 2)
						{
							XAns.szExpirDate += "/";
							iSubCntr++;
						}
					}
					if (iCounter == 9)
					{
						continue;
					}
					if (iCounter == 10)
					{
						continue;
					}
					if (iCounter == 12)
					{
						XAns.szBrOdobr += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 13)
					{
						continue;   // AID
					}
					if (iCounter == 14)
					{
						XAns.szTID += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 15)
					{
						XAns.szMID += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 16)
					{
						XAns.szCardAssoc += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 17)
					{
						XAns.szSale += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 18)
					{
						XAns.szCurrency += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 19)
					{
						XAns.szMerchantName += sTmp[i];
						iSubCntr++;
					}

					if (iCounter == 20)
					{
						// The first address character adds a " Adr:   " separator to the merchant
						// name. The count is then set to a non-zero value so the separator appears
						// only once.
						if (iSubCntr == 0)
						{
							XAns.szMerchantName += " Adr:   ";
							iSubCntr = (XAns.szMerchantName.Length - 1);
						}
						XAns.szMerchantName += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 21)
					{
						continue;
					}
					if (iCounter == 22)
					{
						continue;
					}
					if (iCounter == 23)
					{
						XAns.szMsgForDisp += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 24)
					{
						continue;
					}
					if (iCounter == 25)
					{
						continue;
					}
					if (iCounter == 26)
					{
						continue;
					}
					if (iCounter == 27)
					{
						continue;
					}
					if (iCounter == 28)
					{
						continue;
					}
					if (iCounter == 29)
					{
						continue;
					}
					if (iCounter == 30)
					{
						continue;
					}
					if (iCounter == 31)
					{
						XAns.szAppIdent += sTmp[i];
						iSubCntr++;
					}
					if (iCounter == 32)
					{
						continue;
					}
					if (iCounter == 33)
					{
						// Only the first character of field 33 matters: '0' means no signature and
						// anything else means signature. Parsing then stops.
						if (iSubCntr == 0)
						{
							if (sTmp[i] == '0')
							{
								XAns.bPotpis = 0;
							}
							else
							{
								XAns.bPotpis = 1;
							}
						}
						iSubCntr++;
                        break;
					}
				}
            }

			// The amount is in hundredths, so "1250" becomes 12.50; text that is not numeric
			// becomes 0.
			if (decimal.TryParse(szIzn, out XAns.dIznos1))
			{
				XAns.dIznos1 /= (decimal)100.00;
			}
			else
			{
				XAns.dIznos1 = (decimal)0.00;
			}

			if (XAns.szMsgForDisp.Length > 0)
			{
				XAns.szMsgForDisp = ChangePosCodePage(XAns.szMsgForDisp);
			}
		}
		/// <summary>
		/// Builds a request that carries only header fields with transaction code "91". The code,
		/// like the other header values, is right-aligned to its width, so a one-character terminal
		/// id "5" is sent as " 5". Like the other three header-only builders, it uses up a sequence
		/// number without writing it to the bill.
		/// </summary>
		public static string GetRequestRestartFor()
		{
			string szCtrl = string.Empty;
			int iSeqNum = SetSeqNumbAddOne(cecr.iSequentNum, false, out szCtrl);

			string str1, str2;
			str1 = str2 = string.Empty;
			string szTransaction = "91";

			// <STX> 01 18 19 0158 91 <ETX> 10D2
			str1 = string.Format("{0,1}01{1,2}{2,2}{3,4}{4,2}{5,1}", cecr.szEsc2, cecr.szTerminalID, cecr.szSourceID, 
				                                      iSeqNum.ToString("0000"), szTransaction, cecr.szEsc3);
			str2 = GetXorCheckSumAscii(str1);
			return (string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2));
		}
		/// <summary>
		/// Same header-only frame as GetRequestRestartFor, with transaction code "90".
		/// </summary>
		public static string GetRequestReadMSR()
		{
			string szCtrl = string.Empty;
			int iSeqNum = SetSeqNumbAddOne(cecr.iSequentNum, false, out szCtrl);

			string str1, str2;
			str1 = str2 = string.Empty;
			string szTransaction = "90";

			// <STX> 01 18 19 0158 90 <ETX> 10D2
			str1 = string.Format("{0,1}01{1,2}{2,2}{3,4}{4,2}{5,1}", cecr.szEsc2, cecr.szTerminalID, cecr.szSourceID, 
				iSeqNum.ToString("0000"), szTransaction, cecr.szEsc3);
			str2 = GetXorCheckSumAscii(str1);
			return (string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2));
		}
		/// <summary>
		/// Same header-only frame as GetRequestRestartFor, with transaction code "80".
		/// </summary>
		public static string GetRequestTotalStrErste()
		{
			string szCtrl = string.Empty;
			int iSeqNum = SetSeqNumbAddOne(cecr.iSequentNum, false, out szCtrl);

			string str1, str2;
			str1 = str2 = string.Empty;
			string szTransaction = "80";

			// Request: <STX>01180158800000<ETX>14<CR>	
			str1 = string.Format("{0,1}01{1,2}{2,2}{3,4}{4,2}{5,1}", cecr.szEsc2, cecr.szTerminalID, cecr.szSourceID, 
				iSeqNum.ToString("0000"), szTransaction, cecr.szEsc3);
			str2 = GetXorCheckSumAscii(str1);
			return (string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2));
		}
		/// <summary>
		/// Same header-only frame as GetRequestRestartFor, with transaction code "10".
		/// </summary>
		public static string GetRequestEndDayStr()
		{
			string szCtrl = string.Empty;
			int iSeqNum = SetSeqNumbAddOne(cecr.iSequentNum, false, out szCtrl);

			string str1, str2;
			str1 = str2 = string.Empty;
			string szTransaction = "10";

			// <STX> 01 18 19 0158 10 <ETX> 119B
			str1 = string.Format("{0,1}01{1,2}{2,2}{3,4}{4,2}{5,1}", cecr.szEsc2, cecr.szTerminalID, cecr.szSourceID, 
				iSeqNum.ToString("0000"), szTransaction, cecr.szEsc3);
			str2 = GetXorCheckSumAscii(str1);
			return (string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2));
		}
		/// <summary>
		/// Builds a sale or refund request in the header-based format. After CheckBillParams
		/// passes, it stores the new sequence number on the bill, picks the type from the sign of
		/// the amount, and appends the unsigned amount and a constant suffix.
		/// </summary>
		public static bool GetRequestRacunErste(out string sRequest, out string sMsg)
		{
			sMsg = sRequest = string.Empty;
			string str1, str2;
            string sZapSequ;
			str1 = str2 = sZapSequ = string.Empty;

			string szCtrl = string.Empty;

			if (!CheckBillParams(out sMsg)) 
			{ 
				return (false); 
			}
			XDbGetCtrl(cecr.szBlag, cecr.szRacun, out szCtrl, out sMsg);

            int iSeq = 0;
            // The sequence number is written to opis_c and is also formatted as four digits for
            // the header, e.g. 42 becomes "0042".
            iSeq = SetSeqNumbAddOne(cecr.iSequentNum, true, out sMsg);
            sZapSequ = iSeq.ToString("0000");

            int iVrZap = 0;
            // A negative amount is sent unsigned with type "05", and a positive one with type
            // "01".
            if (cecr.iIznos < 0)
			{
                iVrZap = (-1) * cecr.iIznos;
                cecr.szTransType = "05";   // Povrat
			}
            else
            {
                iVrZap = cecr.iIznos;
                cecr.szTransType = "01";   // Uplata
            }

            // This constant text follows the amount fields unchanged in both the sale and the
            // storno requests.
            string sDoplataConst = "+2" + cecr.szEsc28 + "191";
            string sIznos = string.Format("{0,1}{1}{2,1}{3,1}{4}",
                cecr.szEsc28, iVrZap.ToString(), cecr.szEsc28, cecr.szEsc28, sDoplataConst);

            // Layout: start marker, "00", terminal id (2), source id (2), sequence (4), type (2),
            // print flag (1), cashier id (2), the amount block, seven empty separated fields and
            // the end marker.
            str1 = string.Format("{0,1}00{1,2}{2,2}{3,4}{4,2}{5,1}{6,2}{7}{8,1}{9,1}{10,1}{11,1}{12,1}{13,1}{14,1}{15,1}",
                cecr.szEsc2, cecr.szTerminalID, cecr.szSourceID, sZapSequ, cecr.szTransType, cecr.szPrintFlag,
                cecr.szCashierID, sIznos, cecr.szEsc28, cecr.szEsc28, cecr.szEsc28, cecr.szEsc28,
                cecr.szEsc28, cecr.szEsc28, cecr.szEsc28, cecr.szEsc3);

			str2 = GetXorCheckSumAscii(str1);

            sRequest = string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2);
            return (true);
		}
		/// <summary>
		/// Builds a storno request from the answer stored for this bill. It needs an 18-character
		/// reference, a positive amount, a saldo row found by XDbGetSaldoXAns, and a stored 4-digit
		/// sequence.
		/// </summary>
		public static bool GetRequestStornoErste(out string sRequest, out string sMsg)
		{
			sMsg = sRequest = string.Empty;
			string str1, str2;
			str1 = str2 = string.Empty;

			string szCtrl = string.Empty;

			if (!CheckBillParams(out sMsg)) 
			{ 
				return (false); 
			}

			XDbGetCtrl(cecr.szBlag, cecr.szRacun, out szCtrl, out sMsg);
			if (szCtrl.Length != 18)
			{
				sMsg = "Podaci za storno nisu potpuni - možete koristiti povrat ?";
				return (false);
			}
            if (cecr.iIznos < 0)
            {
                sMsg = "Negativni iznos se ne može stornirati - napravite (+) račun ?";
                return (false);
            }
			ZeroXAns();
			// XDbGetSaldoXAns refills XAns from the saldo row whose mjesto equals the reference
			// read from opis_c.
			if (!XDbGetSaldoXAns(cecr.szBlag, szCtrl, out sMsg))
			{
				sMsg = "Podaci za storno nisu potpuni XDbGetSaldoXAns ?";
				return (false);
			}
			if (XAns.szSeqNum.Length != 4)
			{
				sMsg = "Podaci za storno nisu potpuni XAns.szSeqNum ?";
				return (false);
			}

			string szBrojKonta = string.Empty;
			// iTip 1 returns the first six characters of the stored reference, which go in front
			// of the amount.
			GetNumDatTime(XAns.szNumDatVrij, 1, 1, out szBrojKonta);

			// The stored approval code is sent in its own field, preceded by a separator.
			string sBrOdob = cecr.szEsc28 + XAns.szBrOdobr;
            string sDoplataConst = "+2" + cecr.szEsc28 + "191";
            string sIznos = string.Format("{0}{1,1}{2}{3,1}{4,1}{5}",
                szBrojKonta, cecr.szEsc28, cecr.iIznos.ToString(), cecr.szEsc28, cecr.szEsc28, sDoplataConst);

            cecr.szTransType = "10";
            // Type "10" marks the storno. The new sequence number is not saved to the bill, so
            // opis_c keeps the reference.
            int iNxtSeq = SetSeqNumbAddOne(cecr.iSequentNum, false, out sMsg);
            string sZapSequ = iNxtSeq.ToString("0000");

            str1 = string.Format("{0,1}00{1,2}{2,2}{3,4}{4,2}{5,1}{6,2}{7}{8,1}{9,1}{10,1}{11}{12,1}{13,1}{14,1}{15,1}",
                cecr.szEsc2, cecr.szTerminalID, cecr.szSourceID, sZapSequ, cecr.szTransType, cecr.szPrintFlag,
                cecr.szCashierID, sIznos, cecr.szEsc28, cecr.szEsc28, cecr.szEsc28, sBrOdob,
                cecr.szEsc28, cecr.szEsc28, cecr.szEsc28, cecr.szEsc3);
			str2 = GetXorCheckSumAscii(str1);

            sRequest = string.Format("{0,1}{1}{2,1}", cecr.szEsc2, str1, str2);
			return (true);
		}
        /// <summary>
        /// Parses the same header and field layout as ParsePosAnswerErstePayten, but reads the
        /// whole received text and removes one leading character 6 first.
        /// </summary>
        public static void ParsePosAnswerErste(string pszReceEvent)
        {
            ZeroXAns();

            pszReceEvent = pszReceEvent.Trim();
            // Leading characters with code 6 are ignored when checking the 37-character minimum,
            // so the header offsets below are always within the text.
            if (pszReceEvent.TrimStart((char)6).Length < 37)
            {
                return;
            }
            if (pszReceEvent[0] == (char)6)
            {
                pszReceEvent = pszReceEvent.Substring(1);
            }

            XAns.szProtocol = pszReceEvent.Substring(1, 2);
            XAns.szSeqNum = pszReceEvent.Substring(7, 4);
            XAns.szTransType = pszReceEvent.Substring(11, 2);
            XAns.szTransFlag = pszReceEvent.Substring(13, 2);

            string str0, str1;
            str0 = pszReceEvent.Substring(15, 6);
            str1 = pszReceEvent.Substring(25, 12);
            XAns.szNumDatVrij = string.Format("{0,6}{1,12}", str0, str1);

            string szRet = string.Empty;
            string szIzn = string.Empty;
            string szMsg = string.Empty;

            int iCounter = 0;
            int iSubCntr = 0;

            int iLen = pszReceEvent.Length;

            // Same field mapping as ParsePosAnswerErstePayten; field 11 is skipped explicitly
            // here.
            for (int i = 0; i < iLen; i++)
            {
                if (pszReceEvent[i] == (char)28)
                {
                    iSubCntr = 0;
                    iCounter++;
                }
                else
                {
                    if (iCounter == 0)
                    {
                        continue;   // XAns.szProtocol
                    }
                    if (iCounter == 1)
                    {
                        XAns.szPinEntry += pszReceEvent[i];
                        iSubCntr++;
                    }

                    if (iCounter == 2)
                    {
                        szIzn += pszReceEvent[i];
                        iSubCntr++;
                    }

                    if (iCounter == 3)
                    {
                        continue;  // XAns.szSeqNum
                    }

                    if (iCounter == 4)
                    {
                        szRet += pszReceEvent[i];
                        iSubCntr++;
                    }

                    if (iCounter == 5)
                    {
                        szMsg += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 6)
                    {
                        XAns.szCardSource += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 7)
                    {
                        XAns.szCardNumb += pszReceEvent[i];
                        iSubCntr++;
                    }

                    if (iCounter == 8)
                    {
                        XAns.szExpirDate += pszReceEvent[i];
                        iSubCntr++;
                        if (iSubCntr == 2)
                        {
                            XAns.szExpirDate += "/";
                            iSubCntr++;
                        }
                    }

                    if (iCounter == 9)
                    {
                        continue;
                    }

                    if (iCounter == 10)
                    {
                        continue;
                    }
                    if (iCounter == 11)
                    {
                        continue;
                    }
                    if (iCounter == 12)
                    {
                        XAns.szBrOdobr += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 13)
                    {
                        continue;   // AID
                    }
                    if (iCounter == 14)
                    {
                        XAns.szTID += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 15)
                    {
                        XAns.szMID += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 16)
                    {
                        XAns.szCardAssoc += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 17)
                    {
                        XAns.szSale += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 18)
                    {
                        XAns.szCurrency += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 19)
                    {
                        XAns.szMerchantName += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 20)
                    {
                        if (iSubCntr == 0)
                        {
                            XAns.szMerchantName += " Adr:   ";
                            iSubCntr = (XAns.szMerchantName.Length - 1);
                        }
                        XAns.szMerchantName += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 21)
                    {
                        continue;
                    }
                    if (iCounter == 22)
                    {
                        continue;
                    }
                    if (iCounter == 23)
                    {
                        XAns.szMsgForDisp += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 24)
                    {
                        continue;
                    }
                    if (iCounter == 25)
                    {
                        continue;
                    }
                    if (iCounter == 26)
                    {
                        continue;
                    }
                    if (iCounter == 27)
                    {
                        continue;
                    }
                    if (iCounter == 28)
                    {
                        continue;
                    }
                    if (iCounter == 29)
                    {
                        continue;
                    }
                    if (iCounter == 30)
                    {
                        continue;
                    }
                    if (iCounter == 31)
                    {
                        XAns.szAppIdent += pszReceEvent[i];
                        iSubCntr++;
                    }
                    if (iCounter == 32)
                    {
                        continue;
                    }
                    if (iCounter == 33)
                    {
                        if (iSubCntr == 0)
                        {
                            if (pszReceEvent[i] == '0')
                            {
                                XAns.bPotpis = 0;
                            }
                            else
                            {
                                XAns.bPotpis = 1;
                            }
                        }
                        iSubCntr++;
                        break;
                    }
                }
            }

            if (decimal.TryParse(szIzn, out XAns.dIznos1))
            {
                XAns.dIznos1 /= (decimal)100.00;
            }
            else
            {
                XAns.dIznos1 = (decimal)0.00;
            }

            if (XAns.szMsgForDisp.Length > 0)
            {
                XAns.szMsgForDisp = ChangePosCodePage(XAns.szMsgForDisp);
            }
        }
		/// <summary>
		/// Saves the Teya settings and tokens to the registry. The client id, client secret and
		/// both tokens are passed through utt.StrToHex and utt.EncodeTo; the other values are
		/// stored as they are.
		/// </summary>
		public static bool SaveRegParamsTeya(string sBase, out string sPor)
		{
			sPor = string.Empty;
			bool bRet = true;

			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			if (rk != null)
			{
				rk.SetValue("szTeyaClientId", utt.EncodeTo(utt.StrToHex(Teya.clientId)));
				rk.SetValue("szTeyaClientSecret", utt.EncodeTo(utt.StrToHex(Teya.clientSecret)));
				rk.SetValue("szTeyaDeviceCode", Teya.deviceCode);
				rk.SetValue("szTeyaAccessToken", utt.EncodeTo(utt.StrToHex(Teya.accessToken)));
				rk.SetValue("szTeyaRefreshToken", utt.EncodeTo(utt.StrToHex(Teya.refreshToken)));
				rk.SetValue("szTeyaExpiresIn", Teya.expiresIn);
				rk.SetValue("szTeyaTokenType", Teya.tokenType);
				rk.SetValue("szTeyaStoreId", Teya.storeId);
				rk.SetValue("szTeyaTerminalId", Teya.terminalId);
				rk.SetValue("szTeyaLastUpdate", Teya.lastRefresh);
				// This writes the same szPrintFlag value name that SaveRegParams writes from cecr,
				// so the two settings share one registry value.
				rk.SetValue("szPrintFlag", Teya.szPrintFlag);
                rk.SetValue("szTeyaInstanceId", Teya.instanceId);
                rk.SetValue("szTeyaInterval", Teya.interval);
                rk.SetValue("szTeyaEnableRefund", Teya.enableRefund);

				rk.Close();
			}
			else
			{
				sPor = "ECRPOS Control RegistryKey BLAGAJNE not exist";
				bRet = false;
			}
			return (bRet);
		}
		/// <summary>
		/// Loads the Teya settings from the registry, then parses tprn.szText2 into cecr in the
		/// same way as FillRegParams. Unlike FillRegParams, it does not load a sequence number or
		/// set the framing characters.
		/// </summary>
		public static bool FillRegParamsTeya(string sBase, out string sPor)
		{
			sPor = string.Empty;

			bool bRet = true;
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			// Encoded values are read back in reverse order, utt.DecodeFrom and then utt.HexToStr,
			// to undo what SaveRegParamsTeya and TokenReg wrote.
			if (rk != null)
			{
				// Parametri pristupa serveru
				Teya.clientId = utt.HexToStr(utt.DecodeFrom((string)rk.GetValue("szTeyaClientId", "")));
				Teya.clientSecret = utt.HexToStr(utt.DecodeFrom((string)rk.GetValue("szTeyaClientSecret", "")));
				Teya.deviceCode = (string)rk.GetValue("szTeyaDeviceCode", "");
				Teya.accessToken = utt.HexToStr(utt.DecodeFrom((string)rk.GetValue("szTeyaAccessToken", "")));
				Teya.refreshToken = utt.HexToStr(utt.DecodeFrom((string)rk.GetValue("szTeyaRefreshToken", "")));
				Teya.expiresIn = (string)rk.GetValue("szTeyaExpiresIn", "");
				Teya.tokenType = (string)rk.GetValue("szTeyaTokenType", "");
				Teya.storeId = (string)rk.GetValue("szTeyaStoreId", "");
				Teya.terminalId = (string)rk.GetValue("szTeyaTerminalId", "");
				Teya.lastRefresh = (string)rk.GetValue("szTeyaLastUpdate", "");
				// Values that have never been saved take these defaults, including the two API
				// base addresses read further down.
				Teya.instanceId = (string)rk.GetValue("szTeyaInstanceId", "RIPOS_1");
                Teya.interval = (string)rk.GetValue("szTeyaInterval", "2");
                Teya.szPrintFlag = (string)rk.GetValue("szPrintFlag", "0");
                Teya.enableRefund = (string)rk.GetValue("szTeyaEnableRefund", "0");
                Teya.apiUrl = (string)rk.GetValue("szTeyaApiUrl", "https://api.teya.com");
                Teya.idUrl = (string)rk.GetValue("szTeyaIdUrl", "https://id.teya.com");

                rk.Close();
			}
			else
			{
				sPor = "ECRPOS Control RegistryKey BLAGAJNE not exist";
				bRet = false;
			}

			// Same six-part bill parsing and hundredths conversion as FillRegParams, with the same
			// nine-digit limit and the same messages.
			if (tprn.szText2.Length > 0)
			{
				string[] s = tprn.szText2.Split(new char[] { '|' });
				if (s.Count<string>() == 6)
				{
					cecr.szBlag = s[0].Trim();
					cecr.szRacun = s[1].Trim();
					cecr.szNpSif = s[2].Trim();

					// Iznos u NetProdaji treba zapisati npr. "1.50", "5", "500.25", i sl.
					string sTmp = s[3].Trim().Replace('.', ',');
					string[] sIznt = sTmp.Split(new char[] { ',' });

					if (sIznt.Length == 1)
					{
						sTmp = sIznt[0] + "00";
					}
					else if (sIznt.Length == 2)
					{
						string sPom = sIznt[1] + "00";
						sTmp = sIznt[0] + sPom.Substring(0, 2);
					}

					if (sTmp.Length > 9)
					{
						sPor = "Error limit, iznos knjiženja je prevelik:" + sTmp;
						bRet = false;
					}
					else
					{
						if (!int.TryParse(sTmp, out cecr.iIznos))
						{
							cecr.iIznos = 0;
						}
					}
					cecr.szUlaz = s[4].Trim();
					cecr.szPom = s[5].Trim();
				}
				else
				{
					sPor = "Error dobiveni parametri sa blagajne nisu kompletni"; 
					bRet = false;
				}
			}
			return (bRet);
		}
		/// <summary>
		/// Saves only the token values and last refresh time, encoded the same way as in
		/// SaveRegParamsTeya, so that a token refresh does not rewrite the other settings.
		/// </summary>
		public static void TokenReg()
		{
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			if (rk != null)
			{
				rk.SetValue("szTeyaAccessToken", utt.EncodeTo(utt.StrToHex(Teya.accessToken)));
				rk.SetValue("szTeyaRefreshToken", utt.EncodeTo(utt.StrToHex(Teya.refreshToken)));
				rk.SetValue("szTeyaExpiresIn", Teya.expiresIn);
				rk.SetValue("szTeyaTokenType", Teya.tokenType);
				rk.SetValue("szTeyaLastUpdate", Teya.lastRefresh);
				rk.Close();
			}
		}
		/// <summary>
		/// Saves only the device code and polling interval.
		/// </summary>
		public static void DeviceCodeReg()
		{
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\" + "ECRPOS Control");
			if (rk != null)
			{
				rk.SetValue("szTeyaDeviceCode", Teya.deviceCode);
				rk.SetValue("szTeyaInterval", Teya.interval);
				rk.Close();
			}
		}
		/// <summary>
		/// Builds the JSON sale request for the Teya service. Any tip stored on the bill is added
		/// to the amount, and a new reference GUID is created and kept in Teya.uUid.
		/// </summary>
		public static bool GetRequestRacunTeya(out string jsonRequest, out string sMsg)
		{
			sMsg = jsonRequest = string.Empty;

			if (!CheckBillParams(out sMsg))
			{
				return (false);
			}

            string szCtrl = XDbGetNapojnica(cecr.szBlag, cecr.szRacun);
            // An empty result means no row or no value for dbl_d, and the request is refused.
            if (szCtrl.Length <= 0)
            {
                sMsg = "Greška kod dobivanja podataka od napojnice.";
                utt.TrcLog("ERROR GetRequestRacunTeya() XDbGetNapojnica() ", sMsg);
                return (false);
            }
            
            int iNapojnica = 0;
            try
            {
                // The stored tip text is converted to hundredths, e.g. "2.50" or "2.5000" becomes
                // 250.
                iNapojnica = GetParseNapojnica(szCtrl, out sMsg); 
                if (sMsg.Length > 0)
                {
                    return (false);
                }
            }
            catch
            {
                sMsg = "Greška kod dobivanja podataka od napojnice.";
                utt.TrcLog("ERROR GetRequestRacunTeya() GetParseNapojnica() ", sMsg);
                return (false);
            }
			
            if (iNapojnica > 0)
			{
				// cecr.iIznos is increased in place, e.g. 1000 plus a tip of 250 gives 1250, so
				// the requested amount below includes the tip.
				cecr.iIznos = cecr.iIznos + iNapojnica;
			}

   			RequestPaymentModel requestPaymentModel = new RequestPaymentModel();
			cecr.szTransType = "1";
			// The new GUID becomes SourceReferenceId, which identifies this payment attempt.
			Teya.uUid = Guid.NewGuid().ToString();

			requestPaymentModel.StoreId = Teya.storeId;
			requestPaymentModel.TerminalId = Teya.terminalId;

			requestPaymentModel.RequestedAmount = new RequestedAmountModel();
			requestPaymentModel.RequestedAmount.Amount = cecr.iIznos;
            if (iNapojnica > 0)
			{
				requestPaymentModel.RequestedAmount.Tip = iNapojnica;
			}
			requestPaymentModel.TransactionType = "SALE";
			requestPaymentModel.SourceReferenceId = Teya.uUid;
			requestPaymentModel.EposInstanceId = Teya.instanceId;
			
            try
			{
				jsonRequest = JsonConvert.SerializeObject(requestPaymentModel);
			}
			catch
			{
				// A serialization failure is logged and returned as false, with jsonRequest left
				// empty.
				sMsg = "Greška kod parsiranja podataka za slanje.";
				utt.TrcLog("ERROR GetRequestRacunTeya() JsonConvert.SerializeObject ", sMsg);
				return (false);
			}
			return (true);
		}
        /// <summary>
        /// Saves the answer reference in opis_c and the tip on the bill. The tip arrives in
        /// hundredths, e.g. "250" becomes 2.50. A positive tip also sets naziv_certifikata to "K",
        /// otherwise to an empty value.
        /// </summary>
        public static bool XDbUpdtCtrlTeya(string szBlagajna, string szStol, string szControl, string szNapojnica, out string szMsg)
        {
            szMsg = string.Empty;

            string szNapoj = "";
            // The parsed tip is also kept in XAns.dNapojnica, and text that is not numeric gives
            // 0.
            if (decimal.TryParse(szNapojnica, out XAns.dNapojnica))
            {
                XAns.dNapojnica /= (decimal)100.00;
            }
            else
            {
                XAns.dNapojnica = (decimal)0.00;
            }
            if (XAns.dNapojnica > (decimal)0.00)
            {
                szNapoj = "K";
            }

            SqlHelper sqlHelper = new SqlHelper();
            StringBuilder strSqlCommand = new StringBuilder();

            strSqlCommand.Append("UPDATE glava_dnevnih_racuna SET opis_c = '" + SqlStr(szControl) + "', naziv_certifikata = '" + szNapoj + "', dbl_d = " + XAns.dNapojnica.ToString("0.00").Replace(",", ".") + " ");
            strSqlCommand.Append("WHERE RTRIM(sifra_blagajne) = '");
            strSqlCommand.Append(SqlStr(szBlagajna) + "'  AND RTRIM(arhivski_racun) = '" + SqlStr(szStol) + "'");

            sqlHelper.OpenConnection();
            int iRet = sqlHelper.ExecuteNonQuery(strSqlCommand.ToString(), CommandType.Text);
            sqlHelper.CloseConnection();

            return (iRet > 0);
        }
		/// <summary>
		/// Fills XAns from a retrieved Teya payment. Card details come from Metadata when it is
		/// present, the transaction flag and TID are always set, and amounts and the reference are
		/// set only for a SUCCESSFUL status.
		/// </summary>
		public static void ParsePosAnswerTeya(Ixletra.Models.RetrievePaymentModel retrievePaymentModel)
		{
			ZeroXAns();
			string sIznos = string.Empty;

			// When Metadata is null, the card number, brand, approval code and verification fields
			// stay empty after ZeroXAns.
			if (retrievePaymentModel.Metadata != null)
			{
				XAns.szCardNumb     = "**** " + retrievePaymentModel.Metadata.PaymentMethodDetails.CardModel.Last4;
				XAns.szCardAssoc    = retrievePaymentModel.Metadata.PaymentMethodDetails.CardModel.Brand + " " + retrievePaymentModel.Metadata.PaymentMethodDetails.CardModel.Type;
				XAns.szAppIdent     = retrievePaymentModel.Metadata.PaymentMethodDetails.ApplicationId;
				XAns.szBrOdobr      = retrievePaymentModel.Metadata.PaymentMethodDetails.AuthorisationCode;
				XAns.szMID          = retrievePaymentModel.Metadata.PaymentMethodDetails.Mid;
				XAns.szMerchantName = retrievePaymentModel.Metadata.PaymentMethodDetails.ResponseCode.PadRight(10) + retrievePaymentModel.Metadata.PaymentMethodDetails.VerificationMethod.PadRight(40);
				XAns.szBrOdobr      = retrievePaymentModel.Metadata.PaymentMethodDetails.AuthorisationCode;
				XAns.szSale         = "Entry Mode: " + retrievePaymentModel.Metadata.PaymentMethodDetails.EntryMode;
				
                SetVerifikacija(retrievePaymentModel.Metadata.PaymentMethodDetails.VerificationMethod);
			}

			XAns.szExpirDate  = "xx/xx";
			// Keeps the first two characters of the transaction type, e.g. "SALE" becomes "SA".
			XAns.szTransFlag  = new string(retrievePaymentModel.TransactionType.Take(2).ToArray()); 
			
            sIznos = retrievePaymentModel.RequestedAmount.Amount.ToString();
			decimal dT;

            string sNapojnica = retrievePaymentModel.RequestedAmount.Tip.ToString();
            XAns.szTID        = Teya.terminalId;

            // The type set by the request builder ("1" for a sale, "05" for a refund) is stored
            // with the answer.
            XAns.szTransType = cecr.szTransType;

			if (retrievePaymentModel.Status == "SUCCESSFUL")
			{
                XAns.szMsgForDisp = @"P O T V R Đ E N A";
				// Builds the 18-character reference: the last six characters of the gateway id
				// left-aligned, then the update time as yyMMddHHmm right-aligned in 12.
				// GetNumDatTime with iBanka 0 reads the date and time from these positions.
				XAns.szNumDatVrij = string.Format("{0,-6}{1,12}", retrievePaymentModel.GatewayPaymentId.Substring(Math.Max(0, retrievePaymentModel.GatewayPaymentId.Length - 6)), Convert.ToDateTime(retrievePaymentModel.UpdateAt).ToString("yyMMddHHmm"));
                XAns.gatewayPaymentId = retrievePaymentModel.GatewayPaymentId;
                XAns.szCurrency       = retrievePaymentModel.RequestedAmount.Currency;

                if (decimal.TryParse(sIznos, out dT))
                {
                    // Amounts arrive in hundredths, e.g. 1250 becomes 12.50.
                    XAns.dIznos1 = dT / (decimal)100.00;
                }
                else
                {
                    XAns.dIznos1 = (decimal)0.00;
                }

                if (decimal.TryParse(sNapojnica, out dT))
                {
                    XAns.dNapojnica = dT / (decimal)100.00;
                }
                else
                {
                    XAns.dNapojnica = (decimal)0.00;
                }
            }
			else
			{
				// For any other status only the reason text is stored. dIznos1 stays 0, while
				// dNapojnica keeps whatever value it had before.
				XAns.szMsgForDisp = retrievePaymentModel.StatusReason;
			}
		}
        /// <summary>
        /// Turns the verification method text into a PIN-entry code ("1" or "0") and a signature
        /// flag (1 or 0). OFFLINE_PIN_PLUS_SIGNATURE sets both, and unlisted methods leave both at
        /// 0.
        /// </summary>
        private static void SetVerifikacija(string verificationMethod)
        {
            // Inicijalizacija vrijednosti
            XAns.szPinEntry = "0"; // Podrazumijevano: bez PIN-a
            XAns.bPotpis = 0;      // Podrazumijevano: nema potpisa

            // Provjera PIN-a
            if (verificationMethod == "ON_DEVICE")
            {
                XAns.szPinEntry = "0";
            }
            else if (
                verificationMethod == "OFFLINE_PIN" ||
                verificationMethod == "ONLINE_PIN" ||
                verificationMethod == "OFFLINE_PIN_PLUS_SIGNATURE" ||
                verificationMethod == "SECURED_ELECTRONIC_COMMERCE")
            {
                XAns.szPinEntry = "1"; // PIN je potreban ili proveren
            }
            else if (verificationMethod == "MANUAL")
            {
                XAns.szPinEntry = "0";
            }

            // Provjera potpisa
            if (
                verificationMethod == "ELECTRONIC_SIGNATURE" ||
                verificationMethod == "SIGNATURE" ||
                verificationMethod == "OFFLINE_PIN_PLUS_SIGNATURE")
            {
                XAns.bPotpis = 1; // Potpis je potreban ili proveren
            }
        }
		/// <summary>
		/// Inserts a Teya answer into saldo in the same way as XDbCreateSaldoXAns, and also stores
		/// the tip in potrazuje and the gateway payment id. XDbGetSaldoXAnsTeya reads this layout
		/// back.
		/// </summary>
		public static bool XDbCreateSaldoXAnsTeya(int iBanka, out string szMsg)
		{
			szMsg = string.Empty;

			string str0, str1, str2, str3;
			str0 = str1 = str2 = str3 = string.Empty;

			GetNumDatTime(XAns.szNumDatVrij, 2, iBanka, out str1);
			GetNumDatTime(XAns.szNumDatVrij, 3, iBanka, out str2);
			str3 = string.Format("{0,-10}{1,-10}", XAns.szTID, XAns.szBrOdobr);

			// A space follows the padded merchant name here; the reader trims the application id
			// it finds after position 50.
			str0 = string.Format("{0,-50} {1}", XAns.szMerchantName, XAns.szAppIdent);

			StringBuilder strSqlCommand = new StringBuilder("INSERT INTO saldo(sifra_mjesta_troska, izbor_ulaz_izlaz, datum_dokumenta, datum_knjizenja, broj_ulaza, sifra_vrste_dokumenta, sifra_nacina_placanja, sifra_vrste_poreza, tip_racuna, sifra_partnera, naziv_partnera, porezni_broj, mjesto, broj_dostavnice, broj_fakture, broj_dokumenta_veza, napomena, text_jedan, text_dva, operater, duguje, potrazuje, sifra_operatera,gateway_payment_id,pos_operation_id,status_knjizenja) VALUES('");
			strSqlCommand.Append(SqlStr(XAns.szCurrency) + "','");
			strSqlCommand.Append(SqlStr(XAns.szProtocol) + "',");
			strSqlCommand.Append("CONVERT(datetime,'" + SqlStr(str1) + "',104),");
			strSqlCommand.Append("CONVERT(datetime,'" + SqlStr(str2) + "',108),'");
			strSqlCommand.Append(SqlStr(XAns.szUlaz) + "','");
			strSqlCommand.Append(SqlStr(XAns.szTransType) + "','");
			strSqlCommand.Append(SqlStr(XAns.szCardSource) + "','");
			strSqlCommand.Append(SqlStr(XAns.szPinEntry) + "','");
			strSqlCommand.Append(SqlStr(XAns.szTransFlag) + "','");
			// The constant "XX" takes the place of the sequence number, which a Teya payment does
			// not have.
			strSqlCommand.Append("XX','");
			strSqlCommand.Append(SqlStr(XAns.szMsgForDisp) + "','");
			strSqlCommand.Append(SqlStr(XAns.szBlagajna) + "','");
			strSqlCommand.Append(SqlStr(XAns.szNumDatVrij) + "','");
			strSqlCommand.Append(SqlStr(str3) + "','");
			strSqlCommand.Append(SqlStr(XAns.szMID) + "','");
			strSqlCommand.Append(SqlStr(XAns.szCardNumb) + "','");
			strSqlCommand.Append(SqlStr(str0) + "','");
			strSqlCommand.Append(SqlStr(XAns.szCardAssoc) + "','");
			strSqlCommand.Append(SqlStr(XAns.szSale) + "','");
			strSqlCommand.Append(SqlStr(XAns.szRacun) + "',");
			strSqlCommand.Append(XAns.dIznos1.ToString("0.00").Replace(",", ".") + ",");
			strSqlCommand.Append(XAns.dNapojnica.ToString("0.00").Replace(",", ".") + ",'");
			strSqlCommand.Append(SqlStr(XAns.szExpirDate) + "','");
			strSqlCommand.Append(SqlStr(XAns.gatewayPaymentId) + "','");
            strSqlCommand.Append(SqlStr(bpar.szPosOperationId) + "',");
            strSqlCommand.Append(XAns.bPotpis.ToString() + ")");

			SqlHelper sqlHelper = new SqlHelper();

			sqlHelper.OpenConnection();
			int iRet = sqlHelper.ExecuteNonQuery(strSqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			return (iRet > 0);
		}
		/// <summary>
		/// Builds a JSON refund for the bill's stored Teya payment. It uses the same checks as the
		/// other storno builders and also requires a stored gateway payment id. szCtrl returns the
		/// reference so the caller can use it afterwards.
		/// </summary>
		public static bool GetRequestStornoTeya(out string sRequest, out string szCtrl, out string sMsg)
		{
			sMsg = sRequest = szCtrl = string.Empty;

			if (!CheckBillParams(out sMsg))
			{
				return (false);
			}
			XDbGetCtrl(cecr.szBlag, cecr.szRacun, out szCtrl, out sMsg);
			if (szCtrl.Length != 18)
			{
				sMsg = "Podaci za storno nisu potpuni - možete koristiti povrat ?";
				return (false);
			}
            if (cecr.iIznos < 0)
            {
                sMsg = "Negativni iznos se ne može stornirati - napravite (+) račun ?";
                return (false);
            }
            ZeroXAns();
			// The stored row refills XAns, including the gateway id, the tip and the total amount.
			if (!XDbGetSaldoXAnsTeya(cecr.szBlag, szCtrl, out sMsg))
			{
				sMsg = "Podaci za storno nisu potpuni XDbGetSaldoXAns ?";
				return (false);
			}
			if (XAns.gatewayPaymentId.Length == 0)
			{
				sMsg = "Greška kod preuzimanja  Gateway Payment Id - možete koristiti Teya app?";
				return (false);
			}

			// When a tip was paid, the refund amount is replaced by the stored total in
			// hundredths, which already includes the tip. For example, 12.50 becomes 1250 in
			// cecr.iIznos.
			if (XAns.dNapojnica > (decimal)0.00)
			{
				GetParseIznosAndNapojnica(XAns.dIznos1.ToString(), out sMsg);
				if (sMsg.Length > 0)
				{
					return (false);
				}
			}

            // Refunds are marked "05", the same type the header-based format uses for a refund.
            cecr.szTransType = "05";

			CreateRefundModel createRefundModel = new CreateRefundModel();
			createRefundModel.Amount = cecr.iIznos;
			createRefundModel.GatewayPaymentId = XAns.gatewayPaymentId;

			try
			{
				sRequest = JsonConvert.SerializeObject(createRefundModel);
			}
			catch (Exception ex)
			{
				sMsg = "Greška kod parsiranja podataka za slanje.";
				utt.TrcLog("ERROR GetRequestStornoTeya() JsonConvert.SerializeObject ", ex.Message.ToString());
				return (false);
			}
			return (true);
		}
        /// <summary>
        /// Converts a decimal amount text to hundredths directly into cecr.iIznos, with the same
        /// rules as the bill parsing. On the nine-digit overflow it sets msg and leaves cecr.iIznos
        /// unchanged.
        /// </summary>
        static void GetParseIznosAndNapojnica(string iznos, out string msg)
        {
            msg = "";
            string sTmp = iznos.Trim().Replace('.', ',');
            string[] sIznt = sTmp.Split(new char[] { ',' });

            if (sIznt.Length == 1)
            {
                sTmp = sIznt[0] + "00";
            }
            else if (sIznt.Length == 2)
            {
                string sPom = sIznt[1] + "00";
                sTmp = sIznt[0] + sPom.Substring(0, 2);
            }

            if (sTmp.Length > 9)
            {
                msg = "Error limit, iznos knjiženja je prevelik:" + sTmp;
                return;
            }

            if (!int.TryParse(sTmp, out cecr.iIznos))
            {
                cecr.iIznos = 0;
            }
        }
        /// <summary>
        /// Same hundredths conversion as GetParseIznosAndNapojnica, but it returns the value and
        /// leaves cecr untouched. It returns 0 when the text is too long (msg is set) or not
        /// numeric (msg stays empty).
        /// </summary>
        static int GetParseNapojnica(string iznos, out string msg)
        {
            msg = "";
            string sTmp = iznos.Trim().Replace('.', ',');
            string[] sIznt = sTmp.Split(new char[] { ',' });

            if (sIznt.Length == 1)
            {
                sTmp = sIznt[0] + "00";
            }
            else if (sIznt.Length == 2)
            {
                string sPom = sIznt[1] + "00";
                sTmp = sIznt[0] + sPom.Substring(0, 2);
            }

            int iRet = 0;

            if (sTmp.Length > 9)
            {
                msg = "Error limit, iznos knjiženja je prevelik:" + sTmp;
            }
            else
            {
                if (!int.TryParse(sTmp, out iRet))
                {
                    iRet = 0;
                }
            }
            return iRet;
        }
        /// <summary>
        /// Returns the bill's dbl_d value as text through ExecuteToString; GetRequestRacunTeya
        /// treats an empty result as an error.
        /// </summary>
        public static string XDbGetNapojnica(string szBlagajna, string szStol)
        {
            SqlHelper sqlHelper = new SqlHelper();

            StringBuilder strSqlCommand = new StringBuilder();
            strSqlCommand.Append("SELECT dbl_d ");
            strSqlCommand.Append("FROM glava_dnevnih_racuna ");
            strSqlCommand.Append("WHERE sifra_blagajne = '" + SqlStr(szBlagajna) + "' AND RTRIM(arhivski_racun) = '" + SqlStr(szStol) + "' ");

            sqlHelper.OpenConnection();
            string retString = sqlHelper.ExecuteToString(strSqlCommand.ToString(), CommandType.Text);
            sqlHelper.CloseConnection();

            return retString;
        }
		/// <summary>
		/// Same lookup and field mapping as XDbGetSaldoXAns, and it also loads the gateway payment
		/// id and the tip from potrazuje.
		/// </summary>
		public static bool XDbGetSaldoXAnsTeya(string szBlag, string szNumDatVri, out string szMsg)
		{
			szMsg = string.Empty;
			bool bRet = true;
			DataTable dataTable = new DataTable();
			SqlHelper sqlHelper = new SqlHelper();

			string szAll = string.Empty;

			StringBuilder sqlCommand = new StringBuilder("SELECT TOP 1 sifra_mjesta_troska,izbor_ulaz_izlaz,broj_ulaza,sifra_vrste_dokumenta,sifra_nacina_placanja,sifra_vrste_poreza,tip_racuna,sifra_partnera,naziv_partnera,broj_dostavnice,broj_fakture,broj_dokumenta_veza,napomena,text_jedan,text_dva,operater,duguje,potrazuje,sifra_operatera,status_knjizenja,gateway_payment_id ");
			sqlCommand.Append("FROM saldo WHERE porezni_broj = '" + SqlStr(szBlag));
			sqlCommand.Append("' AND mjesto = '" + SqlStr(szNumDatVri) + "'");

			sqlHelper.OpenConnection();
			dataTable = sqlHelper.ExecuteDataTable(sqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			if ((dataTable == null) || (dataTable.Rows.Count == 0))
			{
				szMsg = "Error no any database version present ?";
				bRet = false;
				return (bRet);
			}
			DataRow dataRow = dataTable.Rows[0];

			szAll = dataRow["napomena"].ToString();
			if (szAll.Length > 50)
			{
				XAns.szMerchantName = szAll.Substring(0, 50).Trim();
				XAns.szAppIdent = szAll.Substring(50).Trim();
			}
			szAll = dataRow["broj_dostavnice"].ToString().Trim();
			if (szAll.Length > 15)
			{
				XAns.szTID = szAll.Substring(0, 8).Trim();
				XAns.szBrOdobr = szAll.Substring(10).Trim();
			}
			XAns.dIznos1 = (decimal)dataRow["duguje"];

			if ((bool)dataRow["status_knjizenja"])
			{
				XAns.bPotpis = 1;
			}
			else
			{
				XAns.bPotpis = 0;
			}

			XAns.szBlagajna =      szBlag;
			XAns.szNumDatVrij =      szNumDatVri;
			XAns.szUlaz =      dataRow["broj_ulaza"].ToString().Trim();
			XAns.szRacun =      dataRow["operater"].ToString().Trim();
			XAns.szProtocol =      dataRow["izbor_ulaz_izlaz"].ToString().Trim();
			XAns.szSeqNum =      dataRow["sifra_partnera"].ToString().Trim();
			XAns.szTransType =      dataRow["sifra_vrste_dokumenta"].ToString().Trim();
			XAns.szTransFlag =      dataRow["tip_racuna"].ToString().Trim();
			XAns.szPinEntry =      dataRow["sifra_vrste_poreza"].ToString().Trim();
			XAns.szCardSource =      dataRow["sifra_nacina_placanja"].ToString().Trim();
			XAns.szCardNumb =      dataRow["broj_dokumenta_veza"].ToString().Trim();
			XAns.szExpirDate =      dataRow["sifra_operatera"].ToString().Trim();
			XAns.szMID =      dataRow["broj_fakture"].ToString().Trim();
			XAns.szCardAssoc =      dataRow["text_jedan"].ToString().Trim();
			XAns.szSale =      dataRow["text_dva"].ToString().Trim();
			XAns.szCurrency =      dataRow["sifra_mjesta_troska"].ToString().Trim();
			XAns.szMsgForDisp =      dataRow["naziv_partnera"].ToString().Trim();
			XAns.gatewayPaymentId =      dataRow["gateway_payment_id"].ToString().Trim();
			// Both casts require potrazuje and duguje to hold decimal values; dIznos1 is assigned
			// a second time from the same column.
			XAns.dNapojnica =      (decimal)dataRow["potrazuje"];
			XAns.dIznos1 =      (decimal)dataRow["duguje"];

			return (bRet);
		}
		/// <summary>
		/// Sets the saldo row found by register and reference to the current cecr.szTransType and
		/// clears naziv_partnera, the column where the display message is stored. The result is
		/// true if any row changed.
		/// </summary>
		public static bool UpdateTransTypeStorno(string szCtrl)
		{
			StringBuilder strSqlCommand = new StringBuilder();

			strSqlCommand.Append("UPDATE saldo SET sifra_vrste_dokumenta = '" + SqlStr(cecr.szTransType) + "', naziv_partnera = '' ");
			strSqlCommand.Append("WHERE RTRIM(porezni_broj) = '");
			strSqlCommand.Append(SqlStr(cecr.szBlag) + "'  AND RTRIM(mjesto) = '" + SqlStr(szCtrl) + "'");

			SqlHelper sqlHelper = new SqlHelper();
			sqlHelper.OpenConnection();
			int iRet = sqlHelper.ExecuteNonQuery(strSqlCommand.ToString(), CommandType.Text);
			sqlHelper.CloseConnection();

			return (iRet > 0);
		}
		/// <summary>
		/// Makes a value fit inside a single-quoted SQL literal by doubling each quote, so a'b
		/// becomes a''b; null becomes an empty string.
		/// </summary>
		private static string SqlStr(string sValue)
		{
			if (sValue == null)
			{
				return string.Empty;
			}
			return sValue.Replace("'", "''");
		}
	}
}
