/*
 * Declares a static class whose only member is a logger created for the HttpClientRestAPI type.
 */
namespace chat.Droid.App
{
    using Android.Util;
    using CalraRen.Chat.API;
    using CalraRen.Chat.Logging;

    public static class CertificateValidator
    {
        static readonly Logger Log = new Logger(typeof(CalraRen.Chat.API.HttpClientRestAPI));
    }
}
