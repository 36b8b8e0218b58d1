// Stand-in for Revit's external events (RevitAPIUI.dll): Revit is the host and is not rebuilt.
// Revit runs a raised event's handler when it is next idle. The stand-in queues it on the WPF
// Dispatcher of the raising thread when there is one, and otherwise runs it at once.
using System;
using System.Threading;
using System.Windows.Threading;

namespace Autodesk.Revit.UI
{
    public enum ExternalEventRequest { Accepted = 0, Pending = 1, Denied = 2, TimedOut = 3 }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler _handler;
        private bool _pending;
        private bool _disposed;

        private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler)
            => new(handler ?? throw new ArgumentNullException(nameof(handler)));

        public ExternalEventRequest Raise()
        {
            if (_disposed) return ExternalEventRequest.Denied;
            // A raised event that has not run yet is not queued twice.
            if (_pending) return ExternalEventRequest.Pending;
            var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher == null)
            {
                Run();
                return ExternalEventRequest.Accepted;
            }
            _pending = true;
            dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(Run));
            return ExternalEventRequest.Accepted;
        }

        private void Run()
        {
            _pending = false;
            if (!_disposed) _handler.Execute(UIApplication.Current!);
        }

        public void Dispose() => _disposed = true;
    }
}
