using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ixletra.Models;
using Ixletra.OAuth;
using Microsoft.Win32;
using Xunit;

namespace Ixletra.Tests
{
    // The Teya forms as Main starts them, against the Teya API and SQL Server stand-ins.
    public class TeyaTests : IDisposable
    {
        const string Api = "http://127.0.0.1:5180";
        const string StoreId = "7f3c1a52-0002-4a6e-9d1e-5a1b2c3d4e02", TerminalId = "c0a8e1f2-0201-4b7a-8c9d-1e2f3a4b5c03";

        public TeyaTests()
        {
            FormRunner.KeepClientConfiguration();
        }

        public void Dispose()
        {
            FormRunner.CloseForms();
        }

        // Device flow through the program's own Token calls, then the settings the configuration screen saves.
        static void Configure(string sEnableRefund)
        {
            Run(() => ConfigureAsync(sEnableRefund));
        }

        /// <summary>
        /// Task.Run moves the async work onto the thread pool before blocking, so no
        /// synchronization context can deadlock. GetResult rethrows the original exception rather
        /// than an AggregateException.
        /// </summary>
        static T Run<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }

        static void Run(Func<Task> call)
        {
            Task.Run(call).GetAwaiter().GetResult();
        }

        static async Task ConfigureAsync(string sEnableRefund)
        {
            // The registry is written first so that the FillRegParamsTeya call below loads these
            // URLs before the credentials are overridden.
            FormRunner.SetRegistry("szTeyaApiUrl", Api, "szTeyaIdUrl", Api);
            tprn.szText2 = "";
            uttp.FillRegParamsTeya("", out _);
            Teya.clientId = "ixletra-demo";
            Teya.clientSecret = "demo-secret";
            // Fetching VerificationUriComplete stands in for the user approving the device, and
            // only after that can RequestToken succeed.
            DeviceVerificationModel device = await Token.GetDeviceVerification();
            await new HttpClient().GetStringAsync(device.VerificationUriComplete);
            await Token.RequestToken(device);
            Teya.deviceCode = device.DeviceCode;
            Teya.storeId = StoreId;
            Teya.terminalId = TerminalId;
            Teya.instanceId = "RIPOS_1";
            Teya.interval = "1";
            Teya.szPrintFlag = "0";
            // This is the per-test switch: "1" lets TBLGS refund, while "0" makes it refuse.
            Teya.enableRefund = sEnableRefund;
            Assert.True(uttp.SaveRegParamsTeya("", out _));
        }

        static DataTable Saldo(string sDesk)
        {
            return FormRunner.Query("SELECT duguje, potrazuje, sifra_vrste_dokumenta, gateway_payment_id FROM saldo WHERE porezni_broj = '" + sDesk + "'");
        }

