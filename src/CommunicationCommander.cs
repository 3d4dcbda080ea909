using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// Builds and checks the device frames:
    /// 0xA5 | length (2) | command (2) | payload (n) | CRC (2), big-endian.
    /// The length is n + 4 (command, payload and CRC); the CRC (CrcCalcurator) covers the length,
    /// the command and the payload. The class holds no state, so any thread may use an instance.
    /// </summary>
    class CommunicationCommander
    {
        // 先頭バイト
        const byte FRAME_HEADER = 0xA5;
        // 先頭・レングス・コマンド・CRCのバイト数
        const int FRAME_OVERHEAD = 7;

        /// <summary>
        /// Returns the frame for command with data as payload; null data is an empty payload.
        /// For example, command 0x0470 with payload 00 gives A5 00 05 04 70 00 followed by the CRC.
        /// </summary>
        public byte[] GetCommand(int command, byte[] data)
        {
            int dataLength = data == null ? 0 : data.Length;
            byte[] frame = new byte[dataLength + FRAME_OVERHEAD];
            int length = dataLength + 4;

            frame[0] = FRAME_HEADER;
            frame[1] = (byte)(length >> 8);
            frame[2] = (byte)length;
            frame[3] = (byte)(command >> 8);
            frame[4] = (byte)command;
            if (data != null)
            {
                Array.Copy(data, 0, frame, 5, dataLength);
            }

            int crc = new CrcCalcurator().GetCrc16CcitMsb(frame, 1, dataLength + 4);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            return frame;
        }

        /// <summary>
        /// Checks a received frame. On success the payload is copied into buffer (an empty array
        /// when there is none) and the command number is returned. Otherwise buffer is left as it
        /// is and the result is -1 for data too short to be a frame, SigNatureError for a first
        /// byte other than 0xA5, and -2 for a length field or CRC that does not match.
        /// </summary>
        public short CheckCommand(byte[] data, ref byte[] buffer)
        {
            if (data == null || data.Length < FRAME_OVERHEAD)
            {
                return -1;
            }
            if (data[0] != FRAME_HEADER)
            {
                return (short)CommunicateCommand.SigNatureError;
            }

            int length = Common.GetResponseLength(data);
            if (length + 3 != data.Length)
            {
                return -2;
            }
            int crc = new CrcCalcurator().GetCrc16CcitMsb(data, 1, length);
            if (crc != ((data[data.Length - 2] << 8) | data[data.Length - 1]))
            {
                return -2;
            }

            buffer = new byte[data.Length - FRAME_OVERHEAD];
            Array.Copy(data, 5, buffer, 0, buffer.Length);
            return (short)((data[3] << 8) | data[4]);
        }

        /// <summary>
        /// Returns the payload of a received frame that checks out and carries command; otherwise
        /// an empty list.
        /// </summary>
        public List<byte> GetCommandPacket(int command, byte[] data)
        {
            byte[] payload = null;
            if (CheckCommand(data, ref payload) != command || payload == null)
            {
                return new List<byte>();
            }
            return new List<byte>(payload);
        }
    }
}
