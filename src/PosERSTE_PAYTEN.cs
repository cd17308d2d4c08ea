/*
 * Runs one card-terminal operation over a serial port and reports its result. On load it reads the
 * port settings, opens the port and picks the operation from the fifth character of tprn.szText0:
 * sale ('R'), reversal ('S'), total ('T') or end of day ('E'). iModel is a state code that
 * timer1_Tick advances and uses for timeouts, and bPoc records whether the terminal has started
 * replying. Data arrives on a port thread in port_DataReceived_1, is passed to the UI thread
 * through BeginInvoke and collected in SetText, which hands a finished reply to the sale or total
 * parser. An accepted sale or reversal is posted through uttp, after which the whole process
 * exits; every other outcome shows a status message and the exit or retry buttons.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Text;


namespace Ixletra
{
/// <summary>
/// ERSTE PAYTEN - POS uređaj za plaćanje karticom.
/// </summary>
    public partial class PosERSTE_PAYTEN : Form
    {
        /// <summary>
        /// State code: 0 means failed or idle; 1 and 2 mean a sale or reversal was just sent, and
        /// 10 and 20 mean waiting for its reply; 70 and 80 mean a total or end of day was sent, and
        /// 700 and 800 mean waiting for it. SetText treats values below 50 as sale/reversal states
        /// and 70, 700, 80 and 800 as total states.
        /// </summary>
        int iModel;
        /// <summary>
        /// Becomes true once a sale/reversal reply chunk holds cecr.szEsc6 or cecr.szEsc2; every
        /// send resets it so each request waits for its own reply.
        /// </summary>
        bool bPoc;

        internal delegate void SerialDataReceivedEventHandlerDelegate(object sender, SerialDataReceivedEventArgs e);
        /// <summary>
        /// Signature for SetText, so port_DataReceived_1 can queue it onto the UI thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void SetTextCallback(string text);
        /// <summary>
        /// One SerialPort for the form's lifetime; OpenSerPort closes and reopens this same object
        /// on retries.
        /// </summary>
        SerialPort ComPort = new SerialPort();
        /// <summary>
        /// Last chunk read by the port thread; only its value at the moment of BeginInvoke is
        /// passed on.
        /// </summary>
        string InputData = String.Empty;
        /// <summary>
        /// Last request written to the terminal; btnOdgovor_Click shows it.
        /// </summary>
        private string sZahtjev = "";
        /// <summary>
        /// Raw reply collected chunk by chunk in SetText; each send clears it.
        /// </summary>
        private string sOdgovor = "";

        public PosERSTE_PAYTEN()
        {
            InitializeComponent();
            // The handler is attached once here, and it stays attached across close/reopen.
            // Attaching it again on each open would process every chunk twice.
            ComPort.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived_1);
        }

        private void PosERSTE_PAYTEN_Load(object sender, EventArgs e)
        {
            string szMsg = String.Empty;
            // A failure here only shows the message; loading carries on.
            if (!uttp.FillRegParams(tprn.szStr2, out szMsg))
            {
                MessageBox.Show(szMsg);
            }

            szMsg = String.Empty;
            // Set before opening, because Write and ReadExisting convert text with this encoding.
            ComPort.Encoding = Encoding.GetEncoding(1250);   //1250 = Srednja Europa

            try
            {
                ComPort.PortName = cecr.sziPort_I.ToString();
                // cecr.szParam_I must be "baud,parity,databits,stopbits", e.g. "9600,N,8,1" gives
                // 9600 baud, Parity.None, 8 data bits and StopBits.One. Any other number of parts
                // leaves the SerialPort defaults.
                string[] szPortParam = cecr.szParam_I.Trim().Split(',');
                if (szPortParam.Count() == 4)
                {
                    ComPort.BaudRate = Convert.ToInt32(szPortParam[0]);
                    if (szPortParam[1] == "N")
                    {
                        ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), "None");
                    }
                    else
                    {
                        // Apart from "N", parity must be spelled as a Parity member name.
                        // Otherwise Enum.Parse throws, the catch shows the message, and the
                        // remaining settings keep their defaults.
                        ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), szPortParam[1].Trim()); //None, Odd, Even, Mark, Space
                    }
                    ComPort.DataBits = Convert.ToInt16(szPortParam[2]);

                    // Apart from "1", stop bits must be a StopBits member name or its numeric
                    // value.
                    if (szPortParam[3] == "1")
                    {
                        ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "One");
                    }
                    else
                    {
                        ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), szPortParam[3].Trim()); //None, One, OnePointFive, Two
                    }
                }
                // Runs even when the parameter string was not four parts, so handshaking is set to
                // None unless an earlier parse threw.
                ComPort.Handshake = (Handshake)Enum.Parse(typeof(Handshake), "None");   //None, Xrtscts, RequestToSend
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message.ToString());
            }


            // Sequence number padded to four digits, e.g. 7 becomes "0007".
            txtSequnce.Text = cecr.iSequentNum.ToString("0000");

            bPoc = false;

            szMsg = String.Empty;
            // OpenSerPort only shows exceptions and does not rethrow them, so IsOpen is the only
            // way to tell whether the port opened.
            OpenSerPort();
            if (ComPort.IsOpen)
            {
                // Index 4 chooses the operation, so tprn.szText0 must have at least five
                // characters.
                if (tprn.szText0[4] == 'R')
                {
                    txtSifNpBlag.Text = cecr.szNpSif;
                    Text = @"KNJIŽENJE RAČUNA (ERSTE POS UREĐAJ)";
                    if (SendRacunRequestErste(out szMsg))
                    {
                        // Set to 1 only after the write succeeded; the first timer tick then moves
                        // the state to 10.
                        iModel = 1;
                    }
                    else
                    {
                        iModel = 0;
                        // On a failed send iModel stays 0, so the first tick shows only the exit
                        // button.
                        ShowStatusMsg(szMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'S')
                {
                    txtSifNpBlag.Text = @"STORNO";
                    Text = @"STORNO TRANSAKCIJE (ERSTE POS UREĐAJ)";
                    if (SendStornoRequestErste(out szMsg))
                    {
                        iModel = 2;
                    }
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(szMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'T')
                {
                    txtSifNpBlag.Text = @"TOTAL";
                    // The total and end-day senders report no failure, so the state is set before
                    // sending and the timer path always runs.
                    iModel = 70;
                    Text = @"TOTAL (ERSTE POS UREĐAJ)";
                    SendTotalRequestErste();
                }
                else if (tprn.szText0[4] == 'E')
                {
                    txtSifNpBlag.Text = @"KRAJ DANA";
                    iModel = 80;
                    Text = @"KRAJ DANA - TOTAL (ERSTE POS UREĐAJ)";
                    SendEndDayRequestErste();
                }
                else
                {
                    iModel = 0;
                    Text = @"ERROR - NE POSTOJEĆI POSTUPAK ZA POS UREĐAJ";
                    utt.TrcLog("Error Tprninport -> arg[1] = " + tprn.szText0, " (ZBLGR) Last letter can be  R,S,T,E,C  -> R=Račun, S=Storno računa, T=Total, E=END DAY, C = CONFIGURACIJE");
                    ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
                }

            }
            else
            {
                iModel = 0;
                ShowStatusMsg("ERROR RS232 PORT NIJE OTVOREN", 1);
                utt.TrcLog("ERROR RS232 PORT NIJE OTVOREN", "GREŠKA KOD OTVARANJA PORTA ?");
            }

            // The first tick fires 100 ms after Load on the UI thread and performs the state
            // change chosen above.
            timer1.Interval = 100;
            timer1.Enabled = true;
        }

        /// <summary>
        /// Each tick disables the timer first, so every tick is one-shot. States 1, 2, 70 and 80
        /// hide the buttons and re-arm for 10 s. If no reply comes by then, the next tick (state
        /// 10, 20, 700 or 800) offers a retry. For a sale, Load sets 1; 100 ms later it moves to
        /// 10. SetText stretches the wait to 90 s when the reply begins and stops the timer when it
        /// ends; with no reply, the tick at 10 s shows PONOVI.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            // Resets the cursor for states that do not set the wait cursor below.
            Cursor.Current = Cursors.Default;

            if (iModel == 0)
            {
                SetVisibleButtons(1);
            }
            else if (iModel == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                iModel = 10;
                ShowStatusMsg("STAVITE KARTICU U POS UREĐAJ !", 2);
            }
            else if (iModel == 10)
            {
                // Timeout on a sale: only retry is offered, because the exit button is hidden in
                // mode 3.
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE TRANSAKCIJE NA POS UREĐAJU !", 2);
            }
            else if (iModel == 2)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                iModel = 20;
                ShowStatusMsg("STAVITE KARTICU U POS UREĐAJ !", 2);
            }
            else if (iModel == 20)
            {
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE STORNA TRANSAKCIJE NA POS UREĐAJU !", 2);
            }
            else if (iModel == 70)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                iModel = 700;
                ShowStatusMsg("PRIČEKAJTE ISPIS TOTALA NA POS UREĐAJU !", 2);
            }
            else if (iModel == 700)
            {
                // Timeout on a total: exit and retry are both offered.
                SetVisibleButtons(2);
            }
            else if (iModel == 80)
            {
                Cursor.Current = Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                iModel = 800;
                ShowStatusMsg("PRIČEKAJTE ISPIS KRAJA DANA NA POS UREĐAJU !", 2);
            }
            else if (iModel == 800)
            {
                SetVisibleButtons(2);
            }

        }

        /// <summary>
        /// Retries the same operation as Load, with the same choice by tprn.szText0[4]. It closes
        /// the port first, so a fresh open and a fresh write follow. The window title and
        /// txtSifNpBlag keep the values set in Load.
        /// </summary>
        private void btnPonovi_Click(object sender, EventArgs e)
        {
            if (ComPort.IsOpen)
                ComPort.Close();

            // Hides all buttons so the operation cannot be started twice while the new request is
            // pending.
            SetVisibleButtons(0);
            string szMsg = String.Empty;

            OpenSerPort();
            if (ComPort.IsOpen)
            {
                if (tprn.szText0[4] == 'R')
                {
                    if (SendRacunRequestErste(out szMsg))
                    {
                        iModel = 1;
                    }
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(szMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'S')
                {
                    if (SendStornoRequestErste(out szMsg))
                    {
                        iModel = 2;
                    }
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(szMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'T')
                {
                    iModel = 70;
                    SendTotalRequestErste();
                }
                else if (tprn.szText0[4] == 'E')
                {
                    iModel = 80;
                    SendEndDayRequestErste();
                }
                else
                {
                    iModel = 0;
                    utt.TrcLog("Error Ixletra -> on Ponovi iModel=" + iModel, " Error iModel");
                    ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
                }
            }
            else
            {
                iModel = 0;
                ShowStatusMsg("ERROR RS232 PORT NIJE OTVOREN", 1);
                utt.TrcLog("ERROR RS232 PORT NIJE OTVOREN", "GREŠKA KOD OTVARANJA PORTA ?");
            }

            // Restarts the state machine exactly as Load does.
            timer1.Interval = 100;
            timer1.Enabled = true;
        }

        /// <summary>
        /// SerialPort.Open throws on a port that is already open, so the port is closed first. Open
        /// errors are shown in a message box and not passed on; callers check IsOpen.
        /// </summary>
        private void OpenSerPort()
        {
            if (ComPort.IsOpen)
            {
                ComPort.Close();
            }

            try
            {
                ComPort.Open();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message.ToString());
            }
        }


//--------------------------------------------------------------------------------
// Funkcije za sastavljanje zahtjeva prema ERSTE POS uređaju 
//--------------------------------------------------------------------------------
        private bool SendRacunRequestErste(out string sMsg)
        {
            // The request text comes from uttp.GetRequestRacunErste into sZahtjev; if building it
            // fails, its message is returned. If the write fails, sMsg stays empty and the message
            // box is the only text shown.
            sMsg = String.Empty;

            if (!uttp.GetRequestRacunErste(out sZahtjev, out sMsg))
            {
                return false;
            }

            utt.TrcLog(sZahtjev, "Request Racun");

            // XAns, sOdgovor and bPoc are cleared before writing, so anything read afterwards is
            // taken as the reply to this request.
            uttp.ZeroXAns();
            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message.ToString());
                utt.TrcLog("Error ERSTE Request za Račun ", f.Message.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same sequence as the sale request, with the reversal text from
        /// uttp.GetRequestStornoErste.
        /// </summary>
        private bool SendStornoRequestErste(out string sMsg)
        {
            sMsg = String.Empty;

            if (!uttp.GetRequestStornoErste(out sZahtjev, out sMsg))
            {
                return false;
            }

            utt.TrcLog(sZahtjev, "Request ERSTE Storno racuna");

            uttp.ZeroXAns();
            sOdgovor = String.Empty;
            bPoc = false;

            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message.ToString());
                utt.TrcLog("Error ERSTE Request za Storno Računa ", e.Message.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the sale and reversal senders, this does not clear XAns and returns no result. A
        /// write failure is only shown and logged, so iModel stays 70.
        /// </summary>
        private void SendTotalRequestErste()
        {
            sZahtjev = uttp.GetRequestTotalStrErste();

            utt.TrcLog(sZahtjev, "ERSTE Request Total");

            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message.ToString());
                utt.TrcLog("Error ERSTE Request za total ", e.Message.ToString());
            }
        }

        /// <summary>
        /// End-of-day counterpart of SendTotalRequestErste, with the same clearing and error
        /// handling.
        /// </summary>
        private void SendEndDayRequestErste()
        {
            sZahtjev = uttp.GetRequestEndDayStr();

            utt.TrcLog(sZahtjev, "ERSTE END DAY (KRAJ DANA) Request:");

            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message.ToString());
                utt.TrcLog("Error ERSTE END DAY (KRAJ DANA) Request: ", e.Message.ToString());
            }
        }

//--------------------------------------------------------------------------------
// Funkcije za primanje odgovora od ERSTE POS uređaja 
//--------------------------------------------------------------------------------

        private void port_DataReceived_1(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on a port thread. ReadExisting returns whatever has arrived, which may be only
            // part of a reply. Controls and sOdgovor belong to the UI thread, so the chunk is
            // queued with BeginInvoke rather than handled here.
            InputData = ComPort.ReadExisting();
            if (InputData != String.Empty)
            {
                BeginInvoke(new SetTextCallback(SetText), new object[] {InputData});
            }
        }

        /// <summary>
        /// Runs on the UI thread for each chunk. It appends the chunk to sOdgovor, but looks for
        /// markers in this chunk only.
        /// </summary>
        private void SetText(string text)
        {
            sOdgovor += text;

            // For sale/reversal states before the reply has begun: cecr.szEsc6 or cecr.szEsc2
            // marks the start and stretches the timeout to 90 s for the customer to finish on the
            // terminal.
            if (bPoc == false && iModel < 50)
            {
                if(text.IndexOf(cecr.szEsc6) != -1 || text.IndexOf(cecr.szEsc2) != -1)
                {
                    bPoc = true;
                    timer1.Enabled = false;
                    timer1.Interval = 90000;
                    timer1.Enabled = true;
                    ShowStatusMsg("Pratite ekran na POS uređaju i pričekajte ispis potvrde o transakciji!", 2);
                }
                else if(text.IndexOf(cecr.szEsc21) != -1)
                {
                    timer1.Enabled = false;
                    timer1.Interval = 100;
                    timer1.Enabled = true;
                    ShowStatusMsg("Error POS device return NAC char(21): molimo ponovite knjiženje!", 1);
                    utt.TrcLog(sOdgovor, "Response Error POS device return NAC char(21)");
                    ComPort.Write(cecr.szEsc6);
                    utt.TrcLog(cecr.szEsc6, "Write byte 6 after POS device return NAC char(21)");
                }
            }
            // This is a separate if, not else-if, so one chunk that both starts and ends the reply
            // is parsed at once.
            if (bPoc == true && iModel < 50)
            {
                if(text.IndexOf(cecr.szEsc3) != -1)
                {
                    timer1.Enabled = false;
                    // On an accepted transaction the parser ends the process, so the reply write
                    // and the clearing below run only for rejected, wait or too-short replies.
                    IfParseForErstePayten(sOdgovor);
                    ComPort.Write(cecr.szEsc6);
                    sOdgovor = String.Empty;
                }
            }
            else if (iModel == 70 || iModel == 700 || iModel == 80 || iModel == 800)
            {
                if (text.IndexOf(cecr.szEsc3) != -1)
                {
                    timer1.Enabled = false;
                    IfParseForTotalPayten(sOdgovor);
                    ComPort.Write(cecr.szEsc6);
                }
            }

        }


        private bool IfParseForTotalPayten(string sReceive)
        {
            //RESPONSE: 0x02 0x06 0x02 SETTLEMENT RESONSE SUCCESS PODATCI 0x03 0x03
            int iPocParseTotal = sReceive.IndexOf(cecr.szEsc2);
            // The payload starts after whichever of the first cecr.szEsc2 or first cecr.szEsc6
            // lies later, and ends at the first cecr.szEsc3.
            int iEndParseTotal;
            int iVal = sReceive.IndexOf(cecr.szEsc6);
            iEndParseTotal = sReceive.IndexOf(cecr.szEsc3);
            int iMin;
            if (iVal > iPocParseTotal)
                iMin = iVal;
            else
                iMin = iPocParseTotal;
            // Rejects replies where neither start marker was found, or where the end marker is
            // before index 10.
            if (iMin < 0 || iEndParseTotal < 10)
            {
                ShowStatusMsg("Error premalen odgovor za total", 1);
                return false;
            }

            // E.g. start at 2 and end at 40 gives Substring(3, 37): the text strictly between the
            // markers.
            string sMsg = sReceive.Substring(iMin + 1, iEndParseTotal - iMin - 1);

            string[] sMsgParts = sMsg.Split(';');
            // Fields 1, 3 and 5 are read below, so at least six ';' fields are required.
            if (sMsgParts.Count() < 6)
            {
                ShowStatusMsg("Error odgovor sadrži manje od 5 rezultata: [" + sMsgParts.Count() + "]", 1);
                return false;
            }


            //SETTLEMENT RESONSE SUCCESS PODATCI
            decimal dPozitiv = 0;
            decimal dNegativ = 0;
            decimal dNerasp = 0;
            // Each amount field drops its first four characters and is read in hundredths, e.g.
            // "0000012345" gives 12345 / 100 = 123.45. The field must have at least four
            // characters; text that does not parse leaves the amount 0.
            string szPozitiv = sMsgParts[1].Substring(4);
            string szNegativ = sMsgParts[3].Substring(4);
            string szNerasp = sMsgParts[5].Substring(4);
            if (decimal.TryParse(szPozitiv, out dPozitiv))
            {
                dPozitiv /= 100;
            }
            if (decimal.TryParse(szNegativ, out dNegativ))
            {
                dNegativ /= 100;
            }
            if (decimal.TryParse(szNerasp, out dNerasp))
            {
                dNerasp /= 100;
            }


            StringBuilder szMsgForTotal = new StringBuilder("TOTAL: " + Environment.NewLine);
            szMsgForTotal.Append("Prodaja: " + dPozitiv.ToString("0.00") + " /  ");
            szMsgForTotal.Append("Povrat: " + dNegativ.ToString("0.00") + " /  ");
            szMsgForTotal.Append("Nije raspoređeno: " + dNerasp.ToString("0.00"));

            // Colour 0 (green) is used only for this successful summary.
            ShowStatusMsg(szMsgForTotal.ToString(), 0);
            utt.TrcLog(szMsgForTotal.ToString(), "Response");
            SetVisibleButtons(2);

            return true;
        }




        /// <summary>
        /// iPoc is where an eight-character code starts; the message text begins right after it. It
        /// ends at the first cecr.szEsc3 found from index 3 on, or at the end of the string if
        /// there is none. E.g. iPoc 2 and end marker 30 give Substring(10, 20).
        /// </summary>
        private string ParseMsg(string sReceive, int iPoc)
        {
            string sMsgFull = "";

            int iKraj = sReceive.IndexOf(cecr.szEsc3, 3);
            if (iKraj < 0)
            {
                sMsgFull = sReceive.Substring(iPoc + 8);
            }
            else
            {
                sMsgFull = sReceive.Substring(iPoc + 8, iKraj - iPoc - 8);
            }

            return sMsgFull;

        }

        /// <summary>
        /// Codes "22000000" (rejected) and "20000000" (wait) are looked for only in the first 12
        /// characters; Math.Min keeps the search inside shorter replies. Both cases clear XAns and
        /// return false. Only the rejected case shows exit and retry; the wait case keeps the
        /// current buttons.
        /// </summary>
        private bool IfParseForErstePayten(string sReceive)
        {
            bool bBack = true;
            string szMsg = String.Empty;
            //***************************************************************************************************
            // ERROR #
            //***************************************************************************************************
            if (sReceive.IndexOf("22000000", 0, Math.Min(12, sReceive.Length)) > -1)
            {
                SetVisibleButtons(2);
                szMsg = ParseMsg(sReceive, sReceive.IndexOf("22000000", 0, Math.Min(12, sReceive.Length)));
                if (szMsg.Length < 2)
                {
                    szMsg = "ODBIJENO Error 22000000";
                }
                ShowStatusMsg(szMsg, 1);
                utt.TrcLog(sReceive, "Response Error 22000000");
                uttp.ZeroXAns();
                return false;
            }

            //***************************************************************************************************
            // PRIČEKAJTE #
            //***************************************************************************************************
            if (sReceive.IndexOf("20000000", 0, Math.Min(12, sReceive.Length)) > -1)
            {
                szMsg = ParseMsg(sReceive, sReceive.IndexOf("20000000", 0, Math.Min(12, sReceive.Length)));
                if (szMsg.Length < 2)
                {
                    szMsg = "PRIČEKAJTE";
                }
                ShowStatusMsg(szMsg, 1);
                utt.TrcLog(sReceive, "Response Hold/Wait");
                uttp.ZeroXAns();
                return false;
            }

            // A reply shorter than 37 characters without either code is ignored silently: no
            // status is shown and the buttons stay as they are.
            if (sReceive.Length < 37)
                return false;

            string szLocErrMSG = String.Empty;

            //Pripremi odgovor za knjiženje u bazu
            uttp.ParsePosAnswerErstePayten(sReceive);

            // Called for every reply that reaches this point, accepted or not.
            uttp.LockSequence("N");

            // Flags 01, 02 and 99 count as accepted. The database calls run in order: sequence
            // first, then saldo. A failure in either only shows a message box; IspisRacuna is
            // still called and ends the process.
            if (XAns.szTransFlag == "01" || XAns.szTransFlag == "02" || XAns.szTransFlag == "99")
            {
                if (!uttp.XDbUpdtCtrl(cecr.szBlag, cecr.szRacun, XAns.szNumDatVrij, out szLocErrMSG))
                {
                    MessageBox.Show("Error - knjiženje sequece nije uspjelo!");
                }

                // These are copied into XAns before the saldo record is created, so it carries
                // this till and receipt.
                XAns.szUlaz = cecr.szUlaz;
                XAns.szBlagajna = cecr.szBlag;
                XAns.szRacun = cecr.szRacun;

                if (!uttp.XDbCreateSaldoXAns(1, out szLocErrMSG))
                {
                    MessageBox.Show("Error - knjiženje podataka u saldo nije uspjelo!");
                }

                utt.TrcLog("if", "Prije izlaska za IspisRacuna()");
                IspisRacuna();
            }
            else 
            {
                // Lines after this branch run only when the transaction is refused, because
                // IspisRacuna never returns.
                utt.TrcLog("else", "Odbijeno nije flag 01,02,99 -> Flag =" + XAns.szTransFlag);
                SetVisibleButtons(2);
                ShowStatusMsg("ERROR: "+ XAns.szMsgForDisp, 1);
                uttp.ZeroXAns();
            }

            utt.TrcLog(sOdgovor, "Response");

            txtPlacenoKartica.Text = XAns.szCardAssoc;

            // Once a reply gets past the length check, the result is always true, even when the
            // transaction was refused.
            return bBack;
        }

        /// <summary>
        /// Writes the "TRUE" info file, closes the port and ends the whole process with exit code
        /// 0. The form never returns control to whatever opened it.
        /// </summary>
        private void IspisRacuna()
        {
            //ispis je kod uspjesno obavljene transakcije 
            uttp.CreateInfoPosFile("TRUE", "ERSTE RACUN OK POS TRANSAKCION");
            if (ComPort.IsOpen)
                ComPort.Close();

            Environment.Exit(0);
        }



        /// <summary>
        /// Writes the "FALSE" info file, then closes only this form; the process keeps running.
        /// When visible, this button always reads IZLAZ, because modes 1 and 2 are the only ones
        /// that show it and both set that text.
        /// </summary>
        private void btnOdustani_Click(object sender, EventArgs e)
        {
            if (ComPort.IsOpen)
                ComPort.Close();

            uttp.CreateInfoPosFile("FALSE", "ERSTE CANCEL POS TRANSAKCION");
            Close();
        }

        private void btnRacun_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a modal dialog, kept on top, with the last request and the raw reply collected so
        /// far, for inspecting the exchange with the terminal.
        /// </summary>
        private void btnOdgovor_Click(object sender, EventArgs e)
        {
            KOMUNIKACIJA_SA_POS dlOdgovor = new KOMUNIKACIJA_SA_POS();
            dlOdgovor.sSendReceive = "REQUEST:" + Environment.NewLine;
            dlOdgovor.sSendReceive += sZahtjev + Environment.NewLine;
            dlOdgovor.sSendReceive += "RESPONSE:" + Environment.NewLine;
            dlOdgovor.sSendReceive += sOdgovor + Environment.NewLine;
            dlOdgovor.TopMost = true;
            dlOdgovor.ShowDialog();
        }

        /// <summary>
        /// Colour code 0 is green for success, 1 is red for errors, and any other value is blue;
        /// callers pass 2 for instructions.
        /// </summary>
        private void ShowStatusMsg(string sMsg, int iColor)
        {
            txtStatus.Text = sMsg;
            if (iColor == 0)
            {
                txtStatus.ForeColor = Color.Green;
            }
            else if (iColor == 1)
            {
                txtStatus.ForeColor = Color.Red;
            }
            else
            {
                txtStatus.ForeColor = Color.Blue;
            }
        }

        /// <summary>
        /// Any iTip outside 0 to 4 changes nothing. Only mode 4 moves the focus.
        /// </summary>
        private void SetVisibleButtons(int iTip)
        {
            //0.-Svi nevidljivi
            //1.-Odustani
            //2.-Odustani, Ponovi
            //3.-Ponovi
            //4.-Račun

            if (iTip == 0)
            {
                btnOdustani.Visible = false;
                btnPonovi.Visible = false;
                btnRacun.Visible = false;
            }
            else if (iTip == 1)
            {
                btnOdustani.Visible = true;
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

    }
}
