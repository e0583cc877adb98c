using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KeyMemoryGame.Tests;

/// <summary>
/// Runs every test on one UI thread with the Windows Forms synchronization context, so the forms'
/// awaits come back to it while the test pumps messages.
/// </summary>
internal static class Ui
{
    private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

    static Ui()
    {
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (var work in Work.GetConsumingEnumerable()) work();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static void Run(Action body)
    {
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            try { body(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            foreach (var form in Application.OpenForms.Cast<Form>().ToArray()) form.Dispose();
            Pump(50);
            done.Set();
        });
        done.Wait();
        error?.Throw();
    }

    public static void Pump(int milliseconds)
    {
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Pumps messages until the game takes input again, its pauses over.</summary>
    public static void Settle(Form game)
    {
        var watch = Stopwatch.StartNew();
        while (Field<bool>(game, "isInputLocked") && watch.ElapsedMilliseconds < 5000) Pump(10);
    }

    public static T Field<T>(object form, string name)
    {
        Type type = form.GetType();
        FieldInfo? field;
        while ((field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)) == null) type = type.BaseType!;
        return (T)field.GetValue(form);
    }

    public static Button[] Cards(Form form) => form.Controls.OfType<Button>().ToArray();

    /// <summary>Indexes of the two cards that hold the given value.</summary>
    public static int[] PairOf(Form form, int value) =>
        Field<int[]>(form, "cardValues").Select((v, i) => (v, i)).Where(p => p.v == value).Select(p => p.i).ToArray();

    /// <summary>
    /// Clicks the button (Yes or No) of the next message box; the returned function gives the
    /// caption of the box that was answered.
    /// </summary>
    public static Func<string?> AnswerMessageBox(string button)
    {
        string? caption = null;
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null) return;
            timer.Stop();
            caption = box.Text;
            box.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        };
        timer.Start();
        return () => caption;
    }

    /// <summary>The folder beside the test assembly where the forms look for sound sets.</summary>
    public static string SoundFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound");
}
