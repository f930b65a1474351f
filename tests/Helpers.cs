using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Marks its start when a test downloads this assembly and the downloader starts it.</summary>
    static class Started
    {
        static void Main() => File.WriteAllText(Assembly.GetEntryAssembly().Location + ".started", "");
    }

    /// <summary>One thread with the WinForms synchronization context runs every UI test, as a program's UI thread.</summary>
    static class UiThread
    {
        private static readonly BlockingCollection<Action> Tests = new BlockingCollection<Action>();

        static UiThread()
        {
            new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action test in Tests.GetConsumingEnumerable())
                {
                    test();
                }
            }) { IsBackground = true }.Start();
        }

        public static void Run(Action test)
        {
            var done = new TaskCompletionSource<bool>();
            Tests.Add(() =>
            {
                try { test(); done.SetResult(true); } catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        public static bool PumpUntil(Func<bool> condition)
        {
            for (int wait = 0; wait < 1000 && !condition(); wait++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Calls act on the next visible form that matches, from inside a modal loop.</summary>
        public static void OnNextForm(Func<Form, bool> match, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && match(f)).Take(1).ToList())
                {
                    timer.Dispose();
                    act(form);
                }
            };
        }

        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static void Raise(object target, string method, EventArgs e) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });

        /// <summary>Starts python3 in a folder and waits until it listens; Dispose kills it.</summary>
        public static IDisposable StartPython(string folder, string arguments, string address, int port)
        {
            var process = Process.Start(new ProcessStartInfo("python3", arguments) { WorkingDirectory = folder, UseShellExecute = false });
            PumpUntil(() =>
            {
                try { new TcpClient(address, port).Close(); return true; } catch (SocketException) { return false; }
            });
            return new Python(process);
        }

        private class Python : IDisposable
        {
            private readonly Process _process;

            public Python(Process process) => _process = process;

            public void Dispose() => _process.Kill();
        }
    }
}
