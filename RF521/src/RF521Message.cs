/*
 * Frames and unframes packets exchanged with an RF521 reader: a fixed seven-byte header, a body
 * supplied by a subclass, an end marker and a one-byte checksum. Outgoing requests are built
 * through Create(type) and serialized by GetBytes, which asks the subclass for its body through
 * GetMessageBody. Incoming bytes go through Create(data), which validates the frame with CheckData
 * and then dispatches on the two-byte message type to a parsing subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RF521
{
    public abstract class RF521Message
    {
        /// <summary>
        /// Frame layout by index: 0 SOH, 1 packet type, 2 ID1, 3 ID2, 4-5 message type with the
        /// high byte first, 6 STX, then the body, then ETX and the checksum as the last byte; an
        /// empty body gives the nine-byte minimum that CheckData requires.
        /// </summary>
        static readonly byte SOH = 0x01;
        static readonly byte STX = 0x02;
        static readonly byte ETX = 0x03;
        static readonly byte ID1 = 0x30;//区域1
        static readonly byte ID2 = 0x31;//区域2
        public RF521PacketType PacketType { get; set; }
        public RF521MessageType MessageType { get; set; }
        /// <summary>
        /// Set by the base constructor when the frame fails CheckData, and by subclasses when the
        /// body cannot be parsed.
        /// </summary>
        public bool IsCorrupt { get; protected set; }
        public RF521Message(byte[] data)
        {
            // On a failed check the type properties keep their defaults, but the subclass
            // constructor still runs its own parsing afterwards.
            if (!CheckData(data))
            {
                IsCorrupt = true;
                return;
            }
            PacketType = (RF521PacketType)data[1];
            // Bytes 4 and 5 combine big-endian, the reverse of how GetBytes splits the type.
            MessageType = (RF521MessageType)((data[4] << 8) | data[5]);
        }
        public RF521Message(RF521MessageType messageType)
        {
            PacketType = RF521PacketType.Host;
            MessageType = messageType;
        }
        public byte[] GetBytes()
        {
            var body = GetMessageBody();
            var bytes = new List<byte>();
            bytes.Add(SOH);//报文头部标志 0x01
            bytes.Add((byte)PacketType);//报文类型的位置 0x53（ASCII码'S'）：主机报文或
            //0x73（ASCII码's'）：设备报文
            bytes.Add(ID1);//区域标志1
            bytes.Add(ID2);//区域标志2
            bytes.Add((byte)(((int)MessageType & 0xFF00) >> 8));
            bytes.Add((byte)((int)MessageType & 0x00FF));
            bytes.Add(STX);//报文数据的头部标志 0x02
            bytes.AddRange(body);//报文数据
            bytes.Add(ETX);//报文数据结束标志 0x03
            // The checksum covers every byte written so far, including ETX, and is appended last.
            // For a ReadVersion request with an empty body: 01^53^30^31^45^31^02^03 = 0x26, and OR
            // 0x20 leaves 0x26.
            var checksum = GetChecksum(bytes.ToArray(), bytes.Count);
            bytes.Add(checksum);
            return bytes.ToArray();
        }
        /// <summary>
        /// XORs the first len bytes, bounded by the array length, then forces bit 5 on, so an XOR
        /// of 0x06 becomes 0x26 and the result is never below 0x20.
        /// </summary>
        static byte GetChecksum(byte[] data, int len)
        {
            byte checksum = 0;
            for (int i = 0; i < len && i < data.Length; i++)
            {
                checksum ^= data[i];
            }
            checksum |= 0x20;
            return checksum;
        }
        /// <summary>
        /// Checks the length and the fixed marker bytes, then recomputes the checksum over
        /// everything except the final byte and compares it with that byte; the packet type at
        /// index 1 is not checked.
        /// </summary>
        static bool CheckData(byte[] data)
        {
            var len = data.Length;
            if (len < 9 || data[0] != SOH || data[2] != ID1 || data[3] != ID2 || data[6] != STX || data[len - 2] != ETX)
            {
                return false;
            }
            var checksum = GetChecksum(data, len - 1);
            if (data[len - 1] != checksum)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null both for frames that fail CheckData and for message types with no case
        /// here; SetSystemParameters and the block and key commands fall in the second group.
        /// </summary>
        public static RF521Message Create(byte[] data)
        {
            if (!CheckData(data))
            {
                return null;
            }
            var messageType = (RF521MessageType)((data[4] << 8) | data[5]);
            switch (messageType)
            {
                case RF521MessageType.ReadCardID:
                    return new RF521Message_ReadCardID(data);
                case RF521MessageType.ReadVersion:
                    return new RF521Message_ReadVersion(data);
                case RF521MessageType.Reset:
                    return new RF521Message_Reset(data);
                case RF521MessageType.GetSystemParameters:
                    return new RF521Message_GetSystemParameters(data);
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Builds an empty host request; SetSystemParameters can be created here although
        /// Create(byte[]) has no case for it, and any unlisted type gives null.
        /// </summary>
        public static RF521Message Create(RF521MessageType type)
        {
            switch (type)
            {
                case RF521MessageType.ReadCardID:
                    return new RF521Message_ReadCardID();
                case RF521MessageType.ReadVersion:
                    return new RF521Message_ReadVersion();
                case RF521MessageType.Reset:
                    return new RF521Message_Reset();
                case RF521MessageType.GetSystemParameters:
                    return new RF521Message_GetSystemParameters();
                case RF521MessageType.SetSystemParameters:
                    return new RF521Message_SetSystemParameters();
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Returns only the bytes placed between STX and ETX; GetBytes adds the framing and
        /// checksum.
        /// </summary>
        protected abstract byte[] GetMessageBody();
    }
    public enum RF521PacketType
    {
        Unknown = -1,
        Device = 0x73,
        Host = 0x53
    }
    public enum RF521MessageType
    {
        ReadCardID = 0x4131,
        ReadVersion = 0x4531,
        Reset = 0x4532,
        ReadBlock = 0x4B30,
        WriteBlock = 0x4B31,
        UseKey = 0x4B32,
        SetAB = 0x4B33,
        Increment = 0x4B34,
        Decrement = 0x4B35,
        Backup = 0x4B36,
        MultiFunction = 0x4B37,
        GetSystemParameters = 0x4A32,
        SetSystemParameters = 0x4A33
    }
}
