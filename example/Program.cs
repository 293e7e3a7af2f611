using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TwinCAT.Ads;
using TwinCAT.Scope2.View.ScopeViewControlLib;

namespace ScopeViewExample
{
    /// <summary>
    /// A scope recording two variables of the stand-in device, a sine and a ramp, which this
    /// program writes into the device's memory while it runs. An optional argument closes the
    /// window after that many seconds.
    /// </summary>
    internal static class Program
    {
        private const int Port = 851;
        private const int IndexGroup = 0x4020;

        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            using (TcAdsClient device = new TcAdsClient())
            using (Form form = new Form { Text = "Scope view example", ClientSize = new Size(900, 560) })
            {
                device.Connect(AmsNetId.Local, Port);
                ScopeViewControl scope = new ScopeViewControl { Dock = DockStyle.Fill, Title = "Example" };
                form.Controls.Add(scope);
                ScopeViewControlChart chart = scope.NewChart();
                chart.Name = "Machine";
                ScopeViewControlYAxis axis = chart.NewAxis();
                // The stand-in device has no symbol table: the channels address the variables by
                // index group and offset.
                axis.NewChannel("Sine", AmsNetId.Local, Port, Variable("MAIN.sine", 0)).Acquisition.IsSymbolBased = false;
                axis.NewChannel("Ramp", AmsNetId.Local, Port, Variable("MAIN.ramp", 8)).Acquisition.IsSymbolBased = false;

                // The machine: every 10 ms the two variables get their new values.
                Stopwatch clock = Stopwatch.StartNew();
                Timer machine = new Timer { Interval = 10 };
                machine.Tick += delegate
                {
                    double t = clock.Elapsed.TotalSeconds;
                    Write(device, 0, 10 * Math.Sin(2 * Math.PI * t / 2));
                    Write(device, 8, 5 * (t % 4));
                };
                form.Shown += delegate
                {
                    machine.Start();
                    scope.Operating.StartRecord();
                };
                form.FormClosing += delegate
                {
                    machine.Stop();
                    scope.Operating.DisConnect(true);
                };
                if (args.Length > 0)
                {
                    Timer end = new Timer { Interval = int.Parse(args[0]) * 1000 };
                    end.Tick += delegate { form.Close(); };
                    end.Start();
                }
                Application.Run(form);
            }
        }

        private static TcAdsSymbolInfo Variable(string name, int offset)
        {
            return new TcAdsSymbolInfo { Name = name, IndexGroup = IndexGroup, IndexOffset = offset, Size = 8, Datatype = AdsDatatypeId.ADST_REAL64 };
        }

        private static void Write(TcAdsClient device, int offset, double value)
        {
            device.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));
        }
    }
}
