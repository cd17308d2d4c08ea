namespace Ixletra
{
    partial class PosERSTE_PAYTEN : System.Windows.Forms.Form
    {
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtSequnce;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtPlacenoKartica;
        private System.Windows.Forms.TextBox txtSifNpBlag;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnRacun;
        private System.Windows.Forms.Button btnPonovi;
        private System.Windows.Forms.Button btnOdustani;
        private System.Windows.Forms.Button btnOdgovor;
        private System.Windows.Forms.Label label3;

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtSequnce = new System.Windows.Forms.TextBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnOdgovor = new System.Windows.Forms.Button();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.txtPlacenoKartica = new System.Windows.Forms.TextBox();
            this.txtSifNpBlag = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnRacun = new System.Windows.Forms.Button();
            this.btnPonovi = new System.Windows.Forms.Button();
            this.btnOdustani = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtSequnce
            // 
            this.txtSequnce.BackColor = System.Drawing.Color.SkyBlue;
            this.txtSequnce.Enabled = false;
            this.txtSequnce.Location = new System.Drawing.Point(595, 18);
            this.txtSequnce.Name = "txtSequnce";
            this.txtSequnce.Size = new System.Drawing.Size(91, 20);
            this.txtSequnce.TabIndex = 28;
            this.txtSequnce.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblDescription.Location = new System.Drawing.Point(550, 19);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(39, 15);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "SEQ.";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.btnOdgovor);
            this.groupBox1.Controls.Add(this.txtStatus);
            this.groupBox1.Controls.Add(this.lblStatus);
            this.groupBox1.Controls.Add(this.txtPlacenoKartica);
            this.groupBox1.Controls.Add(this.txtSifNpBlag);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtSequnce);
            this.groupBox1.Controls.Add(this.lblDescription);
            this.groupBox1.Location = new System.Drawing.Point(6, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(694, 169);
            this.groupBox1.TabIndex = 31;
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(349, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(166, 13);
            this.label3.TabIndex = 36;
            this.label3.Text = "Ver-1: PAYTEN POS: 24.03.2018\r\n";
            // 
            // btnOdgovor
            // 
            this.btnOdgovor.BackColor = System.Drawing.Color.SkyBlue;
            this.btnOdgovor.Location = new System.Drawing.Point(345, 35);
            this.btnOdgovor.Name = "btnOdgovor";
            this.btnOdgovor.Size = new System.Drawing.Size(173, 23);
            this.btnOdgovor.TabIndex = 35;
            this.btnOdgovor.Text = "KOMUNIKACIJA SA POS-om";
            this.btnOdgovor.UseVisualStyleBackColor = false;
            this.btnOdgovor.Click += new System.EventHandler(this.btnOdgovor_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtStatus.ForeColor = System.Drawing.Color.DarkBlue;
            this.txtStatus.Location = new System.Drawing.Point(168, 89);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtStatus.Size = new System.Drawing.Size(518, 74);
            this.txtStatus.TabIndex = 35;
            this.txtStatus.WordWrap = false;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblStatus.Location = new System.Drawing.Point(26, 94);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(143, 15);
            this.lblStatus.TabIndex = 34;
            this.lblStatus.Text = "STATUS ODGOVORA:";
            // 
            // txtPlacenoKartica
            // 
            this.txtPlacenoKartica.BackColor = System.Drawing.Color.White;
            this.txtPlacenoKartica.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtPlacenoKartica.Location = new System.Drawing.Point(168, 62);
            this.txtPlacenoKartica.Name = "txtPlacenoKartica";
            this.txtPlacenoKartica.ReadOnly = true;
            this.txtPlacenoKartica.Size = new System.Drawing.Size(518, 24);
            this.txtPlacenoKartica.TabIndex = 33;
            // 
            // txtSifNpBlag
            // 
            this.txtSifNpBlag.BackColor = System.Drawing.Color.SkyBlue;
            this.txtSifNpBlag.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.txtSifNpBlag.Location = new System.Drawing.Point(168, 14);
            this.txtSifNpBlag.Name = "txtSifNpBlag";
            this.txtSifNpBlag.ReadOnly = true;
            this.txtSifNpBlag.Size = new System.Drawing.Size(146, 24);
            this.txtSifNpBlag.TabIndex = 32;
            this.txtSifNpBlag.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(21, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(148, 15);
            this.label1.TabIndex = 31;
            this.label1.Text = "PLAĆENO KARTICOM:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label2.Location = new System.Drawing.Point(6, 19);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(163, 15);
            this.label2.TabIndex = 30;
            this.label2.Text = "ODABRANO BLAGAJNIK:";
            // 
            // btnRacun
            // 
            this.btnRacun.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnRacun.Location = new System.Drawing.Point(601, 176);
            this.btnRacun.Name = "btnRacun";
            this.btnRacun.Size = new System.Drawing.Size(91, 45);
            this.btnRacun.TabIndex = 32;
            this.btnRacun.Text = "RAČUN";
            this.btnRacun.UseVisualStyleBackColor = true;
            this.btnRacun.Visible = false;
            this.btnRacun.Click += new System.EventHandler(this.btnRacun_Click);
            // 
            // btnPonovi
            // 
            this.btnPonovi.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnPonovi.Location = new System.Drawing.Point(397, 176);
            this.btnPonovi.Name = "btnPonovi";
            this.btnPonovi.Size = new System.Drawing.Size(91, 45);
            this.btnPonovi.TabIndex = 33;
            this.btnPonovi.Text = "PONOVI";
            this.btnPonovi.UseVisualStyleBackColor = true;
            this.btnPonovi.Visible = false;
            this.btnPonovi.Click += new System.EventHandler(this.btnPonovi_Click);
            // 
            // btnOdustani
            // 
            this.btnOdustani.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnOdustani.Location = new System.Drawing.Point(6, 176);
            this.btnOdustani.Name = "btnOdustani";
            this.btnOdustani.Size = new System.Drawing.Size(106, 45);
            this.btnOdustani.TabIndex = 34;
            this.btnOdustani.Text = "ODUSTANI";
            this.btnOdustani.UseVisualStyleBackColor = true;
            this.btnOdustani.Visible = false;
            this.btnOdustani.Click += new System.EventHandler(this.btnOdustani_Click);
            // 
            // PosERSTE_PAYTEN
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.SkyBlue;
            this.ClientSize = new System.Drawing.Size(704, 225);
            this.ControlBox = false;
            this.Controls.Add(this.btnOdustani);
            this.Controls.Add(this.btnPonovi);
            this.Controls.Add(this.btnRacun);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PosERSTE_PAYTEN";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ERSTE PAYTEN POS";
            this.Load += new System.EventHandler(this.PosERSTE_PAYTEN_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
