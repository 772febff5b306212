// The exception AndroidPlatform.Crash throws on the UI thread to end the app on purpose (missing from the first commit).
using System;

namespace chat.Droid.App
{
    public class SelfCrashException : Exception
    {
        public SelfCrashException(string message) : base(message)
        {
        }
    }
}
