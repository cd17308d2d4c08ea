using System;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixletra.Tests
{
    /// <summary>
    /// These tests set static fields (tprn, cecr, XAns, Teya) and registry values that other tests
    /// read, which is why parallel runs are turned off above.
    /// </summary>
    public class RulesTests
    {
        const char STX = (char)2, ETX = (char)3, FS = (char)28;

        /// <summary>
        /// FillRegParams takes the action from tprn.szText0 and the bill from tprn.szText2.
        /// </summary>
        static bool FillBill(string sAction, string sBill, out string sPor)
        {
            tprn.szText0 = sAction;
            tprn.szText2 = sBill;
            return uttp.FillRegParams("", out sPor);
        }

        /// <summary>
        /// Both a point and a comma are accepted as the decimal sign, and a whole number is
        /// multiplied by 100.
        /// </summary>
        [Theory]
        [InlineData("12.50", 1250)]
        [InlineData("7", 700)]
        [InlineData("3,5", 350)]
        [InlineData("-4.05", -405)]
        public void FillRegParams_reads_the_bill_and_its_amount_in_cents(string sIznos, int iCents)
        {
            Assert.True(FillBill("ZBLGR", "1|00001001|NP1|" + sIznos + "|U1|C1", out string sPor), sPor);
            Assert.Equal(iCents, cecr.iIznos);
            Assert.Equal("1", cecr.szBlag);
            Assert.Equal("00001001", cecr.szRacun);
            Assert.Equal("NP1", cecr.szNpSif);
            Assert.Equal("U1", cecr.szUlaz);
            Assert.Equal("C1", cecr.szPom);
        }

        [Fact]
        public void FillRegParams_refuses_too_large_amounts_and_incomplete_bills()
        {
            Assert.False(FillBill("ZBLGR", "1|00001001|NP1|12345678.00|U1|C1", out string sPor));
            Assert.StartsWith("Error limit", sPor);
            // The bill has five fields here instead of six.
            Assert.False(FillBill("ZBLGR", "1|00001001|NP1|12.50|U1", out sPor));
            Assert.StartsWith("Error dobiveni parametri", sPor);
        }

        [Fact]
        public void FillRegParams_takes_the_sequence_of_the_chosen_bank()
        {
            // An E action reads szSequentNum, and a Z action reads szSequentNumZ.
            FormRunner.SetRegistry("szSequentNum", "0041", "szSequentNumZ", "0777");
            FillBill("EBLGT", "", out _);
            Assert.Equal(41, cecr.iSequentNum);
            FillBill("ZBLGT", "", out _);
            Assert.Equal(777, cecr.iSequentNum);
        }

        [Fact]
        public void Teya_settings_read_back_as_they_were_saved()
        {
            tprn.szText2 = "";
            // Non-ASCII letters and the characters / + = must survive saving and reading back.
            Teya.clientId = "client-ČŠ";
            Teya.clientSecret = "secret/+=";
            Teya.accessToken = "";
            Teya.refreshToken = "refresh-1";
            Teya.storeId = "store-1";
            Teya.terminalId = "term-1";
            Teya.enableRefund = "1";
            Assert.True(uttp.SaveRegParamsTeya("", out _));
            // The fields are overwritten, so the asserts below can pass only on values read back
            // from the registry.
            Teya.clientId = Teya.clientSecret = Teya.refreshToken = Teya.storeId = Teya.terminalId = Teya.enableRefund = "x";

            Assert.True(uttp.FillRegParamsTeya("", out _));
            Assert.Equal("client-ČŠ", Teya.clientId);
            Assert.Equal("secret/+=", Teya.clientSecret);
            Assert.Equal("", Teya.accessToken);
            Assert.Equal("refresh-1", Teya.refreshToken);
            Assert.Equal("store-1", Teya.storeId);
            Assert.Equal("term-1", Teya.terminalId);
            Assert.Equal("1", Teya.enableRefund);
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\ECRPOS Control"))
            {
                // The secret is not stored as plain text.
                Assert.DoesNotContain("secret", (string)rk.GetValue("szTeyaClientSecret"));
            }
        }

        [Fact]
        public void Zaba_total_and_end_of_day_requests_are_framed_with_their_checksum()
        {
            FillBill("ZBLGT", "", out _);
            // The checksum is the XOR of every byte after STX. For "B", 0x42 ^ 0x1C (five FS leave
            // one) ^ 0x03 = 0x5D, which is ']'. For "C" it gives 0x5C, which is '\'.
            Assert.Equal(STX + "B" + new string(FS, 5) + ETX + "]", uttp.GetRequestTotalStr());
            Assert.Equal(STX + "C" + new string(FS, 5) + ETX + "\\", uttp.GetRequestReconcStr());
        }

        [Fact]
        public void Erste_total_request_carries_ids_and_the_next_sequence()
        {
            FormRunner.SetRegistry("szTerminalID", "18", "szSourceID", "19", "szSequentNum", "0157");
            FillBill("EBLGT", "", out _);
            // The frame starts with a second STX, and the checksum covers it. The digits XOR to
            // 0x04, then ^ 0x02 ^ 0x03 (ETX) gives 0x05.
            string sFrame = STX + "01181901588" + "0" + ETX;
            // The stored 0157 goes out as 0158 and is saved, so filling the bill again reads 158.
            Assert.Equal(STX + sFrame + (char)5, uttp.GetRequestTotalStrErste());
            Assert.Equal(158, cecr.iSequentNum);
            FillBill("EBLGT", "", out _);
            Assert.Equal(158, cecr.iSequentNum);
        }

        [Fact]
        public void Sequence_wraps_to_zero_past_9999()
        {
            FillBill("ZBLGT", "", out _);
            // 9999 wraps to 0, and the saved value is what the next FillBill reads: 1 here.
            Assert.Equal(0, uttp.SetSeqNumbAddOne(9999, false, out _));
            Assert.Equal(1, uttp.SetSeqNumbAddOne(0, false, out _));
            FillBill("ZBLGT", "", out _);
            Assert.Equal(1, cecr.iSequentNum);
        }

        [Fact]
        public void Zaba_answer_is_parsed_into_XAns()
        {
            // The parser turns characters 203 and 225 in the display text into Č and š.
            string sAnswer = (char)6 + "" + STX + string.Join(FS.ToString(), "4111********1111", "VISA", "12/28", "01", "1250",
                "000123", "DUĆAN D.O.O.", "202612101930", "A1B2C3", "10", "TID00001", "MID000000001", "ODOBRENO " + (char)203 + (char)225) + ETX;
            uttp.ParsePosAnswer(sAnswer);
            Assert.Equal("4111********1111", XAns.szCardNumb);
            Assert.Equal("VISA", XAns.szCardAssoc);
            Assert.Equal(12.50m, XAns.dIznos1);
            // The reference 000123 followed by the answer's yyyyMMddHHmm.
            Assert.Equal("000123202612101930", XAns.szNumDatVrij);
            Assert.Equal("A1B2C3", XAns.szBrOdobr);
            Assert.Equal("10", XAns.szAppIdent);
            Assert.Equal("TID00001", XAns.szTID);
            Assert.Equal("ODOBRENO Čš", XAns.szMsgForDisp);
        }

        static string ErsteAnswer(string sFlag)
        {
            string[] fields = new string[34];
            for (int i = 0; i < fields.Length; i++) fields[i] = "";
            // The header is protocol 00, ids 1819, sequence 0158, type 01, flag, number 123456,
            // then 0000, then ddMMyyHHmmss.
            fields[0] = STX + "00" + "1819" + "0158" + "01" + sFlag + "123456" + "0000" + "101226193005";
            fields[1] = "1"; fields[2] = "1250"; fields[3] = "0158"; fields[6] = "C"; fields[7] = "5555********4444";
            fields[8] = "1228"; fields[12] = "AUTH01"; fields[14] = "TID00002"; fields[15] = "MID2"; fields[16] = "MASTERCARD";
            fields[18] = "EUR"; fields[19] = "DUCAN"; fields[20] = "ILICA 1"; fields[23] = "ODOBRENO " + (char)176;
            fields[31] = "A0000000041010"; fields[33] = "1";
            // A byte follows ETX, where a checksum would go.
            return string.Join(FS.ToString(), fields) + ETX + "x";
        }

        [Fact]
        public void Erste_and_Payten_answers_are_parsed_alike()
        {
            FillBill("EBLGR", "", out _);
            string sAnswer = (char)6 + ErsteAnswer("01");
            uttp.ParsePosAnswerErste(sAnswer);
            AssertErste();
            // The Payten parser skips whatever comes before the ACK and the frame.
            uttp.ParsePosAnswerErstePayten("garbage" + sAnswer);
            AssertErste();

            // An answer holding only the header leaves szTransFlag empty in both parsers.
            string sShort = (char)6 + "" + STX + "00181901580105" + ETX + "x";
            uttp.ParsePosAnswerErste(sShort);
            Assert.Equal("", XAns.szTransFlag);
            uttp.ParsePosAnswerErstePayten(sShort);
            Assert.Equal("", XAns.szTransFlag);
        }

        static void AssertErste()
        {
            Assert.Equal("00", XAns.szProtocol);
            Assert.Equal("0158", XAns.szSeqNum);
            Assert.Equal("01", XAns.szTransType);
            Assert.Equal("01", XAns.szTransFlag);
            Assert.Equal("123456101226193005", XAns.szNumDatVrij);
            Assert.Equal(12.50m, XAns.dIznos1);
            Assert.Equal("5555********4444", XAns.szCardNumb);
            // The expiry 1228 is read as 12/28.
            Assert.Equal("12/28", XAns.szExpirDate);
            Assert.Equal("AUTH01", XAns.szBrOdobr);
            Assert.Equal("TID00002", XAns.szTID);
            Assert.Equal("MASTERCARD", XAns.szCardAssoc);
            // The merchant name joins fields 19 and 20 with " Adr:   " between them.
            Assert.Equal("DUCAN Adr:   ILICA 1", XAns.szMerchantName);
            // Character 176 in the display text is read as Ć.
            Assert.Equal("ODOBRENO Ć", XAns.szMsgForDisp);
            Assert.Equal("A0000000041010", XAns.szAppIdent);
            // Field 33 set to "1" gives bPotpis 1.
            Assert.Equal(1, XAns.bPotpis);
        }

        [Theory]
        [InlineData(0, "000123202612101930", "000123", "10.12.2026", "19:30:00")]
        [InlineData(1, "123456101226193005", "123456", "10.12.2026", "19:30:05")]
        public void GetNumDatTime_reads_each_banks_layout(int iBanka, string sAll, string sKonto, string sDatum, string sVrijeme)
        {
            // Part 1 is the number, 2 the date and 3 the time. Bank 0 has yyyyMMddHHmm after the
            // number, so its seconds read 00. Bank 1 has ddMMyyHHmmss after it. Part 4 and a
            // string that is too short give false.
            Assert.True(uttp.GetNumDatTime(sAll, 1, iBanka, out string s));
            Assert.Equal(sKonto, s);
            Assert.True(uttp.GetNumDatTime(sAll, 2, iBanka, out s));
            Assert.Equal(sDatum, s);
            Assert.True(uttp.GetNumDatTime(sAll, 3, iBanka, out s));
            Assert.Equal(sVrijeme, s);
            Assert.False(uttp.GetNumDatTime(sAll, 4, iBanka, out s));
            Assert.False(uttp.GetNumDatTime("12345", 2, iBanka, out s));
        }
    }
}
