using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Reflection;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Ixletra.Tests
{
    // Starts Ixletra's own Main and works its form by control names. Every Main runs on one thread,
    // as in the program, since Mono posts the forms' async continuations to the first UI thread.
    class FormRunner
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Each Main is queued with the event that its runner's Result and CloseForms wait on.
        /// </summary>
        static readonly BlockingCollection<Tuple<string[], ManualResetEvent>> mains = new BlockingCollection<Tuple<string[], ManualResetEvent>>();
        // Mono's System.Web, once it encodes a URL in a non-default AppDomain such as the test host's,
        // puts its web configuration in place of the client one that holds Ixletra's connection string.
        static readonly FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Read once, when the class is first used, so KeepClientConfiguration can restore it after
        /// System.Web has replaced it.
        /// </summary>
        static readonly object clientConfiguration = configSystem.GetValue(null);
        // Mono lists a form in Application.OpenForms from its Load on, and sets this once Load has run and the form is shown.
        static readonly FieldInfo shown = typeof(Form).GetField("shown_raised", BindingFlags.Instance | BindingFlags.NonPublic);
        static FormRunner last;
        public Form Form;
        ManualResetEvent ended = new ManualResetEvent(false);

        static FormRunner()
        {
            new Thread(() =>
            {
                foreach (Tuple<string[], ManualResetEvent> main in mains.GetConsumingEnumerable())
                {
                    // Runs the program's Main with the test's arguments and blocks until its forms
                    // have closed. Only then is ended set.
                    typeof(PosZABA).Assembly.EntryPoint.Invoke(null, new object[] { main.Item1 });
                    main.Item2.Set();
                }
            }) { IsBackground = true }.Start();
        }

        public static void KeepClientConfiguration()
        {
            configSystem.SetValue(null, clientConfiguration);
        }

        static string FindRoot(string dir)
        {
            // Walks up from the test binaries to the folder holding db/schema.sql. TrimEnd is
            // needed because GetDirectoryName of a path ending in '/' only drops the slash.
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static FormRunner Main(params string[] args)
        {
            // Removes the previous result, so Result reads only what this run writes.
            File.Delete("C:\\1XSERVIS\\" + args[0] + ".POS");
            Stubs.SerialEvents.Start();
            // Forms open before this Main are listed, so WaitForm picks the one this Main opens.
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            FormRunner runner = new FormRunner();
            mains.Add(Tuple.Create(args, runner.ended));
            last = runner;
            runner.Form = WaitForm(f => !before.Contains(f));
            return runner;
        }

        public static Form WaitForm(Func<Form, bool> which)
        {
            Form form = null;
            // Being listed is not enough, because a form is listed from Load on. The shown flag
            // waits for Load to finish.
            Wait(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(which)) != null && (bool)shown.GetValue(form), 20);
            return form;
        }

        // Closes what a failed test left open, the newest form first (a modal one ends its own loop), until its Main has returned.
        public static void CloseForms()
        {
            Wait(() =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                // Closing goes through BeginInvoke on the form's own thread. A form whose handle
                // is already gone throws, and that is ignored. One form is closed per pass, the
                // newest first.
                try { form?.BeginInvoke(new Action(form.Close)); } catch (Exception) { }
                // Here last == null means no Main was ever started.
                return last == null || last.ended.WaitOne(100);
            }, 20);
        }

        static void Wait(Func<bool> condition, int seconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // A failed Assert ends the test once the time is up. The condition is polled every
                // 50 ms.
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(50);
            }
        }

        public T Read<T>(Func<Form, T> read)
        {
            // The form belongs to the Main thread, so every read and write is marshalled there and
            // waits for the result.
            return (T)Form.Invoke(new Func<T>(() => read(Form)));
        }

        public string Text(string name)
        {
            // Find searches nested controls too. A name that matches nothing throws on [0].
            return Read(f => f.Controls.Find(name, true)[0].Text);
        }

        public bool Visible(string name)
        {
            return Read(f => f.Controls.Find(name, true)[0].Visible);
        }

        public void WaitFor(string button, int seconds = 20)
        {
            Wait(() => Visible(button), seconds);
        }

        public void Set(string name, string text)
        {
            Read(f => f.Controls.Find(name, true)[0].Text = text);
        }

        public void Press(string button)
        {
            // BeginInvoke rather than Invoke: a click that opens a modal dialog or closes the form
            // would keep Invoke waiting until that handler returns.
            Form.BeginInvoke(new Action(() => ((Button)Form.Controls.Find(button, true)[0]).PerformClick()));
        }

        // Closes a dialog over the form and waits until its ShowDialog has returned: a modal loop sees the close
        // only after the next message, and one that handles the form's next click would leave the form's own loop running.
        public void CloseDialog(Form dialog)
        {
            dialog.Invoke(new Action(dialog.Close));
            // The dialog's handle is destroyed once its ShowDialog has ended.
            WaitUntil(f => !dialog.IsHandleCreated);
        }

        public void WaitUntil(Func<Form, bool> condition, int seconds = 20)
        {
            Wait(() => Read(condition), seconds);
        }

        public string Result(int seconds = 10)
        {
            Assert.True(ended.WaitOne(seconds * 1000), "form did not close");
            // The result file is named after the action in tprn.szText0.
            return File.ReadAllText("C:\\1XSERVIS\\" + tprn.szText0 + ".POS").Trim();
        }

        public string Click(string button)
        {
            Press(button);
            return Result();
        }

        public static void SetRegistry(params string[] namesAndValues)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELNOTRA_DG\xprog\ECRPOS Control"))
            {
                // Names and values alternate. An odd count throws on the last name.
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    rk.SetValue(namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        public static DataTable Query(string sql)
        {
            SqlHelper sqlHelper = new SqlHelper();
            sqlHelper.OpenConnection();
            DataTable dataTable = sqlHelper.ExecuteDataTable(sql, CommandType.Text);
            sqlHelper.CloseConnection();
            return dataTable;
        }

        // The BILL argument for a bill that NewBills made.
        public static string Bill(string sDesk, string sRacun, string sIznos)
        {
            // For example, desk 123456, bill 00005001 and 10.00 give
            // "123456|00005001|NP1|10.00|U1|P123456". The last field matches the sifra_cjenika
            // that NewBills writes.
            return sDesk + "|" + sRacun + "|NP1|" + sIznos + "|U1|P" + sDesk;
        }

        public static string NewBills(params string[] totals)
        {
            string sDesk = new Random().Next(100000, 999999).ToString();
            for (int i = 0; i < totals.Length; i++)
            {
                // For example, i = 0 gives archive bill "00005001" and daily bill "000501".
                string sRacun = "0000" + (5001 + i);
                Query("INSERT INTO glava_dnevnih_racuna (sifra_blagajne, arhivski_racun, dnevni_racun, total, dbl_d) VALUES ('" + sDesk + "', '" + sRacun + "', '000" + (501 + i) + "', " + totals[i] + ", 0)");
                Query("INSERT INTO dnevni_racuni (broj_racuna, sifra_cjenika) VALUES ('" + sRacun + "', 'P" + sDesk + "')");
            }
            return sDesk;
        }
    }

    // A card terminal stand-in joined to a pseudo-terminal by socat.
    class TerminalStandIn : IDisposable
    {
        readonly Process socat;
        public readonly string Tty;

        public TerminalStandIn(string protocol, bool decline = false)
        {
            // Each protocol and decline mode gets its own link path.
            Tty = "/tmp/ixletra-test-" + protocol + (decline ? "-decline" : "");
            string terminal = Path.Combine(FormRunner.Root, "stubs/Terminal/bin/Debug/net10.0/Terminal.dll");
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Tty + " EXEC:\"dotnet " + terminal + " " + protocol + (decline ? " --decline" : "") + "\"") { UseShellExecute = false });
            // Waits up to 5 s (100 × 50 ms) for socat to create the link, and goes on even if it
            // has not appeared.
            for (int i = 0; i < 100 && !File.Exists(Tty); i++)
                Thread.Sleep(50);
            FormRunner.SetRegistry("sziPort_I", Tty, "szParam_I", "9600,N,8,1", "szTerminalID", "18", "szSourceID", "19", "szPrintFlag", "1", "szCashierID", "00");
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
