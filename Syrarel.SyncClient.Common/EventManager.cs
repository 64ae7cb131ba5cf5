/*
 * Static helpers that raise an event only when it has subscribers, so callers can pass a delegate
 * that may be null without checking it. The sender-only overload passes EventArgs.Empty.
 */
using System;

namespace Syrarel.SyncClient.Common
{
    public class EventManager
    {
        public static void FireEvent(EventHandler eventHandler, object sender)
        {
            FireEvent(eventHandler, EventArgs.Empty, sender);
        }

        public static void FireEvent(EventHandler eventHandler, EventArgs e, object sender)
        {
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        public static void FireEvent<T>(EventHandler<T> eventHandler, T e, object sender) where T : EventArgs
        {
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }
    }
}
