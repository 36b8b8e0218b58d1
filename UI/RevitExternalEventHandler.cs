/*
 * Keeps a locked FIFO queue of actions that any thread can add with Enqueue or withdraw with
 * Cancel, and runs them in order when Revit calls Execute. The node returned by Enqueue is the
 * only handle Cancel accepts.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace BimModelChecker.UI
{
    /// <summary>
    /// Queues delegates and executes them inside Revit's external-event context.
    /// </summary>
    internal class RevitExternalEventHandler : IExternalEventHandler
    {
        private readonly LinkedList<Action<UIApplication>> _actions =
            new LinkedList<Action<UIApplication>>();
        private readonly object _lock = new object();

        public LinkedListNode<Action<UIApplication>> Enqueue(Action<UIApplication> action)
        {
            if (action == null)
                return null;
            lock (_lock)
            {
                return _actions.AddLast(action);
            }
        }

        public bool Cancel(LinkedListNode<Action<UIApplication>> request)
        {
            lock (_lock)
            {
                // After removal a node's List is null, so cancelling an action that already ran or
                // was already cancelled returns false.
                if (request == null || !ReferenceEquals(request.List, _actions))
                    return false;
                _actions.Remove(request);
                return true;
            }
        }

        public void Execute(UIApplication app)
        {
            // The loop also runs actions that are enqueued while earlier ones execute. If an
            // action throws, the ones after it stay queued.
            while (true)
            {
                Action<UIApplication> action;
                lock (_lock)
                {
                    if (_actions.Count == 0)
                        return;
                    action = _actions.First.Value;
                    _actions.RemoveFirst();
                }

                // The action runs outside the lock, so it may call Enqueue or Cancel without
                // deadlocking.
                action(app);
            }
        }

        public string GetName()
        {
            return "MiriRixChecker Revit API request handler";
        }
    }
}
