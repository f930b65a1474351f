using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Marks its own start when a test downloads this assembly and the downloader starts it.</summary>
    static class Started
    {
        static void Main() => File.WriteAllText(Assembly.GetEntryAssembly().Location + ".started", "");
    }

    static class UiThread
    {
        private static readonly BlockingCollection<Action> Tests = new BlockingCollection<Action>();

        /// <summary>One thread with the WinForms synchronization context runs every UI test, as a program's UI thread.</summary>
        static UiThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action test in Tests.GetConsumingEnumerable())
                {
                    test();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action test)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Tests.Add(() =>
                {
                    try { test(); } catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) throw new Exception(error.Message, error);
        }

        public static bool PumpUntil(Func<bool> condition, int seconds = 15)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Starts python3 with the arguments in a folder and waits until it listens on the address.</summary>
        public static Process StartPython(string folder, string address, int port, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("python3", arguments) { WorkingDirectory = folder, UseShellExecute = false });
            PumpUntil(() =>
            {
                try { new TcpClient(address, port).Close(); return true; } catch (SocketException) { return false; }
            });
            return process;
        }

        /// <summary>Calls act on the next visible form that matches, from inside a modal loop.</summary>
        public static void OnNextForm(Func<Form, bool> match, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (match(form) && form.Visible)
                    {
                        timer.Dispose();
                        act(form);
                        return;
                    }
                }
            };
            timer.Start();
        }
    }
}
