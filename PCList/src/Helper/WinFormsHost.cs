/*
 * Runs one background STA thread with a WinForms message loop and lets other threads queue work
 * onto it. EnsureStarted must complete before BeginInvoke, which posts the action through a hidden
 * control created on that thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using drarenix.Tools;

namespace drarenix.PCList.Helper;

internal static class WinFormsHost
{
    private static readonly object _lock = new();
    private static Control? _invoker;

    public static void EnsureStarted()
    {
        if (_invoker is not null) return;
        // With double-checked locking, only the first caller starts the thread, and it waits on
        // ready until the invoker exists.
        lock (_lock)
        {
            if (_invoker is not null) return;
            var ready = new ManualResetEventSlim(false);
            var thread = new Thread(() =>
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += (_, e) => Logger.Logexception("Unhandled exception on WinForms STA thread", e.Exception);
                var invoker = new Control();
                invoker.CreateControl();
                _invoker = invoker;
                ready.Set();
                Application.Run(new ApplicationContext());
            });
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the process alive.
            thread.IsBackground = true;
            thread.Name       = "WinForms-STA";
            thread.Start();
            ready.Wait();
        }
    }

    public static void BeginInvoke(Action action) => _invoker!.BeginInvoke(action);
}