        [Fact]
        public void Configuration_verifies_the_device_picks_store_and_terminal_and_saves()
        {
            // Empty store and terminal ids make the form start unconfigured, so the later asserts
            // can only pass through its pickers.
            FormRunner.SetRegistry("szTeyaApiUrl", Api, "szTeyaIdUrl", Api, "szTeyaStoreId", "", "szTeyaTerminalId", "");
            FormRunner form = FormRunner.Main("TBLGC");
            form.Set("TxtClientId", "ixletra-demo");
            form.Set("TxtClientSecret", "demo-secret");
            form.Press("BtnRequestCode");
            // The code request finishes after Press returns, so the test polls the live form until
            // the link appears.
            form.WaitUntil(f => f.Controls.Find("LblLink", true)[0].Text.StartsWith("http"));
            Assert.True(form.Visible("LblUserCode"));
            // Opening the link with the user code plays the user approving; the form then gets the
            // token on its own, and TxtToken filling up shows it.
            string sLink = form.Text("LblLink") + "?user_code=" + form.Text("LblUserCode");
            Run(() => new HttpClient().GetStringAsync(sLink));
            form.WaitUntil(f => f.Controls.Find("TxtToken", true)[0].Text != "");
            Assert.NotEqual("", form.Text("TxtDeviceCode"));

            form.Press("BtnStores");
            form.WaitUntil(f => ((ComboBox)f.Controls.Find("CmbStores", true)[0]).Items.Count == 2);
            // Selecting index 1 is the step that fills TxtStoreId with StoreId.
            form.Read(f => ((ComboBox)f.Controls.Find("CmbStores", true)[0]).SelectedIndex = 1);
            Assert.Equal(StoreId, form.Text("TxtStoreId"));
            form.Press("BtnGetTerminals");
            form.WaitUntil(f => ((ComboBox)f.Controls.Find("CmbTerminals", true)[0]).Items.Count == 1);
            form.Read(f => ((ComboBox)f.Controls.Find("CmbTerminals", true)[0]).SelectedIndex = 0);
            Assert.Equal(TerminalId, form.Text("TxtTerminal"));
            Assert.Contains("S/N: TY24000201", form.Text("txtIncoming"));

            form.Set("TxtInstanceId", "RIPOS_7");
            form.Set("TxtRefund", "1");
            form.Set("txtPrinterFlag", "0");
            form.Set("TxtTime", "1");
            string sToken = form.Text("TxtToken");
            Assert.StartsWith("TRUE", form.Click("btnSaveAll"));

            // Reloads the saved settings into Teya, so the asserts check what btnSaveAll persisted
            // and not what the form left in memory.
            uttp.FillRegParamsTeya("", out _);
            Assert.Equal(StoreId, Teya.storeId);
            Assert.Equal(TerminalId, Teya.terminalId);
            Assert.Equal("RIPOS_7", Teya.instanceId);
            Assert.Equal("1", Teya.enableRefund);
            Assert.Equal(sToken, Teya.accessToken);
            Assert.Equal("ixletra-demo", Teya.clientId);
        }

        [Fact]
        public void Save_all_refuses_a_wrong_field_and_keeps_the_settings()
        {
            Configure("0");
            FormRunner form = FormRunner.Main("TBLGC");
            Assert.Equal(StoreId, form.Text("TxtStoreId"));
            // An out-of-range refund value, so the save should show a message box and leave the
            // form open.
            form.Set("TxtRefund", "2");
            form.Press("btnSaveAll");
            Form message = FormRunner.WaitForm(f => f.GetType().Name == "MessageBoxForm");
            Assert.True(form.Visible("btnSaveAll"));
            form.CloseDialog(message);
            Assert.StartsWith("TRUE", form.Click("btnCancel"));
            uttp.FillRegParamsTeya("", out _);
            // Still the "0" written by Configure, which shows the refused save wrote nothing.
            Assert.Equal("0", Teya.enableRefund);
        }

        [Fact]
        public void Token_refresh_and_total_of_the_day()
        {
            Configure("0");
            // A sale of amount 4321 created directly through ApiRequest, so the day's total below
            // must list its id and that amount.
            RequestPaymentResponseModel payment = Run(() => ApiRequest.CreatePaymentRequest(
                "{\"store_id\":\"" + StoreId + "\",\"terminal_id\":\"" + TerminalId + "\",\"requested_amount\":{\"amount\":4321,\"currency\":\"EUR\"},\"transaction_type\":\"SALE\"}"));
            FormRunner form = FormRunner.Main("TBLGC");
            string sToken = form.Text("TxtToken");
            form.Press("BtnRefreshToken");
            form.WaitUntil(f => f.Controls.Find("txtIncoming", true)[0].Text.Contains("AccessToken: OK"));
            // A refreshed token must differ from the one the form opened with.
            Assert.NotEqual(sToken, form.Text("TxtToken"));

            form.Press("btnTotal");
            form.WaitUntil(f => f.Controls.Find("txtIncoming", true)[0].Text.Contains("----- Count"));
            Assert.Contains(payment.PaymentRequestId, form.Text("txtIncoming"));
            Assert.Contains("\"amount\":4321", form.Text("txtIncoming"));
            Assert.StartsWith("TRUE", form.Click("btnCancel"));
        }

