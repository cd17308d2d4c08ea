// Stand-in for the SerialPort.DataReceived event of .NET Framework (stubs/), which Mono never
// raises: a background thread raises it, through SerialPort's own internal OnDataReceived, for
// every open port of the open forms that has bytes to read. Run Ixletra through it:
//   mono SerialEvents.exe ACTION [BILL]
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Ixletra.Stubs
{
    public static class SerialEvents
    {
        static readonly MethodInfo onDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic,
            null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
        static readonly ConstructorInfo eventArgs = typeof(SerialDataReceivedEventArgs).GetConstructor(
            BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);
        static Thread thread;

        public static void Start()
        {
            if (thread != null)
                return;
            thread = new Thread(() => { while (true) { RaisePending(); Thread.Sleep(20); } }) { IsBackground = true };
            thread.Start();
        }

        static void RaisePending()
        {
            try
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        if (field.FieldType == typeof(SerialPort) && field.GetValue(form) is SerialPort port && port.IsOpen && port.BytesToRead > 0)
                        {
                            onDataReceived.Invoke(port, new[] { eventArgs.Invoke(new object[] { SerialData.Chars }) });
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A form or port closed while it was looked at: the next round sees it as it is.
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            Start();
            typeof(PosZABA).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
