using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;

namespace Ixletra
{
    public partial class PosERSTE : Form
    {
        //--- deklarcije parametara za serijsku komunikaciju RS232 -----------
        SerialPort ComPort = new SerialPort();
        /// <summary>
        /// Holds only the latest chunk from ReadExisting; the full answer is built up in sOdgovor.
        /// </summary>
        string InputData = String.Empty;
        delegate void SetTextCallback(string text);
        internal delegate void SerialDataReceivedEventHandlerDelegate(object sender, SerialDataReceivedEventArgs e);
        //--- deklarcije app parametara---
        int iModel;
        /// <summary>
        /// Last request written to the port and the response collected since then, both shown by
        /// btnOdgovor_Click.
        /// </summary>
        string sZahtjev = "";
        string sOdgovor = "";
        /// <summary>
        /// Set once the device acknowledges the current card request, and cleared before every new
        /// request.
        /// </summary>
        bool bPoc = false;

        //---------------------------------------------------------------------------
        public PosERSTE()
        {
            InitializeComponent();
            // Every chunk read from the port arrives through port_DataReceived_1; without this
            // subscription no answer is ever seen.
            this.ComPort.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived_1);
        }

        /// <summary>
        /// Reads the registry parameters, configures and opens the port, then sends the request
        /// chosen by the fifth character of tprn.szText0: R bill, S storno, T total, E end of day.
        /// Any other letter or a closed port leaves iModel 0, which shows only the exit button.
        /// </summary>
        private void PosERSTE_Load(object sender, EventArgs e)
        {
            
            string sMsg = String.Empty;
            if (!uttp.FillRegParams(tprn.szStr2, out sMsg))
            {
                MessageBox.Show(sMsg);
            }

            //--- initial COM port parametars ---
            sMsg = String.Empty;
            // Every string written to or read from the port is converted with Windows code page
            // 1250.
            this.ComPort.Encoding = System.Text.Encoding.GetEncoding(1250);
            try
            {
                this.ComPort.PortName = cecr.sziPort_I.ToString();
                string[] parts = cecr.szParam_I.Trim().Split(',');
                // The settings are applied only when szParam_I has exactly four comma-separated
                // parts; otherwise the port keeps its defaults. "N" and "1" map to None and One.
                // Other values must be exact enum names such as "Even" or "Two", or Enum.Parse
                // throws.
                if (parts.Count() == 4)
                {
                    this.ComPort.BaudRate = Convert.ToInt32(parts[0]);
                    if (parts[1] == "N") { this.ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), "None"); } else { this.ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), parts[1].Trim()); }
                    this.ComPort.DataBits = Convert.ToInt16(parts[2]);
                    if (parts[3] == "1") { this.ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "One"); } else { this.ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), parts[3].Trim()); }
                }
                this.ComPort.Handshake = (Handshake)Enum.Parse(typeof(Handshake), "None");
            }
            catch (Exception ex)
            {
                // A bad value is only reported. The settings after it are skipped and loading
                // continues.
                MessageBox.Show(ex.Message.ToString());
            }

            //---- L A Y O U T - P O C E T A K -------------------------
            txtSequnce.Text = cecr.iSequentNum.ToString("0000");
            this.bPoc = false;

            //---- F O R M A T I R A N J E   P O R U K E  ZA POS UREĐAJ-------
            string errMsg = String.Empty;
            OpenSerPort();

            // tprn.szText0 must have at least five characters, or the index below throws.
            if (this.ComPort.IsOpen)
            {
                //----------------------------------------------------------------------------------
                //--- 10= Akcija za Račun i salda -> dalje je isti postupak --within this form
                if (tprn.szText0[4] == 'R') //čeka: 2:osnovno: data+";" ili 5: ako greška -> data bez ";"
                {
                    txtSifNpBlag.Text = cecr.szNpSif;
                    this.Text = "KNJIŽENJE RAČUNA (ERSTE POS UREĐAJ)";
                    if (SendRacunRequestErste(out errMsg)) { this.iModel = 1; }
                    else
                    {
                        this.iModel = 0;
                        ShowStatusMsg(errMsg, 1);
                    }
                }
                //--- 20= Akcija za STORNO računa i salda
                else if (tprn.szText0[4] == 'S') //čeka: 3:ako je OK: data+";" ili 6: ako greška -> data bez ";"
                {
                    txtSifNpBlag.Text = "STORNO";
                    this.Text = "STORNO TRANSAKCIJE (ERSTE POS UREĐAJ)";
                    if (SendStornoRequestErste(out errMsg)) { this.iModel = 2; }
                    else
                    {
                        this.iModel = 0;
                        ShowStatusMsg(errMsg, 1);
                    }
                }
                //--- 70 = Akcija za TOTAL
                else if (tprn.szText0[4] == 'T') //čeka da se end tag 4: netoTotals
                {
                    txtSifNpBlag.Text = "TOTAL";
                    this.iModel = 70;
                    this.Text = "TOTAL (ERSTE POS UREĐAJ)";
                    SendTotalRequestErste();
                }
                //--- 80= Akcija za END DAY (KRAJ DANA) -->samo tipovi 2 i 88 iz acq-institut ------
                else if (tprn.szText0[4] == 'E') //čeka da se end tag 4: netoTotals
                {
                    txtSifNpBlag.Text = "KRAJ DANA";
                    this.iModel = 80;
                    this.Text = "KRAJ DANA - TOTAL (ERSTE POS UREĐAJ)";
                    SendEndDayRequestErste();
                }
                //---------------------------------------------------------------------------------
                else
                {
                    this.iModel = 0;
                    this.Text = "ERROR - NE POSTOJEĆI POSTUPAK ZA POS UREĐAJ";
                    utt.TrcLog("Error Tprninport -> arg[1] = " + tprn.szText0, " (ZBLGR) Last letter can be  R,S,T,E,C  -> R=Račun, S=Storno računa, T=Total, E=END DAY, C = CONFIGURACIJE");
                    ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
                }
            }
            else
            {
                this.iModel = 0;
                ShowStatusMsg("ERROR RS232 PORT NIJE OTVOREN", 1);
                utt.TrcLog("ERROR RS232 PORT NIJE OTVOREN", "GREŠKA KOD OTVARANJA PORTA ?");
            }

            //--- inicijaliziraj Timer ---
            timer1.Interval = 100;
            // A 100 ms tick right after loading lets timer1_Tick set the buttons for the state
            // chosen above.
            timer1.Enabled = true;
        }
        /// <summary>
        /// Drives the form by iModel. 0 is idle. 1 and 2 (bill, storno) move to 10 and 20, and 70
        /// and 80 (total, end of day) move to 700 and 800. Values below 50 are card transactions,
        /// which SetText treats differently from totals.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped on every tick; only the states that move on re-arm it.
            timer1.Enabled = false;
            Cursor.Current = Cursors.Default;
            //--- home ---
            if (this.iModel == 0)
            {
                SetVisibleButtons(1); //Odrediti btn
                return;
            }

            //--- knjiženje računa-transakcija ---
            if (this.iModel == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                // If no acknowledgement arrives within 10 s, the next tick finds iModel 10 and
                // offers a retry. After an acknowledgement, SetText stretches the wait to 90 s.
                timer1.Interval = 10000;
                timer1.Enabled = true;
                this.iModel = 10;
                ShowStatusMsg("STAVITE KARTICU U POS UREĐAJ !", 2);
                return;
            }
            //-- nastavak ---
            if (this.iModel == 10)
            {
                // Reached when the wait ends, or right after a szEsc21 reply, without a parsed
                // answer. SetText stops the timer once an answer is parsed.
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE TRANSAKCIJE NA POS UREĐAJU !", 2);
                return;
            }
            //--- storno računa i transakcije ---
            if (this.iModel == 2)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                this.iModel = 20;
                ShowStatusMsg("STAVITE KARTICU U POS UREĐAJ !", 2);
                return;
            }
            //-- nastavak ---
            if (this.iModel == 20)
            {
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE STORNA TRANSAKCIJE NA POS UREĐAJU !", 2);
                return;
            }
            //--- total ---
            if (this.iModel == 70)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                this.iModel = 700;
                ShowStatusMsg("PRIČEKAJTE ISPIS TOTALA NA POS UREĐAJU !", 2);
                return;
            }
            //-- nastavak ---
            if (this.iModel == 700)
            {
                // Totals show exit and retry whether or not the answer has arrived.
                SetVisibleButtons(2);
                return;
            }

            //--- end day ---
            if (this.iModel == 80)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                this.iModel = 800;
                ShowStatusMsg("PRIČEKAJTE ISPIS KRAJA DANA NA POS UREĐAJU !", 2);
                return;
            }
            //-- nastavak ---
            if (this.iModel == 800)
            {
                SetVisibleButtons(2);
            }
        }

        //---------------------------------------------------------------
        //--- dialog buttons ---
        //--- ponavljanje transakcije == new call transaction ---
        private void btnPonovi_Click(object sender, EventArgs e)
        {
            // The port is reset before the same request is sent again. The form title and labels
            // set at load are kept.
            if (this.ComPort.IsOpen) { this.ComPort.Close(); }
            //--- hide buttons ---
            SetVisibleButtons(0);

            //--- P O K R E N I   P I T A N J E   N O V O G   O D G O V O R A ---
            string sMsg = String.Empty;
            OpenSerPort();
            if (this.ComPort.IsOpen)
            {
                //--- 10= Akcija za Račun i salda
                if (tprn.szText0[4] == 'R') //čeka: 2:osnovno: data+";" ili 5: ako greška -> data bez ";"
                {
                    if (SendRacunRequestErste(out sMsg)) { this.iModel = 1; }
                    else
                    {
                        this.iModel = 0;
                        ShowStatusMsg(sMsg, 1);
                    }
                }
                //--- 20= Akcija za STORNO računa i salda
                else if (tprn.szText0[4] == 'S') //čeka: 3:ako je OK: data+";" ili 6: ako greška -> data bez ";"
                {
                    if (SendStornoRequestErste(out sMsg)) { this.iModel = 2; }
                    else
                    {
                        this.iModel = 0;
                        ShowStatusMsg(sMsg, 1);
                    }
                }
                //--- 70 = Akcija za TOTAL
                else if (tprn.szText0[4] == 'T') //čeka da se end tag 4: netoTotals
                {
                    this.iModel = 70;
                    SendTotalRequestErste();
                }
                //--- 80= Akcija za END DAY (KRAJ DANA) -->samo tipovi 2 i 88 iz acq-institut ------
                else if (tprn.szText0[4] == 'E') //čeka da se end tag 4: netoTotals
                {
                    this.iModel = 80;
                    SendEndDayRequestErste();
                }
                //---------------------------------------------------------------------------------
                else
                {
                    this.iModel = 0;
                    utt.TrcLog("Error Ixletra -> on Ponovi iModel=" + this.iModel.ToString(), " Error iModel");
                    ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
                }
            }
            else
            {
                this.iModel = 0;
                ShowStatusMsg("ERROR RS232 PORT NIJE OTVOREN", 1);
                utt.TrcLog("ERROR RS232 PORT NIJE OTVOREN", "GREŠKA KOD OTVARANJA PORTA ?");
            }

            //--- inicijaliziraj Timer ---
            timer1.Interval = 100;
            timer1.Enabled = true;
        }
        //--- zahtjeva CLOSE ovaj prozor i abort transakciju, radi knjiženja storna i/ili izdavanja računa te poziv app za račun, return to caller ------
        //2.ErsteCancel, ECR-POS request closing POS messages --User Click on button
        private void btnOdustani_Click(object sender, EventArgs e) //Back-ON
        {
            if (this.ComPort.IsOpen) { this.ComPort.Close(); }
            uttp.CreateInfoPosFile("FALSE", "ERSTE CANCEL POS TRANSAKCION"); //return to Tprn caller -> iRetVal = 0; Cancel POS transaction BACK ON
            Close();
        }
        //--- Zatvori ovaj prozor i dalji zahtjeva ispis računa, Txt file, return to caller ------
        private void btnRacun_Click(object sender, EventArgs e) //Back ON
        {
            if (this.ComPort.IsOpen) { this.ComPort.Close(); }
            uttp.CreateInfoPosFile("TRUE", "ERSTE RACUN OK POS TRANSAKCION");  //return to Tprn caller -> iRetVal = 1; OK POS transaction
            Close();
        }
        //---------------------------------------------------------------
        //--- ISPIS KOMUNIKACIJE SA POSOM NA EKRANU ---
        private void btnOdgovor_Click(object sender, EventArgs e) //DEBUG ON
        {
            // For card transactions the response is emptied after parsing, so it can be blank
            // after a completed answer.
            KOMUNIKACIJA_SA_POS odgo = new KOMUNIKACIJA_SA_POS();
            odgo.sSendReceive = "REQUEST:" + Environment.NewLine;
            odgo.sSendReceive = odgo.sSendReceive + sZahtjev + Environment.NewLine;
            odgo.sSendReceive = odgo.sSendReceive + "RESPONSE:" + Environment.NewLine;
            odgo.sSendReceive = odgo.sSendReceive + sOdgovor + Environment.NewLine;
            odgo.TopMost = true;
            odgo.ShowDialog();
        }
        //--- status string ispod groupbox1 ---
        private void ShowStatusMsg(string sMsg, int iColor)
        {
            // 0 gives green, 1 red, and any other value blue; the prompts use 2.
            txtStatus.Text = sMsg;
            if (iColor == 0) { txtStatus.ForeColor = System.Drawing.Color.Green; }
            else { if (iColor == 1) { txtStatus.ForeColor = System.Drawing.Color.Red; } else { txtStatus.ForeColor = System.Drawing.Color.Blue;} }
        }
        //---------------------------------------------------------------
        private void SetVisibleButtons(int iTip)
        {
            // 0 hides all, 1 shows exit only, 2 exit and retry, 3 retry only, and 4 only the bill
            // button with focus. Other values change nothing.
            if (iTip == 0) { btnOdustani.Visible = false; btnPonovi.Visible = false; btnRacun.Visible = false; }
            else { if (iTip == 1) { btnOdustani.Visible = true; btnOdustani.Text = "IZLAZ"; btnPonovi.Visible = false; btnRacun.Visible = false; } }
            if (iTip == 2) { btnOdustani.Visible = true; btnOdustani.Text = "IZLAZ"; btnPonovi.Visible = true; btnRacun.Visible = false; }
            if (iTip == 3) { btnOdustani.Visible = false; btnPonovi.Visible = true; btnRacun.Visible = false; }
            if (iTip == 4) { btnOdustani.Visible = false; btnPonovi.Visible = false; btnRacun.Visible = true; btnRacun.Focus(); }
        }
        //---------------------------------------------------------------
        //---razredi sa stranim function ---------------------------
        private void OpenSerPort()
        {
            // SerialPort.Open throws on a port that is already open, so it is closed first. A
            // failure is only shown, and callers test IsOpen afterwards.
            if (this.ComPort.IsOpen) { this.ComPort.Close(); }
            try { this.ComPort.Open(); }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }
        //---------------------------------------------------------------
        //--- send računa ---
        private Boolean SendRacunRequestErste(out string sMsg)
        {
            sMsg = String.Empty;
            // When building the request fails nothing is written, and sMsg carries the reason for
            // the status line.
            if (!uttp.GetRequestRacunErste(out sZahtjev, out sMsg)) { return false; }
            utt.TrcLog(this.sZahtjev, "Request Racun");

            //--- pobrisi varijable i pokreni slanje upita na pos ---
            uttp.ZeroXAns();
            // XAns and the collected answer are cleared before writing, so nothing from an earlier
            // attempt mixes into the new answer.
            this.sOdgovor = String.Empty;
            this.bPoc = false;
            try
            {
                this.ComPort.Write(this.sZahtjev);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                utt.TrcLog("Error ERSTE Request za Račun ", ex.Message.ToString());
                // A write failure returns false, which sets iModel 0 in the caller.
                return false;
            }
            return true;
        }
        //--- Storno Račun ---
        private Boolean SendStornoRequestErste(out string sMsg)
        {
            sMsg = String.Empty;
            if (!uttp.GetRequestStornoErste(out sZahtjev, out sMsg)) { return false; }
            utt.TrcLog(this.sZahtjev, "Request ERSTE Storno racuna");

            //--- pobrisi varijable i pokreni slanje upita na pos ---
            uttp.ZeroXAns();
            this.sOdgovor = String.Empty;
            this.bPoc = false;
            try
            {
                this.ComPort.Write(this.sZahtjev);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                utt.TrcLog("Error ERSTE Request za Storno Računa ", ex.Message.ToString());
                return false;
            }
            return true;
        }
        //--- total ---
        private void SendTotalRequestErste()
        {
            // Unlike card requests, XAns is not cleared here. Write errors also leave iModel at 70
            // or 80, so the timer still moves on.
            sZahtjev = uttp.GetRequestTotalStrErste();
            utt.TrcLog(this.sZahtjev, "ERSTE Request Total");
            //--- pobrisi varijable i pokreni slanje upita na pos ---
            this.sOdgovor = String.Empty;
            this.bPoc = false;
            try
            {
                this.ComPort.Write(this.sZahtjev);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                utt.TrcLog("Error ERSTE Request za total ", ex.Message.ToString());
            }
        }
        //--- end ---
        private void SendEndDayRequestErste()
        {
            sZahtjev = uttp.GetRequestEndDayStr();
            utt.TrcLog(this.sZahtjev, "ERSTE END DAY (KRAJ DANA) Request:");
            //--- pobrisi varijable i pokreni slanje upita na pos ---
            this.sOdgovor = String.Empty;
            this.bPoc = false;
            try
            {
                this.ComPort.Write(this.sZahtjev);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                utt.TrcLog("Error ERSTE END DAY (KRAJ DANA) Request: ", ex.Message.ToString());
            }
        }
        //----------------------------------------------------------------------
        //-------------------------- dio za read data from SerialPort ----------
        //--- serial port event handler ---
        private void port_DataReceived_1(object sender, SerialDataReceivedEventArgs e)
        {
            //--- cita string data ---
            InputData = ComPort.ReadExisting();
            // ReadExisting can return part of an answer, and SetText appends the pieces.
            if (InputData != string.Empty)
            {
                //--- this event is on other thread than main form, use delegate to access the main thread - UI ---
                this.BeginInvoke(new SetTextCallback(SetText), new object[] { InputData });
            }
        }
        //--- definicija delegate function setText: upisuj podatke u UI ---
        private void SetText(string text)
        {
            // Markers are searched in the new chunk only, while parsing uses the whole of
            // sOdgovor.
            this.sOdgovor += text;  //--- sakupljaj odgovor ---
            //--- ako se kontrolni podaci postave -> Cancel timer, traži reference za POS slip -------
            if (!this.bPoc && this.iModel < 50)
            {
                //--- ako je inicijalna poruka onda je ACK ----
                if (text.IndexOf(cecr.szEsc6) != -1|| text.IndexOf(cecr.szEsc2) != -1) 
                {
                    // The first chunk holding szEsc6 or szEsc2 marks the request as accepted and
                    // extends the wait to 90 s.
                    this.bPoc = true;
                    timer1.Enabled = false;
                    timer1.Interval = 90000;
                    timer1.Enabled = true;
                    ShowStatusMsg("Pratite ekran na POS uređaju i pričekajte ispis potvrde o transakciji!", 2);
                }
                else
                {
                    if (text.IndexOf(cecr.szEsc21) != -1) //greška se logira kao warning jler dolazi kada karticar navede pogrešan PIN
                    {
                        // A 100 ms tick makes timer1_Tick offer the retry button straight away.
                        timer1.Enabled = false;
                        timer1.Interval = 100;
                        timer1.Enabled = true;
                        ShowStatusMsg("Error POS device return NAC char(21): molimo ponovite knjiženje!",1);
                        utt.TrcLog(this.sOdgovor, "Response Error POS device return NAC char(21)");
                        this.ComPort.Write(cecr.szEsc6); //ACK  
                    }
                }
            }
            // Runs in the same call as the block above, so a chunk holding both the
            // acknowledgement and szEsc3 is parsed at once.
            if (this.bPoc || this.iModel >= 50)
            {
                if(this.bPoc && this.iModel < 50)
                {
                    //--- ako je u lancu EOT ( POS vraća podatke ) ---
                    if (text.IndexOf(cecr.szEsc3) != -1)
                    {
                        timer1.Enabled = false;
                        // szEsc6 is written back and the buffer emptied only after the parse,
                        // ready for the next message.
                        IfParseForErste(this.sOdgovor);
                        this.ComPort.Write(cecr.szEsc6);
                        this.sOdgovor = String.Empty;
                    }
                }
                else
                {
                    //--- 70 ili 700, 80 ili 800 --
                    if (this.iModel == 70 || this.iModel == 700 || this.iModel == 80 || this.iModel == 800)
                    {
                        if (text.IndexOf(cecr.szEsc3) != -1)
                        {
                            timer1.Enabled = false;
                            IfParseForTotal(this.sOdgovor);
                            // Total answers need no earlier acknowledgement, and sOdgovor is not
                            // emptied here.
                            this.ComPort.Write(cecr.szEsc6);
                        }
                    }
                }
            }
        }

        //--- ok:total read -> obrada totala ---
        private Boolean IfParseForTotal(string sReceive)
        {
            // The data starts after whichever of szEsc2 and szEsc6 first appears later, and ends
            // before the first szEsc3. Example: start 3 and end 40 give Substring(4, 36).
            int iStart1 = sReceive.IndexOf(cecr.szEsc2);
            int iStart2 = sReceive.IndexOf(cecr.szEsc6);
            int iEnd = sReceive.IndexOf(cecr.szEsc3);
            int iStart = 0;
            // If neither start marker is found, iStart is -1. An end marker before position 10
            // counts as too short.
            if (iStart2 > iStart1) { iStart = iStart2; } else { iStart = iStart1; }

            //--- T O T A L ---
            if (iStart < 0 || iEnd < 10)
            {
                ShowStatusMsg("Error premalen odgovor za total", 1);
                return false;
            }
            else
            {
                string sOut;
                sOut = sReceive.Substring(iStart + 1, iEnd - iStart - 1);
                string[] parts = sOut.Split(';');
                // parts[0] is skipped, and fields 1 to 5 are read.
                if (parts.Count() < 6)
                {
                    ShowStatusMsg("Error odgovor sadrži manje od 5 rezultata: [" + parts.Count().ToString() + "]", 1);
                    return false;
                }
                Decimal dTot = new decimal();  //parts[1]
                Decimal dTotCount = new decimal();  //parts[2] 
                Decimal dTotReturn = new decimal();  //parts[3] 
                Decimal dTotReturnCount = new decimal();  //parts[4] 
                Decimal dTotUnknown = new decimal();  //parts[5] 

                // Amounts at 1, 3 and 5 are in hundredths, e.g. "12345" becomes 123.45. Counts at
                // 2 and 4 are used as they are. A field that fails to parse shows as zero.
                if (Decimal.TryParse(parts[1], out dTot)) { dTot = dTot / 100; }  //parts[1]
                Decimal.TryParse(parts[2], out dTotCount);  //parts[2] 
                if (Decimal.TryParse(parts[3], out dTotReturn)) { dTotReturn = dTotReturn / 100; } //parts[3] 
                Decimal.TryParse(parts[4], out dTotReturnCount);  //parts[4] 
                if (Decimal.TryParse(parts[5], out dTotUnknown)) { dTotUnknown = dTotUnknown / 100; }  //parts[5] 

                System.Text.StringBuilder sbl = new System.Text.StringBuilder("TOTAL: " + Environment.NewLine);
                sbl.Append("Prodano: " + dTot.ToString("0.00") + " /  "); sbl.Append("Stornirano: " + dTotCount.ToString("0") + " /  ");
                sbl.Append("Povrat: " + dTotReturn.ToString("0.00") + " /  "); sbl.Append("Povrat stornirano: " + dTotReturnCount.ToString("0") + " /  ");
                sbl.Append("Nije raspoređeno: " + dTotUnknown.ToString("0.00"));
                ShowStatusMsg(sbl.ToString(), 0);
                utt.TrcLog(sbl.ToString(), "Response");
                SetVisibleButtons(2);
            }
              
            return true;
        }
        //--- obrada odgovora POS uređaja ---
        private Boolean IfParseForErste(string sReceive)
        {
            Boolean bParse = true;
            string sErr = String.Empty;
            //--- napuni strukturu XAns sa vrijednostima iz odgovora POS uređaja --
            uttp.ParsePosAnswerErste(sReceive);
            // LockSequence runs for every answer, approved or not.
            uttp.LockSequence("N");

            //--- transakcija odobrena ---
            if (XAns.szTransFlag == "01" || XAns.szTransFlag == "02" || XAns.szTransFlag == "99")
            {
                // Database failures are only reported, and an approved answer still leads to the
                // bill button.
                if (!uttp.XDbUpdtCtrl(cecr.szBlag, cecr.szRacun, XAns.szNumDatVrij, out sErr))
                {
                    MessageBox.Show("Error - knjiženje sequece nije uspjelo!");
                }
                //--- napuni strukturu za Txt File -----
                XAns.szUlaz = cecr.szUlaz;
                // The Txt file fields are taken from cecr, not from the POS answer.
                XAns.szBlagajna = cecr.szBlag;
                XAns.szRacun = cecr.szRacun;
                //--- spremi u BAZU transakciju u saldo ---
                if (!uttp.XDbCreateSaldoXAns(1, out sErr))
                {
                    MessageBox.Show("Error - knjiženje podataka u saldo nije uspjelo!");
                }
                //--- pokaži gumb za ispis računa ---
                SetVisibleButtons(4);
                // The device's own message wins; the defaults apply only when it is blank.
                if (XAns.szMsgForDisp.Trim().Length == 0)
                {
                    if (XAns.szTransFlag == "01") { XAns.szMsgForDisp = "ODOBRENO (ECR-POS)"; }
                    else if (XAns.szTransFlag == "02") { XAns.szMsgForDisp = "ODOBRENO"; }
                    else if (XAns.szTransFlag == "99") { XAns.szMsgForDisp = "ODOBRENO (offline)"; }
                    else XAns.szMsgForDisp = "ERROR - FLAG može biti 01, 02 i 99";
                }
                ShowStatusMsg(XAns.szMsgForDisp, 0);
            }
            else
            {
                //--- transakcija odbijena ---
                SetVisibleButtons(2);
                // The message is shown before ZeroXAns runs, so it still holds the device's text.
                ShowStatusMsg("ODBIJENO: " + XAns.szMsgForDisp, 1);
                uttp.ZeroXAns();
            }

            // The caller empties sOdgovor only after this returns, so the whole answer is logged.
            utt.TrcLog(this.sOdgovor, "Response");
            txtPlacenoKartica.Text = XAns.szCardAssoc;

            return bParse;
        }
    }
}
