using System;
using System.Windows.Forms;

namespace Ixletra
{
    public class KOMUNIKACIJA_SA_POS : Form
    {
        public string sSendReceive = "";
        private TextBox txtSendReceive;

        public KOMUNIKACIJA_SA_POS()
        {
            txtSendReceive = new TextBox();
            txtSendReceive.Name = "txtSendReceive";
            txtSendReceive.Multiline = true;
            txtSendReceive.ReadOnly = true;
            txtSendReceive.ScrollBars = ScrollBars.Both;
            txtSendReceive.Dock = DockStyle.Fill;
            Controls.Add(txtSendReceive);
            ClientSize = new System.Drawing.Size(640, 300);
            Name = "KOMUNIKACIJA_SA_POS";
            Text = "KOMUNIKACIJA SA POS-om";
            StartPosition = FormStartPosition.CenterScreen;
            Load += new EventHandler(KOMUNIKACIJA_SA_POS_Load);
        }

        private void KOMUNIKACIJA_SA_POS_Load(object sender, EventArgs e)
        {
            txtSendReceive.Text = sSendReceive;
        }
    }
}
