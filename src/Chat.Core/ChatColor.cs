/*
 * An immutable colour of three 0–255 channels, set once by the constructor and then only read.
 */
namespace Chat.Core
{
    public class ChatColor
    {
        public ChatColor(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }
}
