/*
 * Holds the play button and duration text that CellAudioPlayer updates while playing.
 */
using Android.Widget;

namespace Chat.Droid.Services
{
	public class AudioUIComponents
	{
		public AudioUIComponents()
		{
		}

		public AudioUIComponents(Button audioButton, TextView audioDuration)
		{
			AudioButton = audioButton;
			AudioDuration = audioDuration;
		}

		public Button AudioButton { get; set; }

		public TextView AudioDuration { get; set; }
	}
}
