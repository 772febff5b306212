using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Chat.Core.Helpers
{
    /// <summary>
    /// Reading the integers of an ASN.1 (DER) RSA private key.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Reads an INTEGER's tag and length and returns the length of its value without leading
        /// zero bytes, leaving the reader on its first non-zero byte; 0 when the next item is not
        /// an INTEGER.
        /// </summary>
        public static int DecodeIntegerSize(BinaryReader reader)
        {
            if (reader.ReadByte() != 0x02)
                return 0;

            int count = reader.ReadByte();
            if (count == 0x81)
                count = reader.ReadByte();
            else if (count == 0x82)
                count = (reader.ReadByte() << 8) | reader.ReadByte();

            while (count > 1)
            {
                if (reader.ReadByte() != 0x00)
                {
                    reader.BaseStream.Seek(-1, SeekOrigin.Current);
                    break;
                }
                count--;
            }
            return count;
        }

        /// <summary>The data with pad bytes in front up to size; data as long or longer stays.</summary>
        public static byte[] PadLeft(byte[] data, int size, byte pad)
        {
            if (data.Length >= size)
                return data;
            return Enumerable.Repeat(pad, size - data.Length).Concat(data).ToArray();
        }
    }

    /// <summary>
    /// The lengths RSA.ImportParameters needs for a modulus of the given size: D as long as the
    /// modulus; P, Q, DP, DQ and InverseQ half as long; the exponent as it is (-1: no padding).
    /// </summary>
    public class RSAParameterTraits
    {
        public RSAParameterTraits(int modulusLengthInBits)
        {
            SizeMod = (modulusLengthInBits + 7) / 8;
            SizeExp = -1;
            SizeD = SizeMod;
            SizeP = SizeQ = SizeDP = SizeDQ = SizeInvQ = (SizeMod + 1) / 2;
        }

        public int SizeMod { get; }
        public int SizeExp { get; }
        public int SizeD { get; }
        public int SizeP { get; }
        public int SizeQ { get; }
        public int SizeDP { get; }
        public int SizeDQ { get; }
        public int SizeInvQ { get; }
    }

    /// <summary>
    /// The channel key a client shows to join an Agora channel, signed with the app's certificate:
    /// version, HMAC-SHA1 of the join's inputs, app id, time stamp, salt and expiry.
    /// </summary>
    public static class AgoraDynamicKey
    {
        const string Version = "004";

        public static string ChannelKey(string appId, string appCertificate, string channelName, long unixTs, int randomInt, long uid, long expiredTs)
        {
            var salt = randomInt.ToString("x8");
            var content = string.Concat("ACS", appId, unixTs, salt, channelName, uid.ToString("D10"), expiredTs.ToString("D10"));
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(appCertificate ?? string.Empty)))
            {
                var signature = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(content))).ToLowerInvariant();
                return string.Concat(Version, signature, appId, unixTs.ToString("D10"), salt, expiredTs.ToString("D10"));
            }
        }
    }

    public static class PhoneNumberUtil
    {
        /// <summary>
        /// The number in international form ("+" and digits), or null when it can't be one. A
        /// number without "+" or "00" is national: its trunk "0" goes and the calling code
        /// (countryCode, digits such as "1") goes in front.
        /// </summary>
        public static string Format(string phone, string countryCode)
        {
            if (string.IsNullOrWhiteSpace(phone))
                return null;

            var trimmed = phone.Trim();
            var digits = new string(trimmed.Where(char.IsDigit).ToArray());
            if (!trimmed.StartsWith("+"))
            {
                if (digits.StartsWith("00"))
                {
                    digits = digits.Substring(2);
                }
                else
                {
                    var code = new string((countryCode ?? string.Empty).Where(char.IsDigit).ToArray());
                    if (code.Length == 0)
                        return null;
                    digits = code + digits.TrimStart('0');
                }
            }

            return digits.Length >= 8 && digits.Length <= 15 ? "+" + digits : null;
        }
    }
}
