/*
 * Checks Android runtime permissions for the camera, video, audio recording and contact features
 * against the activity in ActivityContext.Current, and can ask the user for any that are missing.
 * Each public method passes a fixed permission set and its own request code to CheckPermissions. A
 * call returns at once. When a request is shown, the user's answer reaches the activity later,
 * tagged with that request code.
 */
using Android;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Chat.Droid.Services;

namespace Chat.Droid.Helpers
{
	public class PermissionHelper
	{
		public const int CAMERA_REQUEST_CODE = 111;
		public const int VIDEO_CAMERA_REQUEST_CODE = 122;
		public const int RECORD_AUDIO_REQUEST_CODE = 222;
		public const int READ_CONTACTS_REQUEST_CODE = 333;

		/// <summary>
		/// Video needs three permissions: storage, camera and microphone. If only the camera is
		/// denied, this returns false and asks for all three with code 122.
		/// </summary>
		public static bool CheckVideoCameraPermissions(bool isRequest = true)
		{
			return CheckPermissions(VIDEO_CAMERA_REQUEST_CODE, isRequest, Manifest.Permission.WriteExternalStorage,
				Manifest.Permission.Camera, Manifest.Permission.RecordAudio);
		}

		public static bool CheckPhotoCameraPermissions(bool isRequest = true)
		{
			return CheckPermissions(CAMERA_REQUEST_CODE, isRequest, Manifest.Permission.WriteExternalStorage,
				Manifest.Permission.Camera);
		}

		public static bool CheckRecordAudioPermissions(bool isRequest = true)
		{
			return CheckPermissions(RECORD_AUDIO_REQUEST_CODE, isRequest, Manifest.Permission.RecordAudio);
		}

		public static bool CheckReadContactsPermissions(bool isRequest = true)
		{
			return CheckPermissions(READ_CONTACTS_REQUEST_CODE, isRequest, Manifest.Permission.ReadContacts);
		}

		/// <summary>
		/// Returns false when there is no current activity or the list is empty. Otherwise it
		/// returns true only if every permission is granted, and it stops at the first denied one.
		/// </summary>
		static bool CheckPermissions(int requestCode, bool isRequest, params string[] permissionsList)
		{
			if ((ActivityContext.Current == null) || (permissionsList == null) || (permissionsList.Length == 0))
			{
				return false;
			}

			var permissionsAllowed = true;

			foreach (var permission in permissionsList)
			{
				if (ContextCompat.CheckSelfPermission(ActivityContext.Current, permission) != (int)Permission.Granted)
				{
					permissionsAllowed = false;
					break;
				}
			}

			// The whole list is requested, not just the missing entries. The result is still false
			// here, so callers must check again after the user answers.
			if (!permissionsAllowed && isRequest)
			{
				ActivityCompat.RequestPermissions(ActivityContext.Current, permissionsList, requestCode);
			}

			return permissionsAllowed;
		}
	}
}
