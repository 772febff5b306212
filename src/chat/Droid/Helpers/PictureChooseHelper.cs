/*
 * Builds the "add photo" dialog for an activity. The click handler gets the index of the chosen
 * row: 0 is take photo, then library or cancel, depending on the video option and on whether the
 * logged user may access photos.
 */
using System;
using Android.App;
using Android.Content;
using Chat.Core.Helpers;


namespace Chat.Droid.Helpers
{

	public static class PictureChooseHelper
	{
		static bool _canHaveVideoOption {get {return (false);} }
	
		public static AlertDialog CreateDialog(Activity activity, EventHandler<DialogClickEventArgs> buttonClickHandler, bool allowVideoOption, bool obeyPhotoAccess)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(activity);
			builder.SetTitle(Resource.String.profile_add_photo);
			// Both flags must be true for this branch. _canHaveVideoOption returns false.
			if (allowVideoOption && _canHaveVideoOption)
			{
				if (obeyPhotoAccess && !Settings.LoggedUser.PhotoAccessAllowed) {
					builder.SetItems (new string[] { activity.GetString (Resource.String.profile_add_photo_take), activity.GetString (Resource.String.profile_add_photo_cancel) }, buttonClickHandler);             
				} else {
					builder.SetItems (new string[] { activity.GetString (Resource.String.profile_add_photo_take), activity.GetString (Resource.String.photo_choose_from_library_dialog_title), activity.GetString (Resource.String.profile_add_photo_cancel) }, buttonClickHandler);             
				}
			}
			else
			{
				// In the two-row dialog, library is offered whenever photo access is obeyed. The
				// assert states that the logged user must then have photo access.
				DebugEx.Assert(false == obeyPhotoAccess || Settings.LoggedUser.PhotoAccessAllowed);
				builder.SetItems(new string[] {activity.GetString(Resource.String.profile_add_photo_take), activity.GetString(Resource.String.photo_choose_from_library_dialog_title) }, buttonClickHandler);
			}

			return builder.Create();
		}
	}
}
