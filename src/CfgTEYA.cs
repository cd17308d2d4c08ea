/*
 * Provides a settings window for a payment terminal link. On load it fills the text boxes from
 * stored settings. It then guides an OAuth device authorization: it shows a QR code and user code
 * and polls for tokens at the interval the server gives. The user picks a store and then a
 * terminal from API lists, and the chosen ids go into read-only boxes. CheckTeyaParams validates
 * the fields and copies them into the static Teya fields, and it runs before both the save and the
 * payment listing. Long waits await a background sleep, so the UI stays responsive while loops
 * poll.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Ixletra.Models;
using Ixletra.OAuth;

namespace Ixletra
{
    public class CfgTEYA : Form
    {
        /// <summary>
        /// Rebuilt on each Get Stores click and bound through a DataView to CmbStores, with
        /// displayMember as the shown text and storeId as the value.
        /// </summary>
        DataTable dtStore;
        /// <summary>
        /// Rebuilt on each Get Terminals click and bound to CmbTerminals. A store change checks it
        /// for rows to decide whether to clear the earlier terminal choice.
        /// </summary>
        DataTable dtTerminal;

        private IContainer components;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private TextBox txtIncoming;
        private GroupBox groupBox3;
        private Button btnCancel;
        private Button btnSaveAll;
        private CheckBox chkActivate;
        private Label label8;
        private Label lblDescription;
        private Button btnTotal;
        private ToolTip toolTip1;
        private TextBox txtPrinterFlag;
        private Label label12;
        private TextBox TxtDeviceCode;
        private Label label9;
        private TextBox TxtClientSecret;
        private Label label7;
        private TextBox TxtClientId;
        private TextBox TxtTokenRefresh;
        private Label label11;
        private TextBox TxtToken;
        private Label label10;
        private PictureBox PicBoxQr;
        private Button BtnRequestCode;
        private Label label13;
        private Label LblUserCode;
        private Label LblInfoUserCode;
        private Label LblLinkInfo;
        private LinkLabel LblLink;
        private Button BtnRefreshToken;
        private Button BtnStores;
        private TextBox TxtTerminal;
        private Label label4;
        private TextBox TxtStoreId;
        private Label label3;
        private ComboBox CmbStores;
        private Button BtnGetTerminals;
        private ComboBox CmbTerminals;
        private GroupBox groupBox4;
        private GroupBox groupBox5;
        private Label label2;
        private TextBox TxtInstanceId;
        private Label label5;
        private TextBox TxtTime;
        private Label label1;
        private TextBox TxtRefund;
        private DateTimePicker DtpStartDate;

        public CfgTEYA()
        {
            InitializeComponent();
            // The user-code and link labels stay hidden until a device verification request
            // succeeds.
            SetLblUserCodeAndLink(false);
        }

        private void CfgTEYA_Load(object sender, EventArgs e)
        {
            SetParamsFromReg();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel makes the same "TRUE" info call as a successful save, so both ways of closing
            // write it.
            uttp.CreateInfoPosFile("TRUE", "TEYA CONFIG FILE ON CANCEL BUTTON");
            this.Close();
        }

        private async void btnTotal_Click(object sender, EventArgs e)
        {
            if (!CheckTeyaParams(out string poruka))
            {
                MessageBox.Show("Nepotpuni Teya parametri. " + poruka);
                return;
            }
            txtIncoming.Clear();
            // Teya.interval holds seconds as text, e.g. "3" becomes 3000 ms between pages.
            // CheckTeyaParams has just copied a validated positive integer from TxtTime into it,
            // so Convert.ToInt32 gets a number here.
            double timeToWait = ConvertSecondsToMilliseconds(Convert.ToInt32(Teya.interval));
            // Both bounds come from the one picker, so the query spans a single calendar day D,
            // from DT00:00:00Z to DT23:59:59Z. The Z suffix labels the picked local date as UTC.
            string startDate = DtpStartDate.Value.ToString("yyyy-MM-dd");
            string endDate = DtpStartDate.Value.ToString("yyyy-MM-dd");
            startDate = string.Format("{0}T00:00:00Z", startDate);
            endDate = string.Format("{0}T23:59:59Z", endDate);

            // Asks for pages of up to 100 SALE transactions in ascending order, starting at offset
            // 0, for the store and terminal in the read-only boxes.
            RequestListOfPaymentModel request = new RequestListOfPaymentModel
            {
                StartDateTime = startDate,
                EndDateTime = endDate,
                Limit = 100,
                Offset = 0,
                Sort = "ASC",
                TransactionType = "SALE",
                StoreId = TxtStoreId.Text,
                TerminalId = TxtTerminal.Text
            };
            RetrieveListOfPaymentModel response;
            // The loop ends on an empty page, on an exception, or on a page whose TotalCount is
            // below the limit. Otherwise it advances the offset and waits the configured interval.
            while (true)
            {
                try
                {
                    response = await ApiRequest.RetrieveListOfPaymentRequest(request);
                    if (response.PaymentRequests.Count == 0)
                        break;
                    SetText(JsonConvert.SerializeObject(response) + "\r\n");
                    SetText("----- Count " + response.Pagination.TotalCount.ToString() + "\r\n");
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message.ToString());
                    utt.TrcLog("ERROR RetrieveListOfPaymentRequest() ", exception.Message.ToString());
                    break;
                }

                // Example: TotalCount 40 with Limit 100 stops after this page, while TotalCount
                // 250 goes on to another request.
                if (response.Pagination.TotalCount < request.Limit)
                    break;

                // The offset grows by the reported TotalCount, e.g. from 0 to 250 when TotalCount
                // is 250.
                request.Offset += response.Pagination.TotalCount;
                await CustomWaitAsync(Convert.ToInt32(timeToWait));
            }
        }

        private void chkActivate_CheckedChanged(object sender, EventArgs e)
        {
            
        }
        private void btnSaveAll_Click(object sender, EventArgs e)
        {
            // On success CheckTeyaParams copies the validated fields into the Teya statics before
            // the save call below. On failure nothing is saved and the form stays open.
            if (!CheckTeyaParams(out string poruka))
            {
                MessageBox.Show("Nepotpuni Teya parametri. " + poruka);
                return;
            }
            poruka = string.Empty;
            // The form closes only after a successful save. A failure shows the returned message
            // and leaves the form open.
            if (!uttp.SaveRegParamsTeya(tprn.szStr2, out poruka))
            {
                MessageBox.Show(poruka);
                return;
            }
            uttp.CreateInfoPosFile("TRUE", "TEYA CONFIG FILE ON SAVE BUTTON");
            this.Close();
        }

        private void SetParamsFromReg()
        {
            string poruka = string.Empty;
            // Even when this reports failure, the text boxes below are still filled from whatever
            // the Teya statics hold at that moment.
            if (!uttp.FillRegParamsTeya(tprn.szStr2, out poruka))
            {
                MessageBox.Show(poruka);
            }
            TxtClientId.Text = Teya.clientId;
            TxtClientSecret.Text = Teya.clientSecret;
            TxtDeviceCode.Text = Teya.deviceCode;
            TxtToken.Text = Teya.accessToken;
            TxtTokenRefresh.Text = Teya.refreshToken;
            TxtStoreId.Text = Teya.storeId;
            TxtTerminal.Text = Teya.terminalId;
            TxtInstanceId.Text = Teya.instanceId;
            txtPrinterFlag.Text = Teya.szPrintFlag;
            TxtRefund.Text = Teya.enableRefund;
            TxtTime.Text = Teya.interval;
        }

        private async void BtnRequestCode_Click(object sender, EventArgs e)
        {
            if (TxtClientId.Text == "" || TxtClientSecret.Text == "")
            {
                MessageBox.Show("Prije pokretanja popunite polje Client ID i Client secret.");
                return;
            }

            txtIncoming.Clear();
            bool ok = true;
            DeviceVerificationModel deviceVerificationModel = new DeviceVerificationModel();
            // Client ID and secret go into the statics first, because GetDeviceVerification takes
            // no arguments.
            Teya.clientId = TxtClientId.Text;
            Teya.clientSecret = TxtClientSecret.Text;
            try
            {
                deviceVerificationModel = await Token.GetDeviceVerification();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message.ToString());
                utt.TrcLog("ERROR GetDeviceVerification()", exception.Message.ToString());
                ok = false;
            }
            if (ok)
            {
                // Disabling the button keeps a second click from starting another polling loop.
                // Only the failure paths below re-enable it.
                BtnRequestCode.Enabled = false;
                SetLblUserCodeAndLink(true);
                PopulateTxtData(deviceVerificationModel);
                // The server's Interval is in seconds, e.g. 5 gives a 5000 ms pause between polls.
                double timeToWait = ConvertSecondsToMilliseconds(deviceVerificationModel.Interval);
                while (true)
                {
                    TokenModel tokenModel;
                    try
                    {
                        // Each poll appends its Error and ErrorDescription to the output box,
                        // including the attempt that finally returns a token.
                        tokenModel = await Token.RequestToken(deviceVerificationModel);
                        SetText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " Error: " + tokenModel.Error + " Error descrption: " + tokenModel.ErrorDescription + "\r\n");
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.ToString());
                        utt.TrcLog("ERROR RequestToken()", exception.Message.ToString());
                        BtnRequestCode.Enabled = true;
                        SetLblUserCodeAndLink(false);
                        PicBoxQr.Image = null;
                        ok = false;
                        break;
                    }
                    // Success means a non-null, non-empty AccessToken. The token boxes are then
                    // filled from Teya.accessToken and Teya.refreshToken, not from tokenModel.
                    if (tokenModel.AccessToken != string.Empty && tokenModel.AccessToken != null)
                    {
                        TxtToken.Text = Teya.accessToken;
                        TxtTokenRefresh.Text = Teya.refreshToken;
                        Teya.deviceCode = deviceVerificationModel.DeviceCode;
                        Teya.interval = deviceVerificationModel.Interval.ToString();
                        // Runs after deviceCode and interval have been set in the statics.
                        uttp.DeviceCodeReg();
                        TxtDeviceCode.Text = deviceVerificationModel.DeviceCode;
                        TxtTime.Text = Teya.interval;
                        SetText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " AccessToken: OK RefreshToken: OK \r\n");
                        ok = true;
                        break;
                    }
                    else
                    {
                        // Only authorization_pending keeps polling. Any other value, including
                        // null, clears the labels and QR image, re-enables the button and ends the
                        // loop.
                        if (tokenModel.Error != "authorization_pending")
                        {
                            BtnRequestCode.Enabled = true;
                            SetLblUserCodeAndLink(false);
                            PicBoxQr.Image = null;
                            ok = false;
                            break;
                        }
                    }
                    await CustomWaitAsync(Convert.ToInt32(timeToWait));
                }
            }
        }

        /// <summary>
        /// Uses the stored Teya.refreshToken, not the text box, and shows the updated statics
        /// afterwards. The button is disabled after one success, but a failure leaves it enabled
        /// for another try.
        /// </summary>
        private async void BtnRefreshToken_Click(object sender, EventArgs e)
        {
            try
            {
                await Token.RefreshToken(Teya.refreshToken);
                TxtToken.Text = Teya.accessToken;
                TxtTokenRefresh.Text = Teya.refreshToken;
                txtIncoming.Clear();
                SetText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " AccessToken: OK RefreshToken: OK \r\n");
                BtnRefreshToken.Enabled = false;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
                utt.TrcLog("ERROR RefreshToken()", exception.Message.ToString());
            }
        }

        private async void BtnStores_Click(object sender, EventArgs e)
        {
            // TxtToken is read-only and is filled only on load, by device verification or by token
            // refresh.
            if (TxtToken.Text == "")
            {
                MessageBox.Show("Prije upita Get Stores morate proći kroz Teya Device verification.\nKliknite na dugme REQUEST CODE i pratite upute."); 
                return;
            }
            txtIncoming.Clear();
            // Rows below are added in this column order. The last column holds the combo's display
            // text.
            dtStore = utt.strToDataTable("storeId=S,name=S,city=S,country=S,address1=S,address2=S,zipcode=S,displayMember=S");
            try
            {
                int cnt = 0;
                StoresModel stores = await ApiRequest.GetStores();
                // A null result or an empty list returns before binding, so the combo keeps its
                // earlier DataView even though dtStore was just replaced.
                if (stores == null || stores.Stores.Count <= 0)
                {
                    MessageBox.Show("Nisu pronađeni dučani za korisnika. Obratite se Teya zastupniku.");
                    return;
                }
                foreach (var store in stores.Stores)
                {
                    cnt += 1;
                    dtStore.Rows.Add(store.Id, store.Name, store.Address.City, store.Address.Country, store.Address.StreetAddressLine1, store.Address.StreetAddressLine2, store.Address.Zipcode,
                        store.Name + ", " + store.Address.Zipcode + " " + store.Address.City + ", " + store.Address.StreetAddressLine1 + ", (" + store.Address.Country + ")");
                    SetText(cnt.ToString() + ". " + "Id: " + store.Id + "  " + store.Name + ", " + store.Address.Zipcode + " " + store.Address.City + ", " + store.Address.StreetAddressLine1 + ", " + store.Address.StreetAddressLine2 + ", (" + store.Address.Country + ")\r\n");
                }
                // Binding raises SelectedIndexChanged, so the first store reaches TxtStoreId
                // without a click.
                ComboBoxInitialize(dtStore, CmbStores, "displayMember", "storeId");
                // Disabled after a successful load. Nothing in this form enables it again.
                BtnStores.Enabled = false;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
                utt.TrcLog("ERROR GetStores()", exception.Message.ToString());
            }
        }

        private async void BtnGetTerminals_Click(object sender, EventArgs e)
        {
            // TxtStoreId is read-only and is set on load or by a choice in CmbStores.
            if(TxtStoreId.Text == "")
            {
                MessageBox.Show("Prije upita Get Terminals morate kliknuti na dugme Get Stores.\nOdaberite poslovnicu u kojoj se nalazi terminal i zatim kliknite na Get Terminals.");
                return;
            }
            dtTerminal = utt.strToDataTable("terminalId=S,terminalName=S,serialNumber=S,displayMember=S");
            try
            {
                txtIncoming.Clear();
                int cnt = 0;
                // The store id is read from the box, not from the combo.
                TerminalsModel terminals = await ApiRequest.GetTerminals(TxtStoreId.Text);
                if(terminals==null || terminals.Terminals.Count <= 0)
                {
                    MessageBox.Show("Nisu pronađeni terminali za odabranu poslovnicu. Obratite se Teya zastupniku.");
                    return;
                }
                foreach (var terminal in terminals.Terminals)
                {
                    cnt += 1;
                    dtTerminal.Rows.Add(terminal.TerminalId, terminal.TerminalName, terminal.SerialNumber, "Id: " + terminal.TerminalId + ", Name: " + terminal.TerminalName + ", S/N: " + terminal.SerialNumber);
                    SetText(cnt.ToString() + ". " + "Id: " + terminal.TerminalId + ", Name: " + terminal.TerminalName + ", S/N: " + terminal.SerialNumber + "\r\n");
                }
                ComboBoxInitialize(dtTerminal, CmbTerminals, "displayMember", "terminalId");
                // Disabled after a successful load. Choosing a store in CmbStores enables it
                // again.
                BtnGetTerminals.Enabled = false;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
                utt.TrcLog("ERROR GetTerminals()", exception.Message.ToString());
            }
        }

        private void PopulateTxtData(DeviceVerificationModel deviceVerificationModel)
        {
            try
            {
                Bitmap bmp;
                // QrCode is split as a data URI, and the text after the first comma is decoded as
                // base64 image data. A value without a comma throws, and the catch below handles
                // it.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(deviceVerificationModel.QrCode.Split(',')[1].ToString())))
                using (Image image = Image.FromStream(ms))
                {
                    // Copying into a new Bitmap lets the stream and source image be disposed. An
                    // image made by Image.FromStream needs its stream to stay open.
                    bmp = new Bitmap(image);
                }
                // The previous QR image is disposed before it is replaced.
                PicBoxQr.Image?.Dispose();
                PicBoxQr.Image = bmp;
            }
            catch
            {
                MessageBox.Show("I can't read the Qr code image. Try to verify the device with the provided link and user code.");
            }
            // The user code and link are set even when the QR image could not be read.
            LblUserCode.Text = deviceVerificationModel.UserCode;
            LblLink.Text = deviceVerificationModel.VerificationUrl;
        }

        private void LblLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Uri uri;
            // Only absolute http or https links are opened. Other text, such as the designer's
            // placeholder, is ignored.
            if (Uri.TryCreate(LblLink.Text, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                System.Diagnostics.Process.Start(LblLink.Text);
        }
        private static async Task CustomWaitAsync(int milliseconds)
        {
            // The sleep runs on a thread-pool thread, so awaiting it from a UI handler keeps the
            // form responsive, and the handler resumes on the UI thread.
            await Task.Run(() => Thread.Sleep(milliseconds));
        }
        private static double ConvertSecondsToMilliseconds(double seconds)
        {
            // Example: 5 seconds gives 5000.0. Callers pass the result through Convert.ToInt32.
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return time.TotalMilliseconds;
        }

        private void CmbStores_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The check returns while nothing is bound, so SelectedValue is never read before a
            // DataView is set.
            if (CmbStores.DataSource == null)
                return;
            TxtStoreId.Text = CmbStores.SelectedValue.ToString();
            BtnGetTerminals.Enabled = true;
            // Changing stores drops an earlier terminal list and choice, so a terminal from
            // another store is not kept.
            if (dtTerminal != null && dtTerminal.Rows.Count > 0)
            {
                CmbTerminals.DataSource = null;
                TxtTerminal.Text = string.Empty;
                txtIncoming.Clear();
            }
        }

        private void CmbTerminals_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns while CmbTerminals is unbound, including right after a store change sets its
            // DataSource to null.
            if (CmbTerminals.DataSource == null)
                return;
            TxtTerminal.Text = CmbTerminals.SelectedValue.ToString();
        }

        private void SetText(string text)
        {
            txtIncoming.Text += text;
            // Appends rather than replaces. Callers clear txtIncoming first when they start a new
            // response.
            ScrollTb.ScrollToBottom(txtIncoming);
        }
        private static void ComboBoxInitialize(DataTable table, ComboBox comboBox, string displayMember, string valueMember)
        {
            // DisplayMember and ValueMember are set before DataSource, so SelectedValue already
            // returns the id column when binding raises SelectedIndexChanged.
            DataView dataView = new DataView(table);
            comboBox.DisplayMember = displayMember;
            comboBox.ValueMember = valueMember;
            comboBox.DataSource = dataView;
        }

        private void SetLblUserCodeAndLink(bool visible)
        {
            LblInfoUserCode.Visible = visible;
            LblUserCode.Visible = visible;
            LblLinkInfo.Visible = visible;
            LblLink.Visible = visible;
        }

        /// <summary>
        /// Checks the fields in a fixed order and reports only the first failure in poruka. Refund
        /// and printer flag must be exactly "0" or "1". The statics are written only when every
        /// check passes, and device code and tokens are checked but never copied.
        /// </summary>
        private bool CheckTeyaParams(out string poruka)
        {
            poruka = "";
            bool ok;
            if (TxtClientId.Text == string.Empty)
            {
                poruka = "Client ID?";
                ok = false;
            }
            else if (TxtClientSecret.Text == string.Empty)
            {
                poruka = "Client secret?";
                ok = false;
            }
            else if (TxtDeviceCode.Text == string.Empty)
            {
                poruka = "Device code?";
                ok = false;
            }
            else if (TxtToken.Text == string.Empty)
            {
                poruka = "Access Token?";
                ok = false;
            }
            else if (TxtTokenRefresh.Text == string.Empty)
            {
                poruka = "Refresh Token?";
                ok = false;
            }
            else if (TxtStoreId.Text == string.Empty)
            {
                poruka = "Store ID?";
                ok = false;
            }
            else if (TxtTerminal.Text == string.Empty)
            {
                poruka = "Terminal?";
                ok = false;
            }
            else if (TxtInstanceId.Text == string.Empty)
            {
                poruka = "Instance ID?";
                ok = false;
            }
            else if (TxtRefund.Text != "0" && TxtRefund.Text != "1")
            {
                poruka = "Enable Refund? Value 1-0";
                ok = false;
            }
            else if (txtPrinterFlag.Text != "0" && txtPrinterFlag.Text != "1")
            {
                poruka = "Printer flag? Value 1-0";
                ok = false;
            }
            else 
            {
                ok = true;
            }
            if (ok)
            {
                int intervalInt = 0;
                // TxtTime has MaxLength 1, so typed values run from 1 to 9. Empty, a letter, "-"
                // or "0" fail, but a longer value set from stored settings can still pass.
                if (!int.TryParse(TxtTime.Text, out intervalInt))
                {
                    poruka = "Time To Flow? Value 1 > 9";
                    ok = false;
                }
                else if (intervalInt <= 0)
                {
                    poruka = "Time To Flow? Value 1 > 9";
                    ok = false;
                }
            }
            if (ok)
            {
                Teya.storeId = TxtStoreId.Text;
                Teya.terminalId = TxtTerminal.Text;
                Teya.szPrintFlag = txtPrinterFlag.Text;
                Teya.clientId= TxtClientId.Text;
                Teya.clientSecret= TxtClientSecret.Text;
                Teya.instanceId = TxtInstanceId.Text;
                Teya.enableRefund= TxtRefund.Text;
                Teya.interval = TxtTime.Text;
           }

            return ok;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout builds the group boxes and wires each handler. chkActivate starts
        /// disabled and hidden, and the device code, token, store and terminal boxes are read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.groupBox1 = new GroupBox();
            this.LblLinkInfo = new Label();
            this.LblLink = new LinkLabel();
            this.LblUserCode = new Label();
            this.LblInfoUserCode = new Label();
            this.PicBoxQr = new PictureBox();
            this.label13 = new Label();
            this.chkActivate = new CheckBox();
            this.BtnRequestCode = new Button();
            this.btnTotal = new Button();
            this.groupBox2 = new GroupBox();
            this.txtIncoming = new TextBox();
            this.groupBox3 = new GroupBox();
            this.label2 = new Label();
            this.TxtInstanceId = new TextBox();
            this.TxtTerminal = new TextBox();
            this.label4 = new Label();
            this.TxtStoreId = new TextBox();
            this.label3 = new Label();
            this.TxtTokenRefresh = new TextBox();
            this.label11 = new Label();
            this.TxtToken = new TextBox();
            this.label10 = new Label();
            this.TxtDeviceCode = new TextBox();
            this.label9 = new Label();
            this.TxtClientSecret = new TextBox();
            this.label7 = new Label();
            this.TxtClientId = new TextBox();
            this.label8 = new Label();
            this.lblDescription = new Label();
            this.btnCancel = new Button();
            this.btnSaveAll = new Button();
            this.txtPrinterFlag = new TextBox();
            this.label12 = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.BtnRefreshToken = new Button();
            this.BtnStores = new Button();
            this.CmbStores = new ComboBox();
            this.BtnGetTerminals = new Button();
            this.CmbTerminals = new ComboBox();
            this.groupBox4 = new GroupBox();
            this.groupBox5 = new GroupBox();
            this.DtpStartDate = new DateTimePicker();
            this.label5 = new Label();
            this.TxtTime = new TextBox();
            this.label1 = new Label();
            this.TxtRefund = new TextBox();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.PicBoxQr)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = SystemColors.InactiveBorder;
            this.groupBox1.Controls.Add(this.LblLinkInfo);
            this.groupBox1.Controls.Add(this.LblLink);
            this.groupBox1.Controls.Add(this.LblUserCode);
            this.groupBox1.Controls.Add(this.LblInfoUserCode);
            this.groupBox1.Controls.Add(this.PicBoxQr);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.chkActivate);
            this.groupBox1.Location = new Point(325, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(345, 265);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "TEYA POS Device verification";
            // 
            // LblLinkInfo
            // 
            this.LblLinkInfo.AutoSize = true;
            this.LblLinkInfo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.LblLinkInfo.Location = new Point(40, 221);
            this.LblLinkInfo.Name = "LblLinkInfo";
            this.LblLinkInfo.Size = new Size(35, 13);
            this.LblLinkInfo.TabIndex = 55;
            this.LblLinkInfo.Text = "Link:";
            // 
            // LblLink
            // 
            this.LblLink.AutoSize = true;
            this.LblLink.Location = new Point(73, 221);
            this.LblLink.Name = "LblLink";
            this.LblLink.Size = new Size(55, 13);
            this.LblLink.TabIndex = 54;
            this.LblLink.TabStop = true;
            this.LblLink.Text = "linkLabel1";
            this.LblLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LblLink_LinkClicked);
            // 
            // LblUserCode
            // 
            this.LblUserCode.AutoSize = true;
            this.LblUserCode.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.LblUserCode.Location = new Point(248, 200);
            this.LblUserCode.Name = "LblUserCode";
            this.LblUserCode.Size = new Size(55, 15);
            this.LblUserCode.TabIndex = 53;
            this.LblUserCode.Text = "AAAAAA";
            // 
            // LblInfoUserCode
            // 
            this.LblInfoUserCode.AutoSize = true;
            this.LblInfoUserCode.Location = new Point(6, 201);
            this.LblInfoUserCode.Name = "LblInfoUserCode";
            this.LblInfoUserCode.Size = new Size(244, 13);
            this.LblInfoUserCode.TabIndex = 52;
            this.LblInfoUserCode.Text = "Scan Qr code or visti the link and enter user code:";
            // 
            // PicBoxQr
            // 
            this.PicBoxQr.BorderStyle = BorderStyle.FixedSingle;
            this.PicBoxQr.Location = new Point(106, 68);
            this.PicBoxQr.Name = "PicBoxQr";
            this.PicBoxQr.Size = new Size(115, 115);
            this.PicBoxQr.SizeMode = PictureBoxSizeMode.StretchImage;
            this.PicBoxQr.TabIndex = 51;
            this.PicBoxQr.TabStop = false;
            // 
            // label13
            // 
            this.label13.BackColor = SystemColors.InactiveBorder;
            this.label13.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label13.ForeColor = Color.OrangeRed;
            this.label13.Location = new Point(18, 18);
            this.label13.Name = "label13";
            this.label13.Size = new Size(300, 41);
            this.label13.TabIndex = 36;
            this.label13.Text = "LIFETIME OF QRCODE AND LINK IS FIVE MINUTES!";
            this.label13.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // chkActivate
            // 
            this.chkActivate.AutoSize = true;
            this.chkActivate.Enabled = false;
            this.chkActivate.Location = new Point(238, 232);
            this.chkActivate.Name = "chkActivate";
            this.chkActivate.Size = new Size(100, 17);
            this.chkActivate.TabIndex = 29;
            this.chkActivate.Text = "Activate device";
            this.chkActivate.UseVisualStyleBackColor = true;
            this.chkActivate.Visible = false;
            this.chkActivate.CheckedChanged += new EventHandler(this.chkActivate_CheckedChanged);
            // 
            // BtnRequestCode
            // 
            this.BtnRequestCode.Location = new Point(226, 11);
            this.BtnRequestCode.Name = "BtnRequestCode";
            this.BtnRequestCode.Size = new Size(72, 34);
            this.BtnRequestCode.TabIndex = 50;
            this.BtnRequestCode.Text = "REQUEST CODE";
            this.BtnRequestCode.UseVisualStyleBackColor = true;
            this.BtnRequestCode.Click += new EventHandler(this.BtnRequestCode_Click);
            // 
            // btnTotal
            // 
            this.btnTotal.Location = new Point(116, 16);
            this.btnTotal.Name = "btnTotal";
            this.btnTotal.Size = new Size(101, 22);
            this.btnTotal.TabIndex = 32;
            this.btnTotal.Text = "Total";
            this.btnTotal.UseVisualStyleBackColor = true;
            this.btnTotal.Click += new EventHandler(this.btnTotal_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = SystemColors.InactiveBorder;
            this.groupBox2.Controls.Add(this.txtIncoming);
            this.groupBox2.Location = new Point(12, 371);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(658, 106);
            this.groupBox2.TabIndex = 28;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Incaming response from TEYA API";
            // 
            // txtIncoming
            // 
            this.txtIncoming.Location = new Point(6, 19);
            this.txtIncoming.Multiline = true;
            this.txtIncoming.Name = "txtIncoming";
            this.txtIncoming.ScrollBars = ScrollBars.Both;
            this.txtIncoming.Size = new Size(646, 78);
            this.txtIncoming.TabIndex = 2;
            // 
            // groupBox3
            // 
            this.groupBox3.BackColor = SystemColors.InactiveBorder;
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.TxtInstanceId);
            this.groupBox3.Controls.Add(this.TxtTerminal);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.TxtStoreId);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.TxtTokenRefresh);
            this.groupBox3.Controls.Add(this.BtnRequestCode);
            this.groupBox3.Controls.Add(this.label11);
            this.groupBox3.Controls.Add(this.TxtToken);
            this.groupBox3.Controls.Add(this.label10);
            this.groupBox3.Controls.Add(this.TxtDeviceCode);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.TxtClientSecret);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.TxtClientId);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.lblDescription);
            this.groupBox3.Location = new Point(11, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(307, 265);
            this.groupBox3.TabIndex = 32;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Set TEYA POS device activ";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(20, 237);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 13);
            this.label2.TabIndex = 62;
            this.label2.Text = "Instance ID:";
            // 
            // TxtInstanceId
            // 
            this.TxtInstanceId.Location = new Point(88, 233);
            this.TxtInstanceId.Name = "TxtInstanceId";
            this.TxtInstanceId.Size = new Size(210, 20);
            this.TxtInstanceId.TabIndex = 61;
            // 
            // TxtTerminal
            // 
            this.TxtTerminal.Location = new Point(88, 207);
            this.TxtTerminal.Name = "TxtTerminal";
            this.TxtTerminal.ReadOnly = true;
            this.TxtTerminal.Size = new Size(210, 20);
            this.TxtTerminal.TabIndex = 59;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(35, 210);
            this.label4.Name = "label4";
            this.label4.Size = new Size(50, 13);
            this.label4.TabIndex = 58;
            this.label4.Text = "Terminal:";
            // 
            // TxtStoreId
            // 
            this.TxtStoreId.Location = new Point(88, 181);
            this.TxtStoreId.Name = "TxtStoreId";
            this.TxtStoreId.ReadOnly = true;
            this.TxtStoreId.Size = new Size(210, 20);
            this.TxtStoreId.TabIndex = 57;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(35, 184);
            this.label3.Name = "label3";
            this.label3.Size = new Size(49, 13);
            this.label3.TabIndex = 56;
            this.label3.Text = "Store ID:";
            // 
            // TxtTokenRefresh
            // 
            this.TxtTokenRefresh.Location = new Point(88, 155);
            this.TxtTokenRefresh.Name = "TxtTokenRefresh";
            this.TxtTokenRefresh.PasswordChar = '*';
            this.TxtTokenRefresh.ReadOnly = true;
            this.TxtTokenRefresh.Size = new Size(210, 20);
            this.TxtTokenRefresh.TabIndex = 55;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(7, 158);
            this.label11.Name = "label11";
            this.label11.Size = new Size(77, 13);
            this.label11.TabIndex = 54;
            this.label11.Text = "Refresh token:";
            // 
            // TxtToken
            // 
            this.TxtToken.Location = new Point(88, 129);
            this.TxtToken.Name = "TxtToken";
            this.TxtToken.PasswordChar = '*';
            this.TxtToken.ReadOnly = true;
            this.TxtToken.Size = new Size(210, 20);
            this.TxtToken.TabIndex = 53;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(7, 132);
            this.label10.Name = "label10";
            this.label10.Size = new Size(75, 13);
            this.label10.TabIndex = 52;
            this.label10.Text = "Access token:";
            // 
            // TxtDeviceCode
            // 
            this.TxtDeviceCode.Location = new Point(88, 103);
            this.TxtDeviceCode.Name = "TxtDeviceCode";
            this.TxtDeviceCode.ReadOnly = true;
            this.TxtDeviceCode.Size = new Size(210, 20);
            this.TxtDeviceCode.TabIndex = 51;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(12, 106);
            this.label9.Name = "label9";
            this.label9.Size = new Size(71, 13);
            this.label9.TabIndex = 50;
            this.label9.Text = "Device code:";
            // 
            // TxtClientSecret
            // 
            this.TxtClientSecret.Location = new Point(88, 77);
            this.TxtClientSecret.Name = "TxtClientSecret";
            this.TxtClientSecret.PasswordChar = '*';
            this.TxtClientSecret.Size = new Size(210, 20);
            this.TxtClientSecret.TabIndex = 49;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(12, 80);
            this.label7.Name = "label7";
            this.label7.Size = new Size(70, 13);
            this.label7.TabIndex = 48;
            this.label7.Text = "Client Secret:";
            // 
            // TxtClientId
            // 
            this.TxtClientId.Location = new Point(88, 51);
            this.TxtClientId.Name = "TxtClientId";
            this.TxtClientId.PasswordChar = '*';
            this.TxtClientId.Size = new Size(210, 20);
            this.TxtClientId.TabIndex = 47;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(32, 54);
            this.label8.Name = "label8";
            this.label8.Size = new Size(50, 13);
            this.label8.TabIndex = 27;
            this.label8.Text = "Client ID:";
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblDescription.Location = new Point(10, 30);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(167, 15);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "TEYA POS DEVICE OAuth";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(476, 13);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(72, 45);
            this.btnCancel.TabIndex = 30;
            this.btnCancel.Text = "Cancel changes";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnSaveAll
            // 
            this.btnSaveAll.Location = new Point(554, 13);
            this.btnSaveAll.Name = "btnSaveAll";
            this.btnSaveAll.Size = new Size(72, 45);
            this.btnSaveAll.TabIndex = 27;
            this.btnSaveAll.Text = "Save All params";
            this.btnSaveAll.UseVisualStyleBackColor = true;
            this.btnSaveAll.Click += new EventHandler(this.btnSaveAll_Click);
            // 
            // txtPrinterFlag
            // 
            this.txtPrinterFlag.Location = new Point(250, 38);
            this.txtPrinterFlag.MaxLength = 1;
            this.txtPrinterFlag.Name = "txtPrinterFlag";
            this.txtPrinterFlag.Size = new Size(25, 20);
            this.txtPrinterFlag.TabIndex = 46;
            this.txtPrinterFlag.TextAlign = HorizontalAlignment.Center;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(279, 41);
            this.label12.Name = "label12";
            this.label12.Size = new Size(60, 13);
            this.label12.TabIndex = 45;
            this.label12.Text = "Printer flag:";
            // 
            // BtnRefreshToken
            // 
            this.BtnRefreshToken.Location = new Point(6, 16);
            this.BtnRefreshToken.Name = "BtnRefreshToken";
            this.BtnRefreshToken.Size = new Size(104, 44);
            this.BtnRefreshToken.TabIndex = 34;
            this.BtnRefreshToken.Text = "Token Refresh TEST";
            this.BtnRefreshToken.UseVisualStyleBackColor = true;
            this.BtnRefreshToken.Click += new EventHandler(this.BtnRefreshToken_Click);
            // 
            // BtnStores
            // 
            this.BtnStores.Location = new Point(7, 20);
            this.BtnStores.Name = "BtnStores";
            this.BtnStores.Size = new Size(84, 25);
            this.BtnStores.TabIndex = 35;
            this.BtnStores.Text = "Get Stores";
            this.BtnStores.UseVisualStyleBackColor = true;
            this.BtnStores.Click += new EventHandler(this.BtnStores_Click);
            // 
            // CmbStores
            // 
            this.CmbStores.FormattingEnabled = true;
            this.CmbStores.Location = new Point(97, 22);
            this.CmbStores.Name = "CmbStores";
            this.CmbStores.Size = new Size(555, 21);
            this.CmbStores.TabIndex = 36;
            this.CmbStores.SelectedIndexChanged += new EventHandler(this.CmbStores_SelectedIndexChanged);
            // 
            // BtnGetTerminals
            // 
            this.BtnGetTerminals.Location = new Point(7, 51);
            this.BtnGetTerminals.Name = "BtnGetTerminals";
            this.BtnGetTerminals.Size = new Size(84, 25);
            this.BtnGetTerminals.TabIndex = 37;
            this.BtnGetTerminals.Text = "Get Terminals";
            this.BtnGetTerminals.UseVisualStyleBackColor = true;
            this.BtnGetTerminals.Click += new EventHandler(this.BtnGetTerminals_Click);
            // 
            // CmbTerminals
            // 
            this.CmbTerminals.FormattingEnabled = true;
            this.CmbTerminals.Location = new Point(98, 53);
            this.CmbTerminals.Name = "CmbTerminals";
            this.CmbTerminals.Size = new Size(554, 21);
            this.CmbTerminals.TabIndex = 38;
            this.CmbTerminals.SelectedIndexChanged += new EventHandler(this.CmbTerminals_SelectedIndexChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.BackColor = SystemColors.InactiveBorder;
            this.groupBox4.Controls.Add(this.CmbStores);
            this.groupBox4.Controls.Add(this.CmbTerminals);
            this.groupBox4.Controls.Add(this.BtnStores);
            this.groupBox4.Controls.Add(this.BtnGetTerminals);
            this.groupBox4.Location = new Point(11, 283);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(658, 82);
            this.groupBox4.TabIndex = 29;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Set place of cost for TEYA pos device";
            // 
            // groupBox5
            // 
            this.groupBox5.BackColor = SystemColors.InactiveBorder;
            this.groupBox5.Controls.Add(this.DtpStartDate);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.TxtTime);
            this.groupBox5.Controls.Add(this.label1);
            this.groupBox5.Controls.Add(this.TxtRefund);
            this.groupBox5.Controls.Add(this.BtnRefreshToken);
            this.groupBox5.Controls.Add(this.btnTotal);
            this.groupBox5.Controls.Add(this.btnCancel);
            this.groupBox5.Controls.Add(this.btnSaveAll);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.txtPrinterFlag);
            this.groupBox5.Location = new Point(12, 483);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new Size(658, 64);
            this.groupBox5.TabIndex = 29;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Accepting configurations TEYA pos device";
            // 
            // DtpStartDate
            // 
            this.DtpStartDate.Format = DateTimePickerFormat.Short;
            this.DtpStartDate.Location = new Point(117, 40);
            this.DtpStartDate.Name = "DtpStartDate";
            this.DtpStartDate.Size = new Size(100, 20);
            this.DtpStartDate.TabIndex = 51;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(385, 16);
            this.label5.Name = "label5";
            this.label5.Size = new Size(67, 13);
            this.label5.TabIndex = 49;
            this.label5.Text = "Time to Flow";
            // 
            // TxtTime
            // 
            this.TxtTime.Location = new Point(356, 13);
            this.TxtTime.MaxLength = 1;
            this.TxtTime.Name = "TxtTime";
            this.TxtTime.Size = new Size(25, 20);
            this.TxtTime.TabIndex = 50;
            this.TxtTime.TextAlign = HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(279, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(73, 13);
            this.label1.TabIndex = 47;
            this.label1.Text = "Enable refund";
            // 
            // TxtRefund
            // 
            this.TxtRefund.Location = new Point(250, 13);
            this.TxtRefund.MaxLength = 1;
            this.TxtRefund.Name = "TxtRefund";
            this.TxtRefund.Size = new Size(25, 20);
            this.TxtRefund.TabIndex = 48;
            this.TxtRefund.TextAlign = HorizontalAlignment.Center;
            // 
            // CfgTEYA
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.AliceBlue;
            this.ClientSize = new Size(681, 556);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "CfgTEYA";
            this.Text = "TEYA POS terminal API  (PosLink 7.05.2024 ver. F.0.0.1)";
            this.Load += new EventHandler(this.CfgTEYA_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)(this.PicBoxQr)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