        [Fact]
        public void Expired_token_is_refreshed_and_the_call_retried()
        {
            Configure("0");
            // Forces the stale-token path: the call must refresh the token and retry instead of
            // failing.
            Teya.accessToken = "expired-token";
            RetrieveListOfPaymentModel list = Run(() => ApiRequest.RetrieveListOfPaymentRequest(new RequestListOfPaymentModel
            {
                StartDateTime = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ssZ"), EndDateTime = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                Limit = 10, Sort = "ASC", TransactionType = "SALE", StoreId = StoreId, TerminalId = TerminalId
            }));
            Assert.NotNull(list.Pagination);
            Assert.NotEqual("expired-token", Teya.accessToken);
            uttp.FillRegParamsTeya("", out _);
            // The refreshed token also replaced the expired one in the registry, not only in
            // memory.
            Assert.NotEqual("expired-token", Teya.accessToken);
        }

        [Fact]
        public void Payment_with_tip_then_its_refund()
        {
            Configure("1");
            string sDesk = FormRunner.NewBills("20.00");
            // A dbl_d of 2.50 on the bill header shows up as a tip: the booking then has duguje
            // 20.00 + 2.50 = 22.50 and potrazuje 2.50.
            FormRunner.Query("UPDATE glava_dnevnih_racuna SET dbl_d = 2.50 WHERE sifra_blagajne = '" + sDesk + "'");
            FormRunner form = FormRunner.Main("TBLGR", FormRunner.Bill(sDesk, "00005001", "20.00"));
            // No button is clicked; the payment form must end by itself within the 30 passed to
            // Result.
            Assert.StartsWith("TRUE", form.Result(30));
            DataTable saldo = Saldo(sDesk);
            Assert.Equal(22.50m, (decimal)saldo.Rows[0]["duguje"]);
            Assert.Equal(2.50m, (decimal)saldo.Rows[0]["potrazuje"]);
            Assert.StartsWith("gw_", saldo.Rows[0]["gateway_payment_id"].ToString());

            // Needs the "1" passed to Configure above; the refund then turns row 0 into document
            // kind 05.
            form = FormRunner.Main("TBLGS", FormRunner.Bill(sDesk, "00005001", "20.00"));
            Assert.StartsWith("TRUE", form.Result(30));
            Assert.Equal("05", Saldo(sDesk).Rows[0]["sifra_vrste_dokumenta"]);
        }

        [Fact]
        public void Refund_is_refused_when_refunds_are_disabled()
        {
            Configure("0");
            // The bill was never paid, and refunds are disabled by Configure("0"), which produces
            // the status asserted below.
            FormRunner form = FormRunner.Main("TBLGS", FormRunner.Bill(FormRunner.NewBills("5.00"), "00005001", "5.00"));
            form.WaitFor("btnPonovi");
            Assert.Equal("STORNO TRANSAKCIJE JE ISKLJUČENO U KONFIGURACIJAMA!", form.Text("txtStatus"));
            Assert.StartsWith("FALSE", form.Click("btnOdustani"));
        }

        [Fact]
        public void Running_payment_is_cancelled()
        {
            Configure("0");
            string sDesk = FormRunner.NewBills("8.00");
            FormRunner form = FormRunner.Main("TBLGR", FormRunner.Bill(sDesk, "00005001", "8.00"));
            // Pressed while the payment is still running, so the form ends at btnPonovi with the
            // cancellation status and nothing is booked.
            form.Press("BtnPrekiniTransakciju");
            form.WaitFor("btnPonovi", 30);
            Assert.Equal("ODBIJENO: CANCELLED_BY_EPOS", form.Text("txtStatus"));
            Assert.StartsWith("FALSE", form.Click("btnOdustani"));
            Assert.Equal(0, Saldo(sDesk).Rows.Count);
        }
    }
}
