/*
 * Starts the program for one request given on the command line. The first argument is trimmed and
 * upper-cased, and its first four letters pick the form to run. The second argument is kept
 * trimmed. Both are stored in tprn before uttp.CheckAndDeletePosFiles runs. An unknown request is
 * logged and shown, and the program ends without opening a window.
 */
using System;
using System.Windows.Forms;

namespace Ixletra
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            tprn.szText0 = (args.Length > 0) ? args[0].Trim().ToUpper() : "";
            tprn.szText2 = (args.Length > 1) ? args[1].Trim() : "";
            uttp.CheckAndDeletePosFiles();

            Form form = null;
            if (tprn.szText0.Length == 5)
            {
                string sPrefix = tprn.szText0.Substring(0, 4);
                // The exact TBLGC test must come before the TBLG prefix test, which would
                // otherwise catch it and open PosTEYA; for example, TBLGR opens PosTEYA and TBLGC
                // opens CfgTEYA.
                if (sPrefix == "ZBLG") form = new PosZABA();
                else if (sPrefix == "EBLG") form = new PosERSTE();
                else if (sPrefix == "PBLG") form = new PosERSTE_PAYTEN();
                else if (tprn.szText0 == "TBLGC") form = new CfgTEYA();
                else if (sPrefix == "TBLG") form = new PosTEYA();
            }
            if (form == null)
            {
                utt.TrcLog("Error Ixletra -> arg[0] = " + tprn.szText0, " Use ZBLG?, EBLG?, PBLG?, TBLG? (R=Račun, S=Storno, T=Total, E=END DAY) or TBLGC");
                MessageBox.Show("Nepoznati zahtjev: " + tprn.szText0 + Environment.NewLine + "Ixletra.exe ZBLG?|EBLG?|PBLG?|TBLG?|TBLGC [blagajna|racun|npSif|iznos|ulaz|pom]");
                return;
            }
            Application.Run(form);
        }
    }
}
