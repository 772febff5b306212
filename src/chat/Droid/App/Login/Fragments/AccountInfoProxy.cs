/*
 * Snapshots an IAccountId's email and enterprise domain at construction into a Java.Lang.Object
 * that exposes them read-only.
 */
using CalraRen.Chat.Model;
using Android.Runtime;

namespace chat.Droid.App.Login.Fragments
{
	class AccountInfoProxy : Java.Lang.Object, IAccountId
	{
		readonly string email;
		readonly string domain;

		public string Email => email;

		public string EnterpriseDomain => domain;

		public AccountInfoProxy(IAccountId info)
		{
			this.email = info.Email;
			this.domain = info.EnterpriseDomain;
		}
	}
}
