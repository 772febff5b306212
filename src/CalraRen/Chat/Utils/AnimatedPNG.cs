/*
 * Takes an animated PNG apart into frames, each frame a complete still PNG that an ordinary
 * decoder can read. ReadChunks walks the records after the signature: a 4-byte big-endian length,
 * a 4-character type, the data and a 4-byte CRC that it steps over. GetFrames keeps the header,
 * treats the chunks before the first image data as shared, and starts a frame at each fcTL. It
 * collects IDAT or fdAT data into that frame until the next fcTL or IEND. BuildPng then writes
 * each frame as signature, IHDR with the frame's size, the shared chunks without acTL, the frame
 * data as IDAT chunks and IEND, each with a fresh CRC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalraRen.Chat.Utils
{
    /// <summary>
    /// Values as stored in byte 24 of an fcTL chunk; GetFrames casts the byte without checking it.
    /// </summary>
    public enum DisposeOpEnum : byte
    {
        APNG_DISPOSE_OP_NONE = 0,
        APNG_DISPOSE_OP_BACKGROUND = 1,
        APNG_DISPOSE_OP_PREVIOUS = 2
    }

    /// <summary>
    /// Values as stored in byte 25 of an fcTL chunk, cast the same way.
    /// </summary>
    public enum BlendOpEnum : byte
    {
        APNG_BLEND_OP_SOURCE = 0,
        APNG_BLEND_OP_OVER = 1
    }

    /// <summary>
    /// One frame of an animated PNG: a PNG of its own, placed at the offset over the canvas and
    /// shown DelayNum/DelayDen seconds.
    /// </summary>
    public class AnimatedPngFrame
    {
        public byte[] Png { get; internal set; }
        public uint Width { get; internal set; }
        public uint Height { get; internal set; }
        public uint OffsetX { get; internal set; }
        public uint OffsetY { get; internal set; }
        public ushort DelayNum { get; internal set; }
        public ushort DelayDen { get; internal set; }
        public DisposeOpEnum DisposeOp { get; internal set; }
        public BlendOpEnum BlendOp { get; internal set; }
    }

    /// <summary>
    /// An animated PNG taken apart: Png is the whole file (its default image), Plays is how many
    /// times it runs (0 for ever).
    /// </summary>
    public class AnimatedPngData
    {
        public byte[] Png { get; internal set; }
        public uint Width { get; internal set; }
        public uint Height { get; internal set; }
        public uint Plays { get; internal set; }
        /// <summary>
        /// Only frames that collected image data are added, in file order.
        /// </summary>
        public List<AnimatedPngFrame> Frames { get; } = new List<AnimatedPngFrame>();
    }

    /// <summary>
    /// Reads animated PNG files (the acTL, fcTL and fdAT chunks) into frames that plain PNG
    /// decoders can read.
    /// </summary>
    public static class AnimatedPNG
    {
        /// <summary>
        /// Compared by HasSignature with a file's first bytes and written at the start of every
        /// frame that BuildPng builds.
        /// </summary>
        private static readonly byte[] Signature = {0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A};
        /// <summary>
        /// Built once when the type is first used, then shared by every CRC computation.
        /// </summary>
        private static readonly uint[] CrcTable = MakeCrcTable();

        /// <summary>
        /// Type is the four-character chunk name; Data is the body without its length and CRC.
        /// </summary>
        private class Chunk
        {
            public string Type;
            public byte[] Data;
        }

        /// <summary>
        /// True for a PNG with an animation control chunk before its image data.
        /// </summary>
        public static bool IsAnimatedPng(byte[] data)
        {
            if (!HasSignature(data))
            {
                return false;
            }
            foreach (var chunk in ReadChunks(data))
            {
                if (chunk.Type == "acTL")
                {
                    return true;
                }
                // Image data reached before any acTL means the file is a still PNG, so the search
                // ends there.
                if (chunk.Type == "IDAT")
                {
                    return false;
                }
            }
            return false;
        }

        public static AnimatedPngData GetFrames(byte[] data)
        {
            if (!HasSignature(data))
            {
                throw new InvalidDataException("Not a PNG file");
            }
            var result = new AnimatedPngData {Png = data};
            // Stays null until IHDR is read; BuildPng copies it for every frame.
            Chunk header = null;
            var shared = new List<Chunk>();
            AnimatedPngFrame frame = null;
            List<byte[]> frameData = null;
            // Once image data has been seen, unknown chunks are no longer shared with the frames.
            var seenImageData = false;

            // Builds and adds the open frame only if it has data, then closes it; calling it again
            // with no open frame does nothing.
            void EndFrame()
            {
                if (frame != null && frameData != null && frameData.Count > 0)
                {
                    frame.Png = BuildPng(header, frame.Width, frame.Height, shared, frameData);
                    result.Frames.Add(frame);
                }
                frame = null;
                frameData = null;
            }

            foreach (var chunk in ReadChunks(data))
            {
                switch (chunk.Type)
                {
                    case "IHDR":
                        header = chunk;
                        // IHDR starts with the width at byte 0 and the height at byte 4, both
                        // big-endian.
                        result.Width = ReadUInt32(chunk.Data, 0);
                        result.Height = ReadUInt32(chunk.Data, 4);
                        break;
                    case "acTL":
                        // Bytes 0-3 of acTL hold the frame count, which is not kept; bytes 4-7
                        // hold the play count.
                        result.Plays = ReadUInt32(chunk.Data, 4);
                        break;
                    case "fcTL":
                        EndFrame();
                        // Bytes 0-3 of fcTL hold a sequence number, which is skipped; the two
                        // delays are 16-bit big-endian, so bytes 0x01 0x00 give 256.
                        frame = new AnimatedPngFrame
                        {
                            Width = ReadUInt32(chunk.Data, 4),
                            Height = ReadUInt32(chunk.Data, 8),
                            OffsetX = ReadUInt32(chunk.Data, 12),
                            OffsetY = ReadUInt32(chunk.Data, 16),
                            DelayNum = (ushort) ((chunk.Data[20] << 8) | chunk.Data[21]),
                            DelayDen = (ushort) ((chunk.Data[22] << 8) | chunk.Data[23]),
                            DisposeOp = (DisposeOpEnum) chunk.Data[24],
                            BlendOp = (BlendOpEnum) chunk.Data[25]
                        };
                        frameData = new List<byte[]>();
                        break;
                    case "IDAT":
                        seenImageData = true;
                        // IDAT joins a frame only when an fcTL came before it; otherwise frameData
                        // is null and the default image is not listed as a frame.
                        frameData?.Add(chunk.Data);
                        break;
                    case "fdAT":
                        // An fdAT body is a 4-byte sequence number followed by data laid out like
                        // IDAT, so the first four bytes are dropped.
                        var part = new byte[chunk.Data.Length - 4];
                        Array.Copy(chunk.Data, 4, part, 0, part.Length);
                        frameData?.Add(part);
                        break;
                    case "IEND":
                        // Closes the last frame at the end marker; the EndFrame after the loop
                        // covers files that stop without IEND.
                        EndFrame();
                        break;
                    default:
                        if (!seenImageData)
                        {
                            // Chunks such as PLTE that come before image data are copied into
                            // every frame, so each frame keeps its palette and similar settings.
                            shared.Add(chunk);
                        }
                        break;
                }
            }
            EndFrame();
            return result;
        }

        private static bool HasSignature(byte[] data)
        {
            if (data == null || data.Length < Signature.Length)
            {
                return false;
            }
            for (var i = 0; i < Signature.Length; i++)
            {
                if (data[i] != Signature[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static IEnumerable<Chunk> ReadChunks(byte[] data)
        {
            var pos = Signature.Length;
            // Each chunk needs at least 12 bytes (length, type and CRC) besides its data, so a
            // shorter tail ends the walk.
            while (pos + 12 <= data.Length)
            {
                var length = (int) ReadUInt32(data, pos);
                // A length of 2^31 or more turns negative after the cast; a chunk that is negative
                // or runs past the end stops the walk.
                if (length < 0 || pos + 12 + length > data.Length)
                {
                    yield break;
                }
                var type = Encoding.ASCII.GetString(data, pos + 4, 4);
                var body = new byte[length];
                Array.Copy(data, pos + 8, body, 0, length);
                yield return new Chunk {Type = type, Data = body};
                // Moves to the next chunk; a 13-byte body advances pos by 25.
                pos += 12 + length;
            }
        }

        private static byte[] BuildPng(Chunk header, uint width, uint height, IEnumerable<Chunk> shared,
            IEnumerable<byte[]> imageData)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Signature, 0, Signature.Length);
                // A copy, so writing this frame's size leaves the shared header as it was for
                // later frames.
                var ihdr = (byte[]) header.Data.Clone();
                WriteUInt32(ihdr, 0, width);
                WriteUInt32(ihdr, 4, height);
                WriteChunk(ms, "IHDR", ihdr);
                foreach (var chunk in shared)
                {
                    // acTL is left out so each frame reads as a plain still image.
                    if (chunk.Type != "acTL")
                    {
                        WriteChunk(ms, chunk.Type, chunk.Data);
                    }
                }
                foreach (var part in imageData)
                {
                    // Each collected part becomes its own IDAT chunk, in order, so the parts still
                    // form one continuous data stream.
                    WriteChunk(ms, "IDAT", part);
                }
                WriteChunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var head = new byte[8];
            WriteUInt32(head, 0, (uint) data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            stream.Write(head, 0, 8);
            stream.Write(data, 0, data.Length);
            // Computes the CRC over the type and the data but not the length, as PNG requires,
            // starting from all ones and inverted at the end.
            var crc = UpdateCrc(0xFFFFFFFF, head, 4, 4);
            crc = UpdateCrc(crc, data, 0, data.Length) ^ 0xFFFFFFFF;
            var tail = new byte[4];
            WriteUInt32(tail, 0, crc);
            stream.Write(tail, 0, 4);
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            // Reads a big-endian value; bytes 00 00 01 02 give 258.
            return (uint) ((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        private static void WriteUInt32(byte[] data, int offset, uint value)
        {
            data[offset] = (byte) (value >> 24);
            data[offset + 1] = (byte) (value >> 16);
            data[offset + 2] = (byte) (value >> 8);
            data[offset + 3] = (byte) value;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    // Runs eight shift steps per byte value, so UpdateCrc can then process a whole
                    // byte with a single table lookup.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static uint UpdateCrc(uint crc, byte[] data, int offset, int count)
        {
            for (var i = offset; i < offset + count; i++)
            {
                // Folds in one byte: the low 8 bits of crc XOR the byte pick the table entry,
                // which is then XORed with crc shifted right by 8.
                crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
