/*
 * Supplies the pages and tab titles of a ViewPager for one of two screens, chosen by the class
 * name passed in. The main screen gets chat, contacts and gallery pages, and the invitations
 * screen gets received and sent pages. Count follows the title array, so each page position has a
 * title.
 */
using Android.Support.V4.App;
using Java.Lang;
using CalraRen.Chat;
using System;
using chat.Droid.Framework;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using chat.Droid.App.Main.Fragments;
using chat.Droid.App.Common.SharedScreens;

namespace chat.Droid.App.Main.Adapters
{
	public class TabsPagerAdapter : FragmentPagerAdapter
	{
		private readonly ICharSequence[] titles;
		private readonly bool isMain;
		private readonly bool isInvites;
		public TabsPagerAdapter(FragmentManager fm, string className) : base(fm)
		{
			string[] tabTitles = null;
			isMain = className == typeof(MainContentFragment).FullName;
			isInvites = className == typeof(chat.Droid.App.Invitations.InvitationsActivity).FullName;
			if (isMain)
			{
				tabTitles = new[]
				{
					"Chat".Tr(),
					"ChatContacts".Tr(),
					"ChatGallery".Tr()
				};
			}
			else if (isInvites)
			{
				tabTitles = new[]
				{
					"ChatReceived".Tr("Received"),
					"kc_animation.txt18".Tr()
				};
			}

			titles = Android.Runtime.CharSequence.ArrayFromStringArray(tabTitles);
		}

		public override int Count => titles.Length;

		public override Fragment GetItem(int position)
		{
			Fragment fragment = null;
            if (isMain)
            {
				switch (position)
				{
					case 0:
						fragment = new ConversationsFragment();
						break;
					case 1:
						fragment = ContactsFragment.NewInstance(showInvites: true, newConversation: false, editable: true, includeHeaders: true);
						break;
					case 2:
						fragment = new GalleryFragment();
						break;
				}
				return fragment;
			}

            if (isInvites)
            {
				// Both invitation tabs use the same fragment type and are told apart by the
				// FragmentKey argument.
				fragment = new chat.Droid.App.Invitations.Fragments.InvitationsFragment();
				var bundle = new Android.OS.Bundle();
				switch (position)
				{
					case 0:
						bundle.PutString("FragmentKey", "Received");
						break;
					case 1:
						bundle.PutString("FragmentKey", "Sent");
						break;
				}
				fragment.Arguments = bundle;
				return fragment;
			}

			return fragment;
		}

		public override int GetItemPosition(Java.Lang.Object @object)
		{
			// Reporting every page as gone makes the pager rebuild its fragments whenever the data
			// set is reported as changed.
			return PositionNone;
		}

		public override ICharSequence GetPageTitleFormatted(int position)
		{
			if (position < titles.Length)
			{
				return titles[position];
			}

			return null;
		} 
		
		/// <summary>
		/// With no saved state and an empty restore, the pager keeps nothing of its pages across a
		/// state save.
		/// </summary>
		public override Android.OS.IParcelable SaveState()
		{
			return null;
		}

		public override void RestoreState(Android.OS.IParcelable state, ClassLoader loader)
		{
		}
	}
}
