/*
 * Adds start and stop calls for a fingerprint scanner to the partial IFingerprint interface.
 */
using Java.Security;
using Javax.Crypto;
using System;
using System.Reactive;

namespace chat.Droid.App
{
    public partial interface IFingerprint
    {
        void StartScanner();
        void StopScanner();
    }
}
