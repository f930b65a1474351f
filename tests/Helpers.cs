/*
 * Runs each test body on one background thread with a Windows Forms synchronization context, waits
 * on UI conditions, reacts to forms as they open and hosts a Python process, while Started.Main is
 * what the downloaded copy runs.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace Tests;

static class Started
{
    /// <summary>
    /// Marks a launch by writing an empty file next to the running executable.
    /// </summary>
    static void Main() => File.WriteAllText(Assembly.GetEntryAssembly().Location + ".started", "");
}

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
        var task = new Task(test);
        // The caller blocks until the UI thread has run the task, and GetResult rethrows any
        // exception from the test body.
        Tests.Add(task.RunSynchronously);
        task.GetAwaiter().GetResult();
    }

    public static bool PumpUntil(Func<bool> condition)
    {
        // Up to 1000 rounds of 20 ms, about 20 seconds, processing messages between checks.
        for (int wait = 0; wait < 1000 && !condition(); wait++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return condition();
    }

    public static void OnNextForm(Func<Form, bool> match, Action<Form> act)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
        timer.Tick += (s, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
            // Disabled before act runs, so a modal loop started by act cannot fire this handler
            // again.
            timer.Enabled = form == null;
            if (form != null) act(form);
        };
    }

    public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

    public static void Raise(object target, string method, params object[] arguments) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);

    public static Python StartPython(string folder, string arguments)
    {
        var python = new Python { Process = Process.Start(new ProcessStartInfo("python3", arguments) { WorkingDirectory = folder, UseShellExecute = false }) };
        // Gives the server a second to start listening before requests arrive.
        Thread.Sleep(1000);
        return python;
    }

    public class Python : IDisposable
    {
        public Process Process;

        public void Dispose() => Process.Kill();
    }
}
