/*
 * Runs a framed serial protocol on top of a connection base class. Outgoing requests are wrapped
 * in a frame of header code, length, protocol type, data and checksum, and responses are read back
 * field by field and checked. The constructor loads port settings and a table of header codes, and
 * each header code maps protocol-type numbers to IProtocol handlers loaded from plug-in
 * assemblies. GetRequestData picks a handler from the request's headercode and protocoltype
 * parameters and writes a sequential ID into the payload. GetResponseData picks a handler from the
 * received header code and type and reads the ID back out, so both directions depend on the
 * Targets table built once at construction.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Diagnostics;

namespace Omron.Alranor.Modules.Serial
{
    public class Toolbus : SerialConnectionBase
    {
        /// <summary>
        /// Takes no arguments and reads the settings file through the constructor, so any
        /// configuration error raised there comes out of this call.
        /// </summary>
        public static ISerialConnection CreateInstance()
        {
            return new Toolbus();
        }

        /// <summary>
        /// Maps a header code to its table of protocol types; it is filled only in the constructor
        /// and is read by both the request path and the response path.
        /// </summary>
        private Dictionary<byte, Protocol> Targets
        {
            get;
            set;
        }

        public Toolbus()
        {
            ToolbusSettings settings = new ToolbusSettings();

            this.Name = settings.Name;
            this.BaudRate = settings.BaudRate;
            // Assigning through base bypasses the discarding setters below, and in this class this
            // is where parity, data bits and stop bits get their values.
            base.Parity = settings.Parity;
            base.DataBits = settings.DataBits;
            base.StopBits = settings.StopBits;
            this.ReadTimeout = 200;
            this.WriteTimeout = 1000;

            this.Targets = new Dictionary<byte, Protocol>();
            // With no Target elements the table stays empty, and then every request lookup throws
            // KeyNotFoundException and every response is rejected at the header-code check.
            if (null != settings.Targets && settings.Targets.Length > 0)
            {
                foreach (TargetSetting target in settings.Targets)
                {
                    // Dictionary.Add throws ArgumentException if two targets share a header code.
                    this.Targets.Add(target.Headercode, new Protocol(target.ProtocolTypes));
                }
            }
        }

        public override Parity Parity
        {
            get
            {
                return base.Parity;
            }
            // The assignment is accepted and dropped, so the getter keeps returning the value that
            // came from the settings file.
            set
            {
                /* 親クラスからの値を上書きさせない */
            }
        }

        public override int DataBits
        {
            get
            {
                return base.DataBits;
            }
            set
            {
                /* 親クラスからの値を上書きさせない */
            }
        }

        public override StopBits StopBits
        {
            get
            {
                return base.StopBits;
            }
            set
            {
                /* 親クラスからの値を上書きさせない */
            }
        }

        /// <summary>
        /// The unboxing casts need "headercode" to hold a boxed byte and "protocoltype" a boxed
        /// ushort; a boxed int in either throws InvalidCastException.
        /// </summary>
        protected override RequestData GetRequestData(SerialAsyncResult args)
        {
            /* 要求データ情報生成 */
            ToolbusFormat toolbusPacket = new ToolbusFormat
            {
                HeaderCode = (byte)args.Request.Parameters["headercode"],
                ProtocolType = (ushort)args.Request.Parameters["protocoltype"],
            };

            // Throws KeyNotFoundException when the header code or the protocol type is not
            // configured.
            IProtocol protocol = this.Targets[toolbusPacket.HeaderCode].Protocols[toolbusPacket.ProtocolType];
            // The ID is generated before framing so that the same value goes into the payload and
            // into RequestData.SequentialID, where it can be compared with the ID that
            // GetResponseData extracts.
            int seqId = protocol.GenerateSequentialID();

            toolbusPacket.Data = protocol.SetSequentialID(args.Request.Buffer, seqId);

            // Buffer holds the complete frame, including the trailing checksum that GetBytes
            // computes.
            RequestData request = new RequestData
            {
                Buffer = toolbusPacket.GetBytes(),
                SequentialID = seqId,
                IsNeedResponse = args.Request.IsNeedResponse,
                Parameters = args.Request.Parameters
            };

            return request;
        }

        /// <summary>
        /// Reads the frame in stages into one buffer of MaxLength bytes and checks each field
        /// before reading the next, so a bad header code is rejected before its length is trusted.
        /// </summary>
        protected override ResponseData GetResponseData()
        {
            /* 応答データ情報生成 */
            byte[] buffer = new byte[(int)ToolbusFormat.MaxLength];

            /* ここから応答を受信開始 */
            base.Read(buffer, ToolbusFormat.HeaderCodePosition, ToolbusFormat.HeaderCodeSize);
            Logger.ProtocolTrace.Trace("[Toolbus]  Response HeaderCode...");
            Dump(buffer, ToolbusFormat.HeaderCodePosition, ToolbusFormat.HeaderCodeSize);

            if (false == this.Targets.ContainsKey(buffer[ToolbusFormat.HeaderCodePosition]))
            {
                /* 不正データ */
                throw new SerialFormatException(FormatError.Logical, "Invalid the HeaderCode!");
            }

            Protocol protocol = this.Targets[buffer[ToolbusFormat.HeaderCodePosition]];

            /* 長さを取得 */
            base.Read(buffer, ToolbusFormat.LengthPosition, ToolbusFormat.LengthSize);
            Logger.ProtocolTrace.Trace("[Toolbus]  Response Length...");
            Dump(buffer, ToolbusFormat.LengthPosition, ToolbusFormat.LengthSize);

            // The length field counts the protocol type, the data and the checksum, and it is
            // stored byte-reversed.
            ushort length = ToolbusFormat.GetLength(buffer, ToolbusFormat.LengthPosition);
            // The accepted range is 5 to 2052. The upper bound keeps the header, the length field
            // and the rest inside the 2055-byte buffer, and the lower bound requires at least one
            // data byte besides the 2-byte type and the 2-byte checksum.
            if (length > ToolbusFormat.MaxLength - (ToolbusFormat.HeaderCodeSize + ToolbusFormat.LengthSize) ||
                length <= ToolbusFormat.ProtocolTypeSize + sizeof(ushort))
            {
                /* サイズオーバー */
                throw new SerialFormatException(FormatError.Length, "Invalid the Length!");
            }

            /* プロトコル種別を取得 */
            base.Read(buffer, ToolbusFormat.ProtocolTypePosition, ToolbusFormat.ProtocolTypeSize);
            Logger.ProtocolTrace.Trace("[Toolbus]  Response ProtocolType...");
            Dump(buffer, ToolbusFormat.ProtocolTypePosition, ToolbusFormat.ProtocolTypeSize);

            // The type is read in host byte order without reversing, matching how GetBytes writes
            // it.
            if (false == protocol.Protocols.ContainsKey(BitConverter.ToUInt16(buffer, ToolbusFormat.ProtocolTypePosition)))
            {
                /* 不正データ */
                throw new SerialFormatException(FormatError.Logical, "Invalid the ProtocolType!");
            }

            // From here on, length covers only the data plus the checksum. For example, a length
            // field of 10 leaves 8 bytes (6 of data and 2 of checksum), which are read at offset
            // 5.
            length -= ToolbusFormat.ProtocolTypeSize;

            /* Data以降を受信開始 */
            Logger.ProtocolTrace.Trace("[Toolbus]  Response Data...");
            int offset = ToolbusFormat.HeaderCodeSize + ToolbusFormat.LengthSize + ToolbusFormat.ProtocolTypeSize;
            base.Read(buffer, offset, length);
            Dump(buffer, offset, length);

            ToolbusFormat toolbusPacket = new ToolbusFormat();
            // SetBytes parses the whole frame again and throws on a checksum mismatch, so a
            // corrupt frame never reaches the sequence-ID extraction.
            toolbusPacket.SetBytes(buffer);

            ResponseData response = new ResponseData
            {
                /* 通信ポートが自動で行うと処理時間がかかるため、ここでSEQNOを抽出 */
                SequentialID = protocol.Protocols[toolbusPacket.ProtocolType].GetSequentialID(toolbusPacket.Data),
                Buffer = toolbusPacket.Data,
            };

            return response;
        }
    }

    /// <summary>
    /// Protocol-type table for one header code, in which each type number is bound to its own
    /// IProtocol instance created from a plug-in.
    /// </summary>
    public class Protocol
    {
        public Dictionary<ushort, IProtocol> Protocols
        {
            get;
            private set;
        }

        public Protocol(IEnumerable<ProtocolTypeSetting> protocols)
        {
            this.Protocols = new Dictionary<ushort, IProtocol>();
            if (null != protocols)
            {
                foreach (ProtocolTypeSetting p in protocols)
                {
                    // Dictionary.Add throws ArgumentException if a type number appears twice
                    // within one target.
                    this.Protocols.Add(p.Type, GetProtocol(p));
                }
            }
        }

        /// <summary>
        /// The assembly file name is resolved against the entry assembly's folder, not against the
        /// working directory.
        /// </summary>
        private static IProtocol GetProtocol(ProtocolTypeSetting protocolType)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), protocolType.Assembly);

            // A missing file is reported as SerialException with code 0x501 (5 << 8 | 0x01),
            // wrapping a DllNotFoundException that names the configured file.
            if (false == System.IO.File.Exists(path))
            {
                /* セカンダリエラー情報：DLL実体無し */
                throw new SerialException(0x00, 5 << 8 | 0x01, new System.DllNotFoundException(protocolType.Assembly));
            }

            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(path);
            Type type = assembly.GetType(protocolType.Class);
            // The class must expose a public static CreateInstance with no parameters that returns
            // an IProtocol. If the class name does not resolve, GetType returns null and this line
            // throws.
            System.Reflection.MethodInfo method = type.GetMethod("CreateInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            IProtocol obj = (IProtocol)method.Invoke(null, null);

            return obj;
        }
    }
}
