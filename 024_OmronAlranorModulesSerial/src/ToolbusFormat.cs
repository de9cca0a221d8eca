/*
 * Builds and parses one frame made of a 1-byte header code, a 2-byte length, a 2-byte protocol
 * type, the data and a 2-byte sum of all preceding bytes. The length and the sum are byte-reversed
 * relative to BitConverter, while the protocol type is not. GetBytes serializes the properties and
 * sets Sum, and SetBytes does the reverse and compares the received sum with a recomputed one.
 * Toolbus uses the static position and size fields to read a frame piece by piece before handing
 * the buffer to SetBytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Omron.Alranor.Modules.Serial
{
    public class ToolbusFormat
    {
        /// <summary>
        /// Size in bytes of the largest whole frame, counting the header and the checksum; Toolbus
        /// also sizes its receive buffer from it.
        /// </summary>
        static public ushort MaxLength = 2055;

        static public ushort HeaderCodePosition = 0;
        static public ushort HeaderCodeSize = 1;

        static public ushort LengthPosition = 1;
        static public ushort LengthSize = 2;

        static public ushort ProtocolTypePosition = 3;
        static public ushort ProtocolTypeSize = 2;

        private byte[] data;

        public byte HeaderCode
        {
            get;
            set;
        }
        /// <summary>
        /// Value written into the length field: protocol type (2) plus data plus checksum (2). For
        /// example, 6 data bytes give 10, and no data gives 0.
        /// </summary>
        public ushort Length
        {
            get
            {
                if (null == this.Data || this.Data.Length == 0)
                {
                    return 0;
                }
                return (ushort)(sizeof(ushort) + this.Data.Length + sizeof(ushort));
            }
        }
        public ushort ProtocolType
        {
            get;
            set;
        }
        public byte[] Data
        {
            get
            {
                return this.data;
            }
            set
            {
                // Caps the data at 2055 − 7 = 2048 bytes so that a full frame fits within
                // MaxLength; null is allowed.
                if (null != value && value.Length > (MaxLength - (HeaderCodeSize + LengthSize + ProtocolTypeSize + sizeof(ushort))))
                {
                    /* サイズオーバー */
                    throw new Exception("size over !");
                }

                this.data = value;
            }
        }
        public ushort Sum
        {
            get;
            private set;
        }

        public int TotalLength
        {
            get
            {
                if (0 == this.HeaderCode || 0 == this.Length || 0 == this.Data.Length)
                {
                    return 0;
                }
                // Size of the frame on the wire. For example, 6 data bytes give 1 + 2 + 2 + 6 + 2
                // = 13, the same as the header and length sizes plus Length.
                return ToolbusFormat.HeaderCodeSize + ToolbusFormat.LengthSize + ToolbusFormat.ProtocolTypeSize + this.Data.Length + sizeof(ushort);
            }
        }

        public byte[] GetBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.Add(this.HeaderCode);
            // Only the first two bytes of the BitConverter output are taken, and they are then
            // reversed.
            bytes.AddRange(Reverse(BitConverter.GetBytes(this.Length), 0, ToolbusFormat.LengthSize));
            bytes.AddRange(BitConverter.GetBytes(this.ProtocolType));
            bytes.AddRange(this.Data);

            // The sum covers every byte already in the list, which is the whole frame except the
            // checksum itself.
            this.Sum = CalcSum(bytes.ToArray(), 0, bytes.Count);

            bytes.AddRange(Reverse(BitConverter.GetBytes(this.Sum), 0, sizeof(ushort)));

            return bytes.ToArray();
        }

        public void SetBytes(byte[] bytes)
        {
            this.HeaderCode = bytes[0];

            ushort length = BitConverter.ToUInt16(Reverse(bytes, 1, ToolbusFormat.LengthSize), 0);
            // Rejects a length that leaves no data byte or that claims more bytes than the buffer
            // holds. Because Toolbus passes its full 2055-byte buffer, the length field, not the
            // buffer size, decides where the frame ends.
            if (length <= ProtocolTypeSize + sizeof(ushort) ||
                HeaderCodeSize + LengthSize + length > bytes.Length)
            {
                throw new SerialFormatException(FormatError.Length, "Invalid the Length!");
            }

            this.ProtocolType = BitConverter.ToUInt16(bytes, ToolbusFormat.ProtocolTypePosition);

            this.Data = new byte[length - ProtocolTypeSize - sizeof(ushort)];
            System.Buffer.BlockCopy(bytes, (int)(ToolbusFormat.HeaderCodeSize + ToolbusFormat.LengthSize + ToolbusFormat.ProtocolTypeSize), this.Data, 0, this.Data.Length);

            // The packet size comes from the length field, which was checked against the buffer above.
            int totalLength = ToolbusFormat.HeaderCodeSize + ToolbusFormat.LengthSize + length;
            // For example, a length of 10 gives a totalLength of 13, so the sum covers bytes 0 to
            // 10 and the checksum is read from bytes 11 and 12.
            this.Sum = CalcSum(bytes, 0, totalLength - sizeof(ushort));

            ushort checksum = BitConverter.ToUInt16(Reverse(bytes, totalLength - sizeof(ushort), sizeof(ushort)), 0);
            if (this.Sum != checksum)
            {
                throw new SerialFormatException(FormatError.CheckSum, "Invalid the CheckSum!");
            }
        }

        public static ushort GetLength(byte[] data, int offset)
        {
            return BitConverter.ToUInt16(Reverse(data, offset, LengthSize), 0);
        }

        /// <summary>
        /// The running total is held in a ushort, so in the default unchecked context it keeps only
        /// the low 16 bits of the byte sum.
        /// </summary>
        private static ushort CalcSum(IList<byte> data, int offset, int count)
        {
            ushort sum = 0;

            for (int i = offset; i < (offset + count); i++)
            {
                sum += data[i];
            }

            return sum;
        }

        /// <summary>
        /// Copies count bytes starting at offset and returns them in reverse order; it is used to
        /// flip the 2-byte length and checksum fields.
        /// </summary>
        private static byte[] Reverse(IList<byte> data, int offset, int count)
        {
            List<byte> value = new List<byte>();
            for (int i = offset; i < (offset + count); i++)
            {
                value.Add(data[i]);
            }
            value.Reverse();
            return value.ToArray();
        }
    }
}
