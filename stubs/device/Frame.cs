// Plain stand-in for the measuring device: the frame layout and CRC of the device protocol.
using System;

namespace DeviceStub
{
    /// <summary>
    /// Frame: 0xA5 | length (2) | command (2) | payload (n) | CRC (2), big-endian; length = n + 4.
    /// CRC-16/CCITT (polynomial 0x1021, MSB first, initial 0xFFFF) over length, command and payload.
    /// </summary>
    static class Frame
    {
        public const byte Header = 0xA5;

        /// <summary>
        /// CRC of length bytes from offset; crc continues an earlier result.
        /// </summary>
        public static int Crc16(byte[] data, int offset, int length, int crc = 0xFFFF)
        {
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
                }
                crc &= 0xFFFF;
            }
            return crc;
        }

        public static byte[] Build(int command, byte[] payload)
        {
            payload ??= Array.Empty<byte>();
            var frame = new byte[payload.Length + 7];
            int length = payload.Length + 4;
            frame[0] = Header;
            frame[1] = (byte)(length >> 8);
            frame[2] = (byte)length;
            frame[3] = (byte)(command >> 8);
            frame[4] = (byte)command;
            payload.CopyTo(frame, 5);
            int crc = Crc16(frame, 1, length);
            frame[^2] = (byte)(crc >> 8);
            frame[^1] = (byte)crc;
            return frame;
        }

        /// <summary>
        /// Reads the next frame: skips bytes until 0xA5, then reads the length and the rest.
        /// Returns false (with command -1) when the CRC does not match.
        /// </summary>
        public static bool Read(Pty pty, out int command, out byte[] payload)
        {
            var one = new byte[1];
            do
            {
                pty.ReadExactly(one, 0, 1);
            }
            while (one[0] != Header);

            var lengthBytes = new byte[2];
            pty.ReadExactly(lengthBytes, 0, 2);
            int length = (lengthBytes[0] << 8) | lengthBytes[1];
            var frame = new byte[length + 3];
            frame[0] = Header;
            frame[1] = lengthBytes[0];
            frame[2] = lengthBytes[1];
            pty.ReadExactly(frame, 3, length);

            command = -1;
            payload = null;
            if (length < 4 || Crc16(frame, 1, length) != ((frame[^2] << 8) | frame[^1]))
            {
                return false;
            }
            command = (frame[3] << 8) | frame[4];
            payload = frame[5..^2];
            return true;
        }
    }
}
