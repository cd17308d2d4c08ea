using System;
using System.Data;
using Xunit;

namespace Ixletra.Tests
{
    // Runs against the SQL Server stand-in (stubs/SqlServer), started by tests/run.
    public class DatabaseTests
    {
        const char STX = (char)2, ETX = (char)3, FS = (char)28;
        readonly string sDesk;

        public DatabaseTests()
        {
            // xUnit builds a new instance for every test, so the client configuration is put back
            // before each one, in case an earlier test's URL encoding replaced it.
            FormRunner.KeepClientConfiguration();
            // A random desk keeps this test's bills apart from rows left by earlier runs; NewBills
            // makes bills 00005001 and 00005002.
            sDesk = FormRunner.NewBills("10.00", "20.00");
            // Only the second bill gets a tip, so Tip_of_a_bill_is_read can expect 2.50 there and
            // 0.00 on the first.
            FormRunner.Query("UPDATE glava_dnevnih_racuna SET dbl_d = 2.50 WHERE sifra_blagajne = '" + sDesk + "' AND arhivski_racun = '00005002'");
        }

        void FillBill(string sRacun, string sIznos)
        {
            tprn.szText0 = "ZBLGR";
            tprn.szText2 = FormRunner.Bill(sDesk, sRacun, sIznos);
            Assert.True(uttp.FillRegParams("", out string sPor), sPor);
        }

        static string ZabaAnswer(string sAmount, string sRef)
        {
            // The answer starts with ACK and carries no entry, desk or bill number, which is why
            // PayByCard copies them from cecr.
            return (char)6 + "" + STX + string.Join(FS.ToString(), "4111********1111", "VISA", "12/28", "01", sAmount,
                sRef, "DUCAN", "202612101930", "A1B2C3", "10", "TID00001", "MID000000001", "ODOBRENO") + ETX;
        }

        void PayByCard(string sRacun, string sIznos, string sCents, string sRef)
        {
            FillBill(sRacun, sIznos);
            Assert.True(uttp.GetRequestRacun(out _, out string sMsg), sMsg);
            uttp.ParsePosAnswer(ZabaAnswer(sCents, sRef));
            // The answer's number and date-time (reference + yyyyMMddHHmm) become the bill's
            // control.
            Assert.True(uttp.XDbUpdtCtrl(cecr.szBlag, cecr.szRacun, XAns.szNumDatVrij, out sMsg));
            XAns.szUlaz = cecr.szUlaz;
            XAns.szBlagajna = cecr.szBlag;
            XAns.szRacun = cecr.szRacun;
            // The saldo row is written from XAns, so the desk, bill and entry must be set on XAns
            // first.
            Assert.True(uttp.XDbCreateSaldoXAns(0, out sMsg));
        }

        [Fact]
        public void Bill_payment_stores_the_sequence_then_the_control_and_a_saldo_row()
        {
            tprn.szText0 = "ZBLGR";
            // SetSeqNumbAddOne(40) leaves 41. The request then carries the next number, 42, and
            // the bill's control holds it as "0042".
            uttp.SetSeqNumbAddOne(40, false, out _);
            FillBill("00005001", "10.00");
            Assert.True(uttp.GetRequestRacun(out string sRequest, out string sMsg), sMsg);
            // The last character is the checksum, which is cut off before comparing; 1000 is 10.00
            // in cents.
            Assert.Equal(STX + "1" + FS + "1000" + new string(FS, 4) + "42" + FS + ETX, sRequest.Substring(0, sRequest.Length - 1));
            Assert.True(uttp.XDbGetCtrl(sDesk, "00005001", out string sCtrl, out _));
            Assert.Equal("0042", sCtrl);

            PayByCard("00005001", "10.00", "1000", "000777");
            Assert.True(uttp.XDbGetCtrl(sDesk, "00005001", out sCtrl, out _));
            Assert.Equal("000777202612101930", sCtrl);

            // XAns is cleared, so the asserts below can only pass on values read back from the
            // database.
            uttp.ZeroXAns();
            Assert.True(uttp.XDbGetSaldoXAns(sDesk, sCtrl, out sMsg), sMsg);
            Assert.Equal(10.00m, XAns.dIznos1);
            Assert.Equal("00005001", XAns.szRacun);
            Assert.Equal("U1", XAns.szUlaz);
            Assert.Equal("TID00001", XAns.szTID);
            Assert.Equal("A1B2C3", XAns.szBrOdobr);
            Assert.Equal("4111********1111", XAns.szCardNumb);
            Assert.Equal(0, XAns.bPotpis);

            DataTable dataTable = FormRunner.Query("SELECT datum_dokumenta, duguje FROM saldo WHERE porezni_broj = '" + sDesk + "'");
            Assert.Single(dataTable.Rows);
            // The document date comes from the answer's 202612101930, not from the clock.
            Assert.StartsWith("2026-12-10", dataTable.Rows[0]["datum_dokumenta"].ToString());
            Assert.False(uttp.XDbGetSaldoXAns(sDesk, "000000000000000000", out sMsg));
        }

        [Fact]
        public void Storno_is_refused_unless_it_is_the_last_card_bill_with_a_positive_amount()
        {
            // The order matters: a bill with no card payment, then a negative amount, then a bill
            // that is not the last, and only then the last one.
            FillBill("00005001", "10.00");
            Assert.False(uttp.GetRequestStorno(out _, out string sMsg));
            Assert.StartsWith("Podaci za storno nisu potpuni", sMsg);

            PayByCard("00005001", "10.00", "1000", "000778");
            PayByCard("00005002", "20.00", "2000", "000779");

            FillBill("00005002", "-20.00");
            Assert.False(uttp.GetRequestStorno(out _, out sMsg));
            Assert.StartsWith("Negativni iznos", sMsg);

            FillBill("00005001", "10.00");
            Assert.False(uttp.GetRequestStorno(out _, out sMsg));
            Assert.StartsWith("Stornirati možemo samo zadnji", sMsg);

            FillBill("00005002", "20.00");
            Assert.True(uttp.GetRequestStorno(out string sRequest, out sMsg), sMsg);
            Assert.StartsWith(STX + "6" + FS + "2000" + new string(FS, 4), sRequest);
        }

        [Fact]
        public void Tip_of_a_bill_is_read()
        {
            Assert.Equal("2.50", uttp.XDbGetNapojnica(sDesk, "00005002"));
            Assert.Equal("0.00", uttp.XDbGetNapojnica(sDesk, "00005001"));
        }
    }
}
