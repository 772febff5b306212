/*
 * Delivers named messages to subscribers in process. A send reaches every subscription whose name
 * and exact sender type match, and a subscription lasts until Unsubscribe removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraneNex.Models
{
    /// <summary>
    /// Named messages from view models to screens: each subscriber gets the messages of its name
    /// and sender type until it unsubscribes.
    /// </summary>
    public static class MessagingCenter
    {
        /// <summary>
        /// A single static list guarded by locking on itself. Subscribing twice with the same
        /// values adds two entries, so each send calls the callback twice.
        /// </summary>
        private static readonly List<(object subscriber, string message, Type senderType, Delegate callback)> Subscriptions =
            new List<(object, string, Type, Delegate)>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback)
        {
            lock (Subscriptions)
            {
                Subscriptions.Add((subscriber, message, typeof(TSender), callback));
            }
        }

        public static void Send<TSender>(TSender sender, string message)
        {
            Delegate[] callbacks;
            lock (Subscriptions)
            {
                // Callbacks are copied under the lock and called outside it, so a callback can
                // subscribe or unsubscribe without changing the list while it is being read.
                callbacks = Subscriptions.Where(x => x.message == message && x.senderType == typeof(TSender)).Select(x => x.callback).ToArray();
            }
            foreach (var callback in callbacks)
            {
                ((Action<TSender>) callback)(sender);
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message)
        {
            lock (Subscriptions)
            {
                // The sender type must match exactly: a subscription made for a base type is
                // neither reached by a derived-type Send nor removed here.
                Subscriptions.RemoveAll(x => x.subscriber == subscriber && x.message == message && x.senderType == typeof(TSender));
            }
        }
    }
}
