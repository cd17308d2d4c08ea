/*
 * Drives one payment or refund against a card terminal through the `OAuth.ApiRequest` calls, then
 * reports the outcome by writing an info file through `uttp.CreateInfoPosFile` and closing the
 * form. On load the character at index 4 of `tprn.szText0` picks the flow: 'R' builds a payment
 * request and polls its status until a final one arrives, and 'S' sends a refund and reads its
 * status from the single reply. The request text, the cancel flag and the CANCELLING stopwatch are
 * fields shared by the load handler, the retry button and the polling loop. `PotvrdiRacun` writes
 * "TRUE" and closes, `btnOdustani_Click` writes "FALSE" and closes, and only the first
 * `PotvrdiRacun` call takes effect.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;

using Ixletra.Models;

namespace Ixletra
{
    public partial class PosTEYA : Form
    {
        /// <summary>
        /// Set to 1 or 2 after a payment or refund request returns true; the retry button only
        /// writes it to the log.
        /// </summary>
        private int iModel = 0;
        private string poruka;
        private string InputData = string.Empty;
        /// <summary>
        /// Raised by the cancel button and read by the polling loop, which sends one cancel request
        /// for it and clears it again inside `CancelPaymentRequest`.
        /// </summary>
        private bool prekiniTransakciju = false;

        string sZahtjev = "";
        string sOdgovor = "";

        /// <summary>
        /// Times how long the payment has stayed in CANCELLING; the loop gives up after 12000 ms in
        /// that state.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        public PosTEYA()
        {
            InitializeComponent();
        }

        private async void PosTEYA_Load(object sender, EventArgs e)
        {
            poruka = string.Empty;
            bool ok = true;

            // The settings load has to succeed before any request is sent; on failure its message
            // is shown and the flow ends with only the exit and retry buttons visible.
            if (!uttp.FillRegParamsTeya(tprn.szStr2, out poruka))
            {
                MessageBox.Show(poruka);
                ok = false;
            }

            // Both values are 14-digit numbers in yyyyMMddHHmmss form, so comparing them as longs
            // follows time order; the token is refreshed when the stored refresh time is not later
            // than now.
            long byLast = Convert.ToInt64(Teya.lastRefresh);
            long nowLong = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss"));
            if (byLast <= nowLong)
            {
                // Runs even when the settings load failed, because `ok` is only checked after
                // this.
                await RefreshToken();
            }

            if (ok)
            {
                // The mode comes from the fifth character of `tprn.szText0`; a string shorter than
                // five characters throws here.
                if (tprn.szText0[4] == 'R')
                {
                    txtSifNpBlag.Text = cecr.szNpSif;
                    this.Text = "KNJIŽENJE RAČUNA (TEYA POS UREĐAJ)";
                    // Hides all buttons, shows the wait cursor and a blue instruction while the
                    // request and polling run.
                    ShowModel(1);
                    // Returns only when polling ends: after a SUCCESSFUL status the form has
                    // already been closed through `PotvrdiRacun`.
                    if (await SendRacunRequest())
                    {
                        iModel = 1;
                    }
                    else
                    {
                        // On failure the exit and retry buttons come back and the error text in
                        // `poruka` is shown in red.
                        ShowModel(0);
                        ShowStatusMsg(poruka, 1);
                    }
                }
                else if (tprn.szText0[4] == 'S')
                {
                    txtSifNpBlag.Text = "STORNO";
                    this.Text = "STORNO TRANSAKCIJE (TEYA POS UREĐAJ)";
                    ShowModel(2);

                    //======= SEND STORNO REQUEST
                    if (await SendStornoRequest())
                    {
                        iModel = 2;
                    }
                    else
                    {
                        ShowModel(0);
                        ShowStatusMsg(poruka, 1);
                    }
                }
                else
                {
                    // Any character other than 'R' or 'S' sends nothing, leaves just the exit and
                    // retry buttons and logs the whole `tprn.szText0`.
                    ShowModel(0);
                    this.Text = "ERROR - NE POSTOJEĆI POSTUPAK ZA POS UREĐAJ";
                    utt.TrcLog("Error Tprninport -> arg[1] = " + tprn.szText0, " (TBLGR) Last letter can be  R,S,T,E,C  -> R=Račun, S=Storno računa, T=Total, E=END DAY, C = CONFIGURACIJE");
                    ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
                }
            }
            else
            {
                ShowModel(0);
            }
        }

        /// <summary>
        /// Refresh tokena
        /// </summary>
        /// <returns>true</returns>
        private async Task<bool> RefreshToken()
        {
            // Exceptions are only logged, so a failed refresh does not stop the load; both paths
            // return true.
            try
            {
                await Ixletra.OAuth.Token.RefreshToken(Teya.refreshToken);
            }
            catch (Exception e)
            {
                utt.TrcLog("ERROR RefreshToken()", e.Message.ToString());
                return true;
            }
            return true;
        }

        /// <summary>
        /// Maps a screen state to a set of visible buttons and a status line; the `iModel`
        /// parameter hides the field of the same name, so assignments to it here change only the
        /// local copy.
        /// </summary>
        private void ShowModel(int iModel)
        {
            Cursor.Current = Cursors.Default;
            //---- TIP= 0 sve je off
            if (iModel == 0)
            {
                // State 0 leaves the exit and retry buttons visible so the operator can close the
                // form or start over.
                SetVisibleButtons(2);
            }
            else if (iModel == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                iModel = 10;

                ShowStatusMsg("PRATITE UPUTE NA TEYA POS TERMINALU !", 2);
            }
            else if (iModel == 10)
            {
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE TRANSAKCIJE NA POS UREĐAJU !", 2);
            }
            else if (iModel == 2)
            {
                // Refund state: buttons hidden and the wait cursor shown while the single refund
                // call is pending.
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                iModel = 20;
                ShowStatusMsg("PRIČEKAJTE ODGOVOR TEYA POS TERMINALA (API) !", 2);
            }
            else if (iModel == 20)
            {
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE STORNA TRANSAKCIJE NA POS UREĐAJU !", 2);
            }
        }

        /// <summary>
        /// Button ponovi
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnPonovi_Click(object sender, EventArgs e)
        {
            // Repeats the load flow for the same mode; `poruka` is cleared first so an old error
            // is not shown again.
            poruka = "";
            if (tprn.szText0[4] == 'R')
            {
                ShowModel(1);
                if (await SendRacunRequest())
                {
                    iModel = 1;
                }
                else
                {
                    ShowModel(0);
                    ShowStatusMsg(poruka, 1);
                }
            }
            else if (tprn.szText0[4] == 'S')
            {
                ShowModel(2);
                if (await SendStornoRequest())
                {
                    iModel = 2;
                }
                else
                {
                    ShowModel(0);
                    ShowStatusMsg(poruka, 1);
                }
            }
            else
            {
                ShowModel(0);
                utt.TrcLog("Error Ixletra -> on Ponovi iModel=" + iModel.ToString(), " Error iModel");
                ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
            }
        }

        /// <summary>
        /// Salje i primi odgovor za knjizenje računa
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SendRacunRequest()
        {
            // Builds the payment request, sends it and then polls its status until a final status,
            // an error or a timeout.
            string szTemp = string.Empty;
            prekiniTransakciju = false;
            // Stopping here makes the CANCELLING branch start a fresh stopwatch, so a retried
            // payment gets its own 12-second limit.
            if (stopwatch.IsRunning)
                stopwatch.Stop();

            // Fills the `sZahtjev` field, which `btnOdgovor_Click` later shows; on failure the
            // helper's message becomes `poruka`.
            if (!uttp.GetRequestRacunTeya(out sZahtjev, out szTemp))
            {
                poruka = szTemp;
                return false;
            }

            RequestPaymentResponseModel modelResult;
            try
            {
                modelResult = await OAuth.ApiRequest.CreatePaymentRequest(sZahtjev);
            }
            catch (Exception ex)
            {
                poruka = ex.Message.ToString();
                utt.TrcLog("CreatePaymentRequest() ", ex.ToString());
                return false;
            }

            // Polling uses the id returned by the create call, and the loop checks that every
            // status reply carries that same id.
            return await LoopRetrievePayment(modelResult.PaymentRequestId);
        }

        /// <summary>
        /// Api RetrievePayment
        /// </summary>
        /// <param name="paymentRequestId"></param>
        /// <returns></returns>
        private async Task<bool> LoopRetrievePayment(string paymentRequestId)
        {
            RetrievePaymentModel modelResult;
            bool result = true;
            // `Teya.interval` is read as seconds; for example "2" gives 2000 ms between polls and
            // between retries after an error.
            double msToWait = ConvertSecondsToMilliseconds(Convert.ToDouble(Teya.interval));
            // Counts consecutive failed status calls; any successful call resets it, so only three
            // failures in a row end the loop.
            int brojPokusaja = 0;
            while (true)
            {
                try
                {
                    // api
                    modelResult = await OAuth.ApiRequest.RetrievePayment(paymentRequestId);
                    brojPokusaja = 0;

                    // idid transakcije koji se dobio od ApiRequest mora bitti jenak kao za retrive payment
                    if (paymentRequestId != modelResult.PaymentRequestId) // nebi trebalo biti
                    {
                        // A reply for another id ends polling with false and tells the operator to
                        // cancel on the terminal.
                        result = false;
                        poruka = "Id transakcije stvaranja i Id transakcije preuzimanja se razlikuju. Otkažite transakciju na pos terminalu.";
                        utt.TrcLog("ERROR Id Transakcije ", poruka);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // On the first and second consecutive failure the loop waits one interval and
                    // asks again; the third stores the exception message in `poruka` and returns
                    // false.
                    brojPokusaja += 1;
                    if (brojPokusaja >= 3)
                    {
                        poruka = ex.Message.ToString();
                        utt.TrcLog("ERROR RetrievePayment()", ex.Message.ToString());
                        result = false;
                        break;
                    }
                    utt.TrcLog("ERROR RetrievePayment()", ex.Message.ToString());
                    await CustomWaitAsync(Convert.ToInt32(msToWait));
                    continue;
                }

                // Shows the raw status text, e.g. NEW, IN_PROGRESS or CANCELLING, in the sequence
                // box on every poll.
                txtSequnce.Text = modelResult.Status;

                // NEW, IN_PROGRESS and CANCELLING keep polling; SUCCESSFUL, CANCELLED, FAILED, an
                // unknown status or the CANCELLING timeout end the loop.
                if (modelResult.Status == "NEW")
                {
                    result = true;
                    // nastavi dalje petlja
                }
                else if (modelResult.Status == "IN_PROGRESS")
                {
                    result = true;
                    // nastavi dalje
                }
                else if (modelResult.Status == "SUCCESSFUL")
                {
                    // parsiranje odgovor
                    IfParseFor(modelResult);
                    result = true;
                    break;
                }
                else if (modelResult.Status == "CANCELLING")
                {
                    // pokrece se stopwatch i u defaultu se saceka 12sec
                    if (!stopwatch.IsRunning)
                    {
                        // The first CANCELLING reply starts the clock; with a 2000 ms interval the
                        // sixth later poll sees at least 12000 ms and ends with false.
                        stopwatch = new Stopwatch();
                        stopwatch.Start();
                    }
                    else
                    {
                        if (stopwatch.IsRunning && stopwatch.ElapsedMilliseconds >= 12000)
                        {
                            poruka = "Provjerite status Teya terminala. Odgovor transkacije nije dobiven.";
                            utt.TrcLog("ERROR CANCELLING TimeOut:  ", poruka);
                            stopwatch.Stop();
                            result = false;
                            break;
                        }
                    }

                    //// nastavi dalje
                    result = true;
                }
                else if (modelResult.Status == "CANCELLED")
                {
                    //// enable da se prihvati racun i gettuje ctrl#
                    if (IfParseFor(modelResult))
                    {

                        // nastavi dalje
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                }
                else if (modelResult.Status == "FAILED")
                {
                    if (IfParseFor(modelResult))
                    {
                        // nista ne napravi, exit
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                }
                else
                {
                    // An unknown status text ends polling with false so the caller shows the
                    // message and the retry button.
                    result = false;
                    poruka = "Nepoznati status odgovora. Teya Api status transakcije?";
                    utt.TrcLog("ERROR Nepoznati status odgovora. Teya Api status transakcije? ", modelResult.Status);
                    break;
                }

                // ispitati onaj koji je duza za stopat
                if (prekiniTransakciju && modelResult.Status != "SUCCESSFUL")
                {
                    // Only statuses that keep polling reach this point, so a cancel request is
                    // sent while the payment is still open and the loop goes on polling to see the
                    // result.
                    CancelPaymentRequest(modelResult.PaymentRequestId);
                }

                // Awaiting a thread-pool sleep keeps the form responsive, so the cancel button can
                // be clicked between polls.
                await CustomWaitAsync(Convert.ToInt32(msToWait));
            }
            // Re-enables the cancel button disabled by its click handler, whatever way the loop
            // ended.
            if (!BtnPrekiniTransakciju.Enabled)
                BtnPrekiniTransakciju.Enabled = true;

            return result;
        }

        /// <summary>
        /// Api CancelPaymentRequest
        /// </summary>
        /// <param name="paymentRequestId"></param>
        private async void CancelPaymentRequest(string paymentRequestId)
        {
            prekiniTransakciju = false;
            try
            {
                await OAuth.ApiRequest.CancelPaymentRequest(paymentRequestId);
            }
            catch (Exception ex)
            {
                // A failed cancel only warns the operator to cancel on the terminal; polling
                // carries on.
                MessageBox.Show("Nije uspjelo prekidanje transakcije.\nProbajte prekinuti na Teya pos terminalu.");
                utt.TrcLog("ERROR CancelPaymentRequest()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Salje i primi odgovor za Storno računa
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SendStornoRequest()
        {
            // Refunds run only when `Teya.enableRefund` is exactly "1".
            if (Teya.enableRefund != "1")
            {
                poruka = "STORNO TRANSAKCIJE JE ISKLJUČENO U KONFIGURACIJAMA!";
                return false;
            }

            string szTemp = string.Empty;
            string szCtrl = string.Empty;
            // Returns the refund request in `sZahtjev` and a value in `szCtrl` that is passed to
            // `uttp.UpdateTransTypeStorno` after a SUCCESSFUL refund.
            if (!uttp.GetRequestStornoTeya(out sZahtjev, out szCtrl, out szTemp))
            {
                poruka = szTemp;
                return false;
            }

            RetrieveRefundModel modelStorno;
            try
            {
                // The refund is decided by this one call; unlike payments there is no status
                // polling.
                modelStorno = await OAuth.ApiRequest.MakeRefund(sZahtjev);
            }
            catch (Exception ex)
            {
                poruka = ex.Message.ToString();
                utt.TrcLog("MakeRefund() ", ex.ToString());
                return false;
            }

            // Shows the refund status and the card value held in `XAns`.
            txtSequnce.Text = modelStorno.Status;
            txtPlacenoKartica.Text = XAns.szCardAssoc;

            // Any status other than SUCCESSFUL shows its reason in red and returns false to the
            // caller.
            if (modelStorno.Status != "SUCCESSFUL")
            {
                ShowStatusMsg("ODBIJENO: " + modelStorno.StatusReason, 1);
                return false;
            }

            uttp.UpdateTransTypeStorno(szCtrl);

            // After a SUCCESSFUL refund only the receipt button stays visible, the status turns
            // green and after half a second `PotvrdiRacun` closes the form.
            SetVisibleButtons(4);

            ShowStatusMsg("P O T V R Đ E N A", 0);
            await Task.Delay(500);

            PotvrdiRacun();
            return true;

        }

        /// <summary>
        /// Parse za dobiveni odgovor
        /// </summary>
        /// <returns></returns>
        private bool IfParseFor(RetrievePaymentModel modelResult)
        {
            // Stays true in every path, so callers always get true.
            bool ok = true;
            string szPoruka = string.Empty;

            // Fills `XAns` from the reply; the status message, card value and other `XAns` fields
            // read below come from this step.
            uttp.ParsePosAnswerTeya(modelResult);
            if (modelResult.Status == "SUCCESSFUL")
            {
                // For SUCCESSFUL payments the sequence and saldo writes only show a message box
                // when they fail; the form is confirmed and closed anyway.
                if (!uttp.XDbUpdtCtrlTeya(cecr.szBlag, cecr.szRacun, XAns.szNumDatVrij, modelResult.RequestedAmount.Tip.ToString(), out szPoruka))
                {
                    MessageBox.Show("Error - knjiženje sequece nije uspjelo!");
                }

                // Copies the `cecr` values into `XAns` before the saldo record is written from it.
                XAns.szUlaz = cecr.szUlaz;
                XAns.szBlagajna = cecr.szBlag;
                XAns.szRacun = cecr.szRacun;

                if (!uttp.XDbCreateSaldoXAnsTeya(0, out szPoruka))
                {
                    MessageBox.Show("Error - knjiženje podataka u saldo nije uspjelo!");
                }

                SetVisibleButtons(4);
                ShowStatusMsg(XAns.szMsgForDisp, 0);

                // `DoEvents` paints the green status before the UI thread sleeps 500 ms and the
                // form closes.
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);

                PotvrdiRacun();
            }
            else
            {
                // Statuses other than SUCCESSFUL show the exit and retry buttons and the `XAns`
                // message in red.
                SetVisibleButtons(2);
                ShowStatusMsg("ODBIJENO: " + XAns.szMsgForDisp, 1);
            }
            txtPlacenoKartica.Text = XAns.szCardAssoc;
            return ok;
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            // Exit path: writes "FALSE" to the info file and closes without booking anything.
            uttp.CreateInfoPosFile("FALSE", "TEYA CANCEL POS TRANSAKCION");
            this.Close();
        }

        private void btnRacun_Click(object sender, EventArgs e)
        {
            PotvrdiRacun();
        }

        /// <summary>
        /// Guards against a second confirmation, since `PotvrdiRacun` is called from the payment
        /// path, the refund path and the receipt button.
        /// </summary>
        bool racunPotvrden = false;
        private void PotvrdiRacun()
        {
            if (racunPotvrden)
                return;

            racunPotvrden = true;
            // Writes "TRUE" to the info file once and closes the form.
            uttp.CreateInfoPosFile("TRUE", "TEYA RACUN OK POS TRANSAKCION");
            Close();
        }

        /// <summary>
        /// Zadnji odgovor za POS na racunu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOdgovor_Click(object sender, EventArgs e)
        {
            // Builds a four-part text, REQUEST and RESPONSE each followed by their content, from
            // the `sZahtjev` and `sOdgovor` fields, for the modal dialog.
            string sKomunikacija = "REQUEST:" + Environment.NewLine;
            sKomunikacija += this.sZahtjev + Environment.NewLine;
            sKomunikacija += "RESPONSE:" + Environment.NewLine;
            sKomunikacija += this.sOdgovor + Environment.NewLine;

            KOMUNIKACIJA_SA_POS ispisOdgovora = new KOMUNIKACIJA_SA_POS
            {
                TopMost = true,
                sSendReceive = sKomunikacija
            };
            ispisOdgovora.ShowDialog();
        }

        /// <param name="sMsg"></param>
        /// <param name="iColor">0=OK(green), 1=NK(red), ostali BLUE</param>
        private void ShowStatusMsg(string sMsg, int iColor)
        {
            // Color codes: 0 green for success, 1 red for errors, any other value blue for
            // instructions.
            txtStatus.Text = sMsg;
            if (iColor == 0)
            {
                txtStatus.ForeColor = System.Drawing.Color.Green;
            }
            else if (iColor == 1)
            {
                txtStatus.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                txtStatus.ForeColor = System.Drawing.Color.Blue;
            }
        }

        /// <summary>
        /// TIPOVI
        /// </summary>
        /// <param name="iTip"></param>
        private void SetVisibleButtons(int iTip)
        {
            // Types: 0 hides all three buttons, 1 shows exit only, 2 exit and retry, 3 retry only,
            // 4 the receipt button with focus; any other value changes nothing.
            if (iTip == 0)
            {
                btnOdustani.Visible = false;
                btnPonovi.Visible = false;
                btnRacun.Visible = false;
            }
            else if (iTip == 1)
            {
                btnOdustani.Visible = true;
                // The exit button's text is changed to "IZLAZ" in types 1 and 2.
                btnOdustani.Text = "IZLAZ";
                btnPonovi.Visible = false;
                btnRacun.Visible = false;
            }
            else if (iTip == 2)
            {
                btnOdustani.Visible = true;
                btnOdustani.Text = "IZLAZ";
                btnPonovi.Visible = true;
                btnRacun.Visible = false;
            }
            else if (iTip == 3)
            {
                btnOdustani.Visible = false;
                btnPonovi.Visible = true;
                btnRacun.Visible = false;
            }
            else if (iTip == 4)
            {
                btnOdustani.Visible = false;
                btnPonovi.Visible = false;
                btnRacun.Visible = true;
                btnRacun.Focus();
            }
        }

        /// <summary>
        /// milisec = 1000 = 1sec
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <returns></returns>
        static async Task CustomWaitAsync(int milliseconds)
        {
            // The sleep runs on a thread-pool thread and the caller awaits it, so the UI thread
            // keeps handling clicks while waiting.
            await Task.Run(() => System.Threading.Thread.Sleep(milliseconds));
        }

        /// <summary>
        /// Button za prekidanje trenutne transakcije
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrekiniTransakciju_Click(object sender, EventArgs e)
        {
            // Disabling the button stops repeated clicks until the polling loop ends and enables
            // it again.
            this.BtnPrekiniTransakciju.Enabled = false;
            prekiniTransakciju = true;
        }

        /// <summary>
        /// Pretvara vrijeme u sekundama u vrijeme u milisekundama
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        private static double ConvertSecondsToMilliseconds(double seconds)
        {
            // For example 2 seconds gives 2000.0 milliseconds.
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return time.TotalMilliseconds;
        }
    }
}
