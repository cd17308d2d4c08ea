/*
 * Runs one card-terminal operation from a dialog over a serial port. On load it reads settings,
 * configures and opens the port, and picks a sale, reversal, total or end-of-day request from the
 * fifth character of tprn.szText0. Requests come from uttp and are written as text; replies arrive
 * on the serial thread, are passed to the UI thread and appended to sOdgovor. iModel and timer1
 * form a small state machine that sets the cursor, status text and buttons, while bPoc records
 * that the terminal has begun answering a sale or reversal. When the end marker arrives, the reply
 * is parsed into XAns and stored through uttp, and the operator leaves through a button that
 * writes a TRUE or FALSE info file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Ixletra

{
    public class PosZABA : Form
    {
        /// <summary>
        /// One port object serves the whole dialog; retry closes and reopens it, and the exit
        /// buttons close it before the form closes.
        /// </summary>
        System.IO.Ports.SerialPort ComPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Written on the serial event thread; each read replaces it, and the copy passed to
        /// SetText is what gets used.
        /// </summary>
        string InputData = String.Empty;
        
        /// <summary>
        /// The last request written, kept so the communication dialog can show it after the
        /// exchange.
        /// </summary>
        string sZahtjev = "";
        /// <summary>
        /// Every chunk received since the last request, concatenated; it is parsed and logged once
        /// the end marker arrives.
        /// </summary>
        string sOdgovor = "";
        
        /// <summary>
        /// State code read by timer1_Tick: 0 means failure or nothing to do; 1 and 2 mean a sale or
        /// reversal was just sent, and 10 and 20 mean the terminal is being waited on; 70/700 and
        /// 80/800 are the same pair for total and end of day. Only codes below 50 let SetText react
        /// to replies.
        /// </summary>
        int iModel;
        /// <summary>
        /// Set by SetText when a start marker arrives, and cleared before each send, so the end
        /// marker is honoured only after a start marker for the current request.
        /// </summary>
        bool bPoc;


        private System.ComponentModel.IContainer components;
        private TextBox txtSequnce;
        private Label lblDescription;
        private ToolTip toolTip1;
        private Timer timer1;
        private GroupBox groupBox1;
        private TextBox txtPlacenoKartica;
        private TextBox txtSifNpBlag;
        private Label label1;
        private Label label2;
        private TextBox txtStatus;
        private Label lblStatus;
        private Button btnRacun;
        private Button btnPonovi;
        private Button btnOdustani;
        private Button btnOdgovor;
        private Label label3;

        /// <summary>
        /// The handler is attached once here; reopening the port in btnPonovi_Click keeps it.
        /// </summary>
        public PosZABA()
        {
            InitializeComponent();

            ComPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(port_DataReceived_1);
        }

        /// <summary>
        /// Configures the port before opening it, sends the request the launch argument selects,
        /// and always starts timer1 at 100 ms so the first tick applies the matching button layout.
        /// </summary>
        private void PosZABA_Load(object sender, EventArgs e)
        {

            string s = String.Empty;
            // A failure here only shows the message; loading continues with whatever settings are
            // already present.
            if (!uttp.FillRegParams(tprn.szStr2 , out s))
            {
                MessageBox.Show(s);
            }
            s = String.Empty;
            // - ovde init port
            ComPort.Encoding = System.Text.Encoding.GetEncoding(1250);  // Croatian
            try
            {
                ComPort.PortName = cecr.sziPort_I.ToString();
                // The setting is read as four comma-separated parts. For example "9600,N,8,1"
                // gives 9600 baud, Parity.None, 8 data bits and StopBits.One; any other part count
                // leaves the port defaults in place.
                string[] comm = cecr.szParam_I.Trim().Split(',');
                if (comm.Count() == 4)
                {
                    ComPort.BaudRate = Convert.ToInt32(comm[0]);
                    // Apart from "N", the parity part must be a Parity member name or number for
                    // Enum.Parse; anything else throws, skips the handshake line, and is only
                    // shown in a message box.
                    if (comm[1] == "N")
                    {   ComPort.Parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), "None"); }
                    else
                    {   ComPort.Parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), comm[1].Trim()); }
                    ComPort.DataBits = Convert.ToInt16(comm[2]);
                    // Apart from "1", the stop-bits part is parsed as a StopBits name or number,
                    // so "2" or "Two" both give StopBits.Two.
                    if (comm[3] == "1")
                    {   ComPort.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), "One"); }
                    else
                    {   ComPort.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), comm[3].Trim()); }
                 }
                ComPort.Handshake = (System.IO.Ports.Handshake)Enum.Parse(typeof(System.IO.Ports.Handshake), "None");
            }
            catch (Exception emsg)
            {   MessageBox.Show(emsg.Message.ToString()); }
            txtSequnce.Text = cecr.iSequentNum.ToString("0000");
            bPoc = false;

            string sMsg = String.Empty;
            // Open failures are caught inside OpenSerPort, so the IsOpen check below is what
            // detects them.
            OpenSerPort();
            if (ComPort.IsOpen)
            {
                // Reads the fifth character of the argument, so tprn.szText0 must have at least
                // five characters.
                if (tprn.szText0[4] == 'R')
                {
                    txtSifNpBlag.Text = cecr.szNpSif;
                    this.Text = "KNJIŽENJE RAČUNA (ZABA POS UREĐAJ)";
                    // The request is written before the form is shown; iModel 1 makes the first
                    // tick start the 10-second wait for the card.
                    if (SendRacunRequest(out sMsg))
                        iModel = 1;
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(sMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'S')
                {
                    txtSifNpBlag.Text = "STORNO";
                    this.Text = "STORNO ZADNJE TRANSAKCIJE (ZABA POS UREĐAJ)";
                    if (SendStornoRequest(out sMsg))
                        iModel = 2;
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(sMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'T')
                {
                    txtSifNpBlag.Text = "TOTAL";
                    // Total and end-of-day sends report no result, so the state is set before
                    // sending and a write error only shows a message.
                    iModel = 70;
                    this.Text = "TOTAL (ZABA POS UREĐAJ)";
                    SendTotalRequest();
                }
                else if (tprn.szText0[4] == 'E')
                {
                    txtSifNpBlag.Text = "KRAJ DANA";
                    iModel = 80;
                    this.Text = "KRAJ DANA - TOTAL (ZABA POS UREĐAJ)";
                    SendEndDayRequest();
                }
                else
                {
                    iModel = 0;
                    this.Text = "ERROR - NE POSTOJEĆI POSTUPAK ZA POS UREĐAJ";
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

            // The short first interval lets the form appear before the tick switches buttons and
            // the cursor.
            timer1.Interval = 100;
            timer1.Enabled = true;
        }

        /// <summary>
        /// The timer is stopped on entry, so it fires again only where a branch re-arms it. Example
        /// for a sale: tick with 1 shows the card prompt, sets 10 and waits 10 s; the next tick
        /// with 10 shows only the retry button, unless SetText has already stretched the wait to 90
        /// s or stopped it.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            Cursor.Current = Cursors.Default;
            // Failed send or closed port: show only the exit button so the operator can leave.
            if (iModel == 0)
            {
                SetVisibleButtons(1);
                return;
            }
            if (iModel == 1)
            {
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                SetVisibleButtons(0);
                timer1.Interval = 10000;
                timer1.Enabled = true;
                iModel = 10;
                ShowStatusMsg("STAVITE KARTICU U POS UREĐAJ !", 2);
                return;
            }

              if (iModel == 10)
            {
                SetVisibleButtons(3);
                ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE TRANSAKCIJE NA POS UREĐAJU !", 2);
                return;
            }
              if (iModel == 2)
              {
                  Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                  SetVisibleButtons(0);
                  timer1.Interval = 10000;
                  timer1.Enabled = true;
                  iModel = 20;
                  ShowStatusMsg("STAVITE KARTICU U POS UREĐAJ !", 2);
                  return;
              }

              if (iModel == 20)
              {
                  SetVisibleButtons(3);
                  ShowStatusMsg("PRIČEKAJTE ISPIS POTVRDE STORNA TRANSAKCIJE NA POS UREĐAJU !", 2);
                  return;
              }
              if (iModel == 70)
              {
                  Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                  SetVisibleButtons(0);
                  timer1.Interval = 10000;
                  timer1.Enabled = true;
                  iModel = 700;
                  ShowStatusMsg("PRIČEKAJTE ISPIS TOTALA NA POS UREĐAJU !", 2);
                  return;
              }
              // Total and end of day never parse a reply (iModel is not below 50), so after 10 s
              // the dialog just offers exit and retry.
              if (iModel == 700)
              {
                  SetVisibleButtons(2);
                  return;
              }
              if (iModel == 80)
              {
                  Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                  SetVisibleButtons(0);
                  timer1.Interval = 10000;
                  timer1.Enabled = true;
                  iModel = 800;
                  ShowStatusMsg("PRIČEKAJTE ISPIS KRAJA DANA NA POS UREĐAJU !", 2);
                  return;
              }
              if (iModel == 800)
              {
                  SetVisibleButtons(2);
              }
              

        }
       
        /// <summary>
        /// Releases the container that owns the tooltip and timer; the serial port is not added to
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout; the three action buttons start hidden and the window has no control
        /// box, so the dialog is left only through the exit or RAČUN button, each of which writes
        /// the info file.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            txtSequnce = new System.Windows.Forms.TextBox();
            lblDescription = new System.Windows.Forms.Label();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            timer1 = new System.Windows.Forms.Timer(components);
            groupBox1 = new System.Windows.Forms.GroupBox();
            label3 = new System.Windows.Forms.Label();
            btnOdgovor = new System.Windows.Forms.Button();
            txtStatus = new System.Windows.Forms.TextBox();
            lblStatus = new System.Windows.Forms.Label();
            txtPlacenoKartica = new System.Windows.Forms.TextBox();
            txtSifNpBlag = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            btnRacun = new System.Windows.Forms.Button();
            btnPonovi = new System.Windows.Forms.Button();
            btnOdustani = new System.Windows.Forms.Button();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // txtSequnce
            // 
            txtSequnce.BackColor = System.Drawing.Color.SkyBlue;
            txtSequnce.Enabled = false;
            txtSequnce.Location = new System.Drawing.Point(595, 18);
            txtSequnce.Name = "txtSequnce";
            txtSequnce.Size = new System.Drawing.Size(91, 20);
            txtSequnce.TabIndex = 28;
            txtSequnce.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblDescription
            // 
            lblDescription.AutoSize = true;
            lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 238);
            lblDescription.Location = new System.Drawing.Point(550, 19);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new System.Drawing.Size(39, 15);
            lblDescription.TabIndex = 0;
            lblDescription.Text = "SEQ.";

            // timer1
            // 
            timer1.Tick += new EventHandler(timer1_Tick);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(btnOdgovor);
            groupBox1.Controls.Add(txtStatus);
            groupBox1.Controls.Add(lblStatus);
            groupBox1.Controls.Add(txtPlacenoKartica);
            groupBox1.Controls.Add(txtSifNpBlag);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(txtSequnce);
            groupBox1.Controls.Add(lblDescription);
            groupBox1.Location = new System.Drawing.Point(6, 1);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(694, 148);
            groupBox1.TabIndex = 31;
            groupBox1.TabStop = false;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(349, 21);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(154, 13);
            label3.TabIndex = 36;
            label3.Text = "Verzija ZABA POS: 07.12.2017";

            // btnOdgovor
            // 
            btnOdgovor.BackColor = System.Drawing.Color.SkyBlue;
            btnOdgovor.Location = new System.Drawing.Point(345, 35);
            btnOdgovor.Name = "btnOdgovor";
            btnOdgovor.Size = new System.Drawing.Size(162, 23);
            btnOdgovor.TabIndex = 35;
            btnOdgovor.Text = "KOMUNIKACIJA SA POS-om";
            btnOdgovor.UseVisualStyleBackColor = false;
            btnOdgovor.Click += new System.EventHandler(btnOdgovor_Click);
            // 
            // txtStatus
            // 
            txtStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            txtStatus.ForeColor = System.Drawing.Color.DarkBlue;
            txtStatus.Location = new System.Drawing.Point(168, 89);
            txtStatus.Multiline = true;
            txtStatus.Name = "txtStatus";
            txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            txtStatus.Size = new System.Drawing.Size(518, 53);
            txtStatus.TabIndex = 35;
            // 
            // lblStatus
            // 
            lblStatus.AutoSize = true;
            lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            lblStatus.Location = new System.Drawing.Point(26, 94);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(143, 15);
            lblStatus.TabIndex = 34;
            lblStatus.Text = "STATUS ODGOVORA:";
            // 
            // txtPlacenoKartica
            // 
            txtPlacenoKartica.BackColor = System.Drawing.Color.White;
            txtPlacenoKartica.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
            txtPlacenoKartica.Location = new System.Drawing.Point(168, 62);
            txtPlacenoKartica.Name = "txtPlacenoKartica";
            txtPlacenoKartica.ReadOnly = true;
            txtPlacenoKartica.Size = new System.Drawing.Size(518, 24);
            txtPlacenoKartica.TabIndex = 33;
            // 
            // txtSifNpBlag
            // 
            txtSifNpBlag.BackColor = System.Drawing.Color.SkyBlue;
            txtSifNpBlag.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
            txtSifNpBlag.Location = new System.Drawing.Point(168, 14);
            txtSifNpBlag.Name = "txtSifNpBlag";
            txtSifNpBlag.ReadOnly = true;
            txtSifNpBlag.Size = new System.Drawing.Size(146, 24);
            txtSifNpBlag.TabIndex = 32;
            txtSifNpBlag.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            label1.Location = new System.Drawing.Point(21, 67);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(148, 15);
            label1.TabIndex = 31;
            label1.Text = "PLAĆENO KARTICOM:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            label2.Location = new System.Drawing.Point(6, 19);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(163, 15);
            label2.TabIndex = 30;
            label2.Text = "ODABRANO BLAGAJNIK:";
            // 
            // btnRacun
            // 
            btnRacun.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            btnRacun.Location = new System.Drawing.Point(601, 155);
            btnRacun.Name = "btnRacun";
            btnRacun.Size = new System.Drawing.Size(91, 45);
            btnRacun.TabIndex = 32;
            btnRacun.Text = "RAČUN";
            btnRacun.UseVisualStyleBackColor = true;
            btnRacun.Visible = false;
            btnRacun.Click += new System.EventHandler(btnRacun_Click);
            // 
            // btnPonovi
            // 
            btnPonovi.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            btnPonovi.Location = new System.Drawing.Point(397, 155);
            btnPonovi.Name = "btnPonovi";
            btnPonovi.Size = new System.Drawing.Size(91, 45);
            btnPonovi.TabIndex = 33;
            btnPonovi.Text = "PONOVI";
            btnPonovi.UseVisualStyleBackColor = true;
            btnPonovi.Visible = false;
            btnPonovi.Click += new System.EventHandler(btnPonovi_Click);
            // 
            // btnOdustani
            // 
            btnOdustani.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            btnOdustani.Location = new System.Drawing.Point(6, 155);
            btnOdustani.Name = "btnOdustani";
            btnOdustani.Size = new System.Drawing.Size(106, 45);
            btnOdustani.TabIndex = 34;
            btnOdustani.Text = "ODUSTANI";
            btnOdustani.UseVisualStyleBackColor = true;
            btnOdustani.Visible = false;
            btnOdustani.Click += new System.EventHandler(btnOdustani_Click);
            // 
            // PosZABA
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.SkyBlue;
            ClientSize = new System.Drawing.Size(704, 203);
            ControlBox = false;
            Controls.Add(btnOdustani);
            Controls.Add(btnPonovi);
            Controls.Add(btnRacun);
            Controls.Add(groupBox1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PosZABA";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "ZABA POS";
            Load += new System.EventHandler(PosZABA_Load);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);

        }

        /// <summary>
        /// Closes and reopens the port, then resends the request chosen by the same launch
        /// character, with the same state codes as loading; the window title is left as loading set
        /// it.
        /// </summary>
        private void btnPonovi_Click(object sender, EventArgs e)
        {
            if (ComPort.IsOpen)
                ComPort.Close();

            string sMsg = String.Empty;
            OpenSerPort();
            if (ComPort.IsOpen)
            {
                if (tprn.szText0[4] == 'R')
                {
                    if (SendRacunRequest(out sMsg))
                        iModel = 1;
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(sMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'S')
                {
                    if (SendStornoRequest(out sMsg))
                        iModel = 2;
                    else
                    {
                        iModel = 0;
                        ShowStatusMsg(sMsg, 1);
                    }
                }
                else if (tprn.szText0[4] == 'T')
                {
                    iModel = 70;
                    SendTotalRequest();
                }
                else if (tprn.szText0[4] == 'E')
                {
                    iModel = 80;
                    SendEndDayRequest();
                }                
                else
                {
                    iModel = 0;
                    utt.TrcLog("Error Ixletra -> on Ponovi iModel="+ iModel.ToString(), " Error iModel");
                    ShowStatusMsg("TRAŽENI ZAHTJEV NIJE PREDVIĐEN", 1);
                }                
            }
            else
            {
                iModel = 0;
                ShowStatusMsg("ERROR RS232 PORT NIJE OTVOREN", 1);
                utt.TrcLog("ERROR RS232 PORT NIJE OTVOREN", "GREŠKA KOD OTVARANJA PORTA ?");
            }

            // A 50 ms tick then moves straight into the waiting state for the resent request.
            timer1.Interval = 50;
            timer1.Enabled = true;
        }

        /// <summary>
        /// Failures are only shown; callers check ComPort.IsOpen to see whether opening worked.
        /// </summary>
        private void OpenSerPort()
        {
            try
            {
                ComPort.Open();
            }
            catch (Exception emsg)
            {   MessageBox.Show(emsg.Message.ToString()); }
        }

        /// <summary>
        /// Returns false without writing if uttp cannot build the request, passing its message out
        /// in sMsg; a write failure returns false with sMsg empty, after a message box and a log
        /// line.
        /// </summary>
        private bool SendRacunRequest(out string sMsg)
        {
            sMsg = String.Empty;
            if (!uttp.GetRequestRacun(out sZahtjev , out sMsg))
            {   return false;   }
            utt.TrcLog(sZahtjev, "Request Racun");

            // Clears the parsed answer and the received text, and resets bPoc, before writing, so
            // a reply is matched only to this request.
            uttp.ZeroXAns();
            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception emsg)
            {
                MessageBox.Show(emsg.Message.ToString());
                utt.TrcLog("Error ZABA Request za Račun ", emsg.Message.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same sequence as SendRacunRequest, using the reversal request from uttp.
        /// </summary>
        private bool SendStornoRequest(out string sMsg)
        {
            sMsg = String.Empty;
            if (!uttp.GetRequestStorno(out sZahtjev, out sMsg))
            { return false; }
            utt.TrcLog(sZahtjev, "Request Storno racuna");

            uttp.ZeroXAns();
            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception emsg)
            {
                MessageBox.Show(emsg.Message.ToString());
                utt.TrcLog("Error ZABA Request za Storno Računa ", emsg.Message.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// The request string comes straight from uttp with no failure path, and XAns is not
        /// cleared because the reply is never parsed.
        /// </summary>
        private void SendTotalRequest()
        {
            sZahtjev = uttp.GetRequestTotalStr();
            utt.TrcLog(sZahtjev, "ZABA Request Total");
            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception emsg)
            {
                MessageBox.Show(emsg.Message.ToString());
                utt.TrcLog("Error ZABA Request za total ", emsg.Message.ToString());                
            }
        }
        private void SendEndDayRequest()
        {
            sZahtjev = uttp.GetRequestReconcStr();
            utt.TrcLog(sZahtjev, "ZABA RECONCILIATION (KRAJ DANA) Request:");
            sOdgovor = String.Empty;
            bPoc = false;
            try
            {
                ComPort.Write(sZahtjev);
            }
            catch (Exception emsg)
            {
                MessageBox.Show(emsg.Message.ToString());
                utt.TrcLog("Error ZABA RECONCILIATION (KRAJ DANA) Request: ", emsg.Message.ToString());
            }
        }

        /// <summary>
        /// Runs on a serial-port thread, so the text is handed to SetText through BeginInvoke
        /// instead of touching controls here.
        /// </summary>
        private void port_DataReceived_1(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            InputData = ComPort.ReadExisting();
            if (InputData != String.Empty)
            {
                this.BeginInvoke(new SetTextCallback(SetText), new object[] { InputData });
            }
        }
        // delegate declaration
        internal delegate void SerialDataReceivedEventHandlerDelegate(
          object sender, System.IO.Ports.SerialDataReceivedEventArgs e);
        /// <summary>
        /// Matches SetText's signature for the BeginInvoke call above.
        /// </summary>
        delegate void SetTextCallback(string text);

        /// <summary>
        /// Runs on the UI thread for every received chunk. Markers are looked for only in the new
        /// chunk, while sOdgovor keeps the whole reply. A start marker stretches the wait to 90 s;
        /// cecr.szEsc21 before a start marker forces a tick in 100 ms, which shows the retry
        /// button; cecr.szEsc3 after a start marker ends the exchange.
        /// </summary>
        private void SetText(string text)
        {
            sOdgovor += text;
            if (!bPoc   &&   iModel < 50)
            {
                if (text.IndexOf(cecr.szEsc6) != -1 || text.IndexOf(cecr.szEsc2) != -1)
                {
                    bPoc = true;
                    timer1.Enabled = false;
                    timer1.Interval = 90000;
                    timer1.Enabled = true;
                    ShowStatusMsg("Pratite ekran na POS uređaju i pričekajte ispis potvrde o transakciji!", 2);
                }
                // Może primi NAC odmah
                else if (text.IndexOf(cecr.szEsc21) != -1)
                {
                    timer1.Enabled = false;
                    timer1.Interval = 100;
                    timer1.Enabled = true;
                    ShowStatusMsg("Error POS device return NAC char(21): molimo ponovite knjiženje!", 1);
                    utt.TrcLog(sOdgovor, "Response Error POS device return NAC char(21)");
                    return;
                }
            }
            // The timer is stopped so no later tick overrides the buttons set by IfParseFor;
            // cecr.szEsc6 is then written back to the terminal after parsing.
            if (bPoc   &&   iModel < 50  &&  text.IndexOf(cecr.szEsc3) != -1)
            {
                timer1.Enabled = false;
                IfParseFor(sOdgovor);
                ComPort.Write(cecr.szEsc6);
            }
        }

        /// <summary>
        /// Fills XAns from the full reply through uttp. An application identifier of "10" updates
        /// the sequence and saldo records and offers the RAČUN button; any other value shows the
        /// rejection in red with exit and retry. Database failures only raise a message box and do
        /// not change the buttons.
        /// </summary>
        private bool IfParseFor(string sReceive)
        {
            bool bRet = true;
            string sMsg = String.Empty;
            uttp.ParsePosAnswer(sReceive);
            uttp.LockSequence("N");
           
            if (XAns.szAppIdent == "10")
            {
                if (!uttp.XDbUpdtCtrl(cecr.szBlag, cecr.szRacun, XAns.szNumDatVrij, out sMsg))
                {   MessageBox.Show("Error - knjiženje sequece nije uspjelo!"); }
                // These fields are copied into XAns before XDbCreateSaldoXAns, which is given only
                // a number and an out message.
                XAns.szUlaz = cecr.szUlaz;
                XAns.szBlagajna = cecr.szBlag;
                XAns.szRacun = cecr.szRacun;
                if (!uttp.XDbCreateSaldoXAns(0, out sMsg))
                {   MessageBox.Show("Error - knjiženje podataka u saldo nije uspjelo!");    }
                SetVisibleButtons(4);
                ShowStatusMsg(XAns.szMsgForDisp, 0);
           }
            else
            {
                SetVisibleButtons(2);
                ShowStatusMsg("ODBIJENO: " + XAns.szMsgForDisp, 1);
            }

            utt.TrcLog(sOdgovor, "Response");
            txtPlacenoKartica.Text = XAns.szCardAssoc;            
            return bRet;
        }

        /// <summary>
        /// Closes the port first, then records a FALSE result so the caller sees the operation as
        /// cancelled.
        /// </summary>
        private void btnOdustani_Click(object sender, EventArgs e)
        {
            if (ComPort.IsOpen)
                ComPort.Close();
            uttp.CreateInfoPosFile("FALSE" , "ZABA CANCEL POS TRANSAKCION");
            Close();
        }

        /// <summary>
        /// Shown only after an accepted reply; records a TRUE result before closing.
        /// </summary>
        private void btnRacun_Click(object sender, EventArgs e)
        {
            if (ComPort.IsOpen)
                ComPort.Close();
            uttp.CreateInfoPosFile("TRUE", "ZABA RACUN OK POS TRANSAKCION");
            Close();

        }

        

        /// <summary>
        /// Shows the last request and the text received so far in a modal dialog, without touching
        /// the port or the state.
        /// </summary>
        private void btnOdgovor_Click(object sender, EventArgs e)
        {
            KOMUNIKACIJA_SA_POS dlOdgovor = new KOMUNIKACIJA_SA_POS() { sSendReceive = "REQUEST:" + Environment.NewLine };
            dlOdgovor.sSendReceive += sZahtjev + Environment.NewLine;
            dlOdgovor.sSendReceive += "RESPONSE:" + Environment.NewLine;
            dlOdgovor.sSendReceive += sOdgovor + Environment.NewLine;
            dlOdgovor.TopMost = true;
            dlOdgovor.ShowDialog();
        }

        /// <summary>
        /// Colour code: 0 green, 1 red, anything else blue.
        /// </summary>
        private void ShowStatusMsg( string sMsg , int iColor)
        {
            txtStatus.Text = sMsg;
            if (iColor == 0)
            { txtStatus.ForeColor = System.Drawing.Color.Green;    }
            else if (iColor == 1)
            {   txtStatus.ForeColor = System.Drawing.Color.Red;     }
            else
            {   txtStatus.ForeColor = System.Drawing.Color.Blue;    }
        }
        /// <summary>
        /// Layouts: 0 hides all three buttons; 1 shows exit only; 2 shows exit and retry; 3 shows
        /// retry only; 4 shows RAČUN only and focuses it. Other values change nothing. Layouts 1
        /// and 2 rename the cancel button to IZLAZ, and that text stays.
        /// </summary>
        private void SetVisibleButtons(int iTip)
        {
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
