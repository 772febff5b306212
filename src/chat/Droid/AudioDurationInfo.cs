/*
 * Holds an audio duration both as a number and as formatted text.
 */
namespace Chat.Droid
{
    class AudioDurationInfo
    {
        public int Duration { get; set; }

        public string DurationFormatted { get; set; }
    }
}
