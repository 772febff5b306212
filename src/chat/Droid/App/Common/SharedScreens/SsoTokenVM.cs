/*
 * Exposes a stream of single sign-on login tokens, which in-assembly code pushes through the
 * internal OnToken subject.
 */
using CalraRen.Chat.Model;
using System.Reactive.Subjects;

namespace chat.Droid.App.Common.SharedScreens
{
    public class SsoTokenVM
    {
        internal readonly Subject<SsoLoginToken> OnToken = new Subject<SsoLoginToken>();

        public System.IObservable<SsoLoginToken> WhenToken
        {
            get
            {
                return OnToken;
            }
        }
    }
}
