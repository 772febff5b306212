// Stand-in for the app's account server (stubs/Server): the codes it would text, e-mail, call or push.
using System;
using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// Logs each message as one line and keeps it in memory for in-process tests.
    /// </summary>
    public sealed class Outbox
    {
        private readonly List<(string Address, string Code)> messages = new List<(string Address, string Code)>();

        /// <summary>
        /// A copy of what was sent so far, oldest first; Code is null for a push.
        /// </summary>
        public IReadOnlyList<(string Address, string Code)> Messages
        {
            get
            {
                lock (messages)
                {
                    return messages.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends by prompt "sms", "email", "call", "rsa" (the token shows the code), "push" (code null), "invite" or "familyInvite" (code null, from the inviter's email) or "log" (code the log, from the user's email).
        /// </summary>
        internal void Add(string prompt, string address, string code, string from = null)
        {
            var line = prompt switch
            {
                "sms" => $"SMS to {address}: {code}",
                "email" => $"Email to {address}: {code}",
                "call" => $"Call to {address}: {code}",
                "rsa" => $"RSA token of {address} shows: {code}",
                "invite" => $"Invitation to {address} from {from}",
                "familyInvite" => $"Family plan invitation to {address} from {from}",
                "log" => $"Debug log to {address} from {from}: {code.Split('\n').Length} lines",
                _ => $"Push to {address}: approve with POST /admin/approve-push",
            };
            lock (messages)
            {
                messages.Add((address, code));
                Console.WriteLine(line);
            }
        }
    }
}
