/*
 * Drives the card-terminal forms end to end. Each test gets a desk value from NewBills, starts a
 * TerminalStandIn for one protocol, launches a form through FormRunner.Main with an action code
 * and a bill string, and waits for a named button. It then checks the status text and the TRUE or
 * FALSE result of clicking, and finally reads what was booked in saldo under that desk value. In
 * these tests the action codes end in R for payment, S for storno, T for total and E for end of
 * day.
 */
using System;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Ixletra.Tests
{
    // Each terminal form as Main starts it, against the card terminal and SQL Server stand-ins.
    public class SerialTerminalTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one.
        /// </summary>
        public SerialTerminalTests()
        {
            FormRunner.KeepClientConfiguration();
        }

        /// <summary>
        /// Runs after each test, even a failed one, so FormRunner can close forms that test left
        /// open.
        /// </summary>
        public void Dispose()
        {
            FormRunner.CloseForms();
        }

        /// <summary>
        /// Keyed by the desk value from NewBills and ordered by mjesto, so later tests can index
        /// rows by position.
        /// </summary>
        static DataTable Saldo(string sDesk)
        {
            return FormRunner.Query("SELECT operater, duguje, sifra_vrste_dokumenta FROM saldo WHERE porezni_broj = '" + sDesk + "' ORDER BY mjesto");
        }

        [Theory]
        [InlineData("ZBLG", "zaba", "ODOBRENO")]
        [InlineData("EBLG", "erste", "ODOBRENO")]
        public void Payment_then_its_storno_are_approved_and_booked(string sTerminal, string sProtocol, string sStatus)
        {
            // The returned value keys every later query: porezni_broj in saldo and sifra_blagajne
            // in glava_dnevnih_racuna.
            string sDesk = FormRunner.NewBills("12.50");
            using (new TerminalStandIn(sProtocol))
            {
                FormRunner form = FormRunner.Main(sTerminal + "R", FormRunner.Bill(sDesk, "00005001", "12.50"));
                form.WaitFor("btnRacun");
                Assert.StartsWith(sStatus, form.Text("txtStatus"));
                Assert.NotEqual("", form.Text("txtPlacenoKartica"));
                // Click returns the form's exit text, and a TRUE prefix means it ended as
                // successful.
                Assert.StartsWith("TRUE", form.Click("btnRacun"));

                // The storno reuses the same bill and amount, and it works only because the
                // payment above came first.
                form = FormRunner.Main(sTerminal + "S", FormRunner.Bill(sDesk, "00005001", "12.50"));
                form.WaitFor("btnRacun");
                Assert.StartsWith(sStatus, form.Text("txtStatus"));
                Assert.StartsWith("TRUE", form.Click("btnRacun"));
            }
            DataTable saldo = Saldo(sDesk);
            // One row for the payment and one for the storno, each with duguje 12.50.
            Assert.Equal(2, saldo.Rows.Count);
            Assert.All(saldo.Rows.Cast<DataRow>(), row => Assert.Equal(12.50m, (decimal)row["duguje"]));
            // The bill header's opis_c must be exactly 18 characters long after the payment.
            Assert.Equal(18, FormRunner.Query("SELECT opis_c FROM glava_dnevnih_racuna WHERE sifra_blagajne = '" + sDesk + "'").Rows[0][0].ToString().Length);
        }

        [Fact]
        public void Payten_payment_and_its_storno_end_by_themselves()
        {
            string sDesk = FormRunner.NewBills("7.00");
            // A separate working directory per desk, because the launcher writes its result file
            // relative to it.
            string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixletra-payten-" + sDesk)).FullName;
            string sLauncher = Path.Combine(FormRunner.Root, "stubs/SerialEvents/bin/Debug/net48/SerialEvents.exe");
            using (new TerminalStandIn("payten"))
            {
                foreach (string sAction in new[] { "PBLGR", "PBLGS" })
                {
                    // No form is driven here: SerialEvents.exe runs under mono with the action and
                    // the quoted bill, and it must end by itself.
                    Process process = Process.Start(new ProcessStartInfo("mono", sLauncher + " " + sAction + " \"" + FormRunner.Bill(sDesk, "00005001", "7.00") + "\"")
                    { UseShellExecute = false, WorkingDirectory = sDir });
                    Assert.True(process.WaitForExit(60000), sAction + " did not end");
                    // On Windows the rooted second path wins and sDir is ignored; elsewhere the
                    // whole backslash string is a single file name inside sDir.
                    Assert.StartsWith("TRUE", File.ReadAllText(Path.Combine(sDir, "C:\\1XSERVIS\\" + sAction + ".POS")));
                }
            }
            DataTable saldo = Saldo(sDesk);
            Assert.Equal(2, saldo.Rows.Count);
            // Rows come in mjesto order, so the first row has kind 01 and the second has kind 10.
            Assert.Equal("01", saldo.Rows[0]["sifra_vrste_dokumenta"]);
            Assert.Equal("10", saldo.Rows[1]["sifra_vrste_dokumenta"]);
            Assert.Equal(7.00m, (decimal)saldo.Rows[1]["duguje"]);
        }

        [Theory]
        [InlineData("ZBLGR", "zaba", "ODBIJENO")]
        [InlineData("EBLGR", "erste", "ODBIJENO")]
        [InlineData("PBLGR", "payten", "ODBIJENO - KARTICA")]
        public void Declined_payment_books_nothing_and_exits_false(string sAction, string sProtocol, string sStatus)
        {
            string sDesk = FormRunner.NewBills("9.99");
            using (new TerminalStandIn(sProtocol, true))
            {
                FormRunner form = FormRunner.Main(sAction, FormRunner.Bill(sDesk, "00005001", "9.99"));
                form.WaitFor("btnPonovi");
                Assert.Contains(sStatus, form.Text("txtStatus"));
                // After a decline the booking button is hidden and the cancel button reads IZLAZ,
                // so the only way out is the FALSE exit.
                Assert.False(form.Visible("btnRacun"));
                Assert.Equal("IZLAZ", form.Text("btnOdustani"));
                Assert.StartsWith("FALSE", form.Click("btnOdustani"));
            }
            Assert.Equal(0, Saldo(sDesk).Rows.Count);
        }

        [Fact]
        public void Storno_of_an_unpaid_bill_is_refused_by_the_form()
        {
            string sDesk = FormRunner.NewBills("5.00");
            using (new TerminalStandIn("zaba"))
            {
                // No payment was made on this bill, so the form refuses the storno as soon as it
                // starts.
                FormRunner form = FormRunner.Main("ZBLGS", FormRunner.Bill(sDesk, "00005001", "5.00"));
                form.WaitFor("btnOdustani");
                Assert.StartsWith("Podaci za storno nisu potpuni", form.Text("txtStatus"));
                Assert.StartsWith("FALSE", form.Click("btnOdustani"));
            }
        }

        [Theory]
        [InlineData("EBLGT", "erste", "TOTAL: \r\nProdano: 0.00")]
        [InlineData("PBLGT", "payten", "TOTAL: \r\nProdaja: 0.00")]
        [InlineData("ZBLGT", "zaba", "PRIČEKAJTE ISPIS TOTALA")]
        [InlineData("ZBLGE", "zaba", "PRIČEKAJTE ISPIS KRAJA DANA")]
        [InlineData("EBLGE", "erste", "TOTAL: \r\nProdano: 0.00")]
        [InlineData("PBLGE", "payten", "TOTAL: \r\nProdaja: 0.00")]
        public void Total_and_end_of_day_reach_the_terminal(string sAction, string sProtocol, string sStatus)
        {
            using (new TerminalStandIn(sProtocol))
            {
                // Total and end of day need only the action code, with no bill string.
                FormRunner form = FormRunner.Main(sAction);
                form.WaitFor("btnPonovi", 30);
                // The expected texts use \r\n and are converted to Environment.NewLine, so the
                // prefix check works on any platform.
                Assert.StartsWith(sStatus.Replace("\r\n", System.Environment.NewLine), form.Text("txtStatus"));
                Assert.StartsWith("FALSE", form.Click("btnOdustani"));
            }
        }
    }
}
