using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Obtario.Obex.Pdus;

namespace Obtario.Obex
{
    /// <summary>
    /// An OBEX client session over any Stream, one operation at a time.
    /// </summary>
    public class ObexClientSession : IDisposable
    {
        internal const string ExMsg_NoOpInProgress = "ExMsg_NoOpInProgress";
        internal const string ExMsg_OpInProgress = "ExMsg_OpInProgress";
        internal const string ExMsg_AbortingInProgress = "ExMsg_AbortingInProgress";
        protected internal const string ExMsg_DeleteMustNotBodiesHeader = "Delete operation must have no body headers.";

        static readonly TraceSwitch s_trace = new TraceSwitch("Obtario.Obex", "OBEX client session");

        internal enum ActiveOperation
        {
            None,
            Connect,
            PutStream,
            GetStream,
            Delete,
            SetPath,
        }

        readonly Stream m_stream;
        readonly ObexPduFactory m_pdus;
        readonly byte[] m_recvBuffer;
        int? m_connId;

        readonly object m_opLock = new object();
        ActiveOperation m_op;
        Stream m_opStream;
        internal volatile bool m_aborting;

        // Writes take tickets, and replies are read in ticket order.
        readonly object m_writeLock = new object(), m_readLock = new object();
        int m_writeTicket, m_readTicket;

        /// <param name="bufferSize">The receive buffer's size, which is the local MRU.</param>
        public ObexClientSession(Stream stream, int bufferSize)
        {
            m_stream = stream;
            m_pdus = new ObexPduFactory(bufferSize);
            m_recvBuffer = new byte[bufferSize];
            CloseInput = true;
        }

        public ObexPduFactory PduFactory { get { return m_pdus; } }

        public Stream Stream { get { return m_stream; } }

        /// <summary>
        /// Whether Dispose closes the stream.
        /// </summary>
        public bool CloseInput { get; set; }

        public int ConnectionId
        {
            get { return m_connId.Value; }
            set { m_connId = value; }
        }

        public bool TryGetConnectionId(out int connectionId)
        {
            connectionId = m_connId.GetValueOrDefault();
            return m_connId.HasValue;
        }

        public void Dispose()
        {
            if (CloseInput && m_stream != null) {
                m_stream.Close();
            }
        }

        //--------------------------------------------------------------
        internal void SetOp(ActiveOperation op)
        {
            lock (m_opLock) {
                if (m_op != ActiveOperation.None) {
                    throw new InvalidOperationException(ExMsg_OpInProgress);
                }
                m_op = op;
            }
        }

        internal void EndOp(ActiveOperation op)
        {
            EndOp(op, true);
        }

        internal void EndOp(ActiveOperation op, bool strict)
        {
            lock (m_opLock) {
                if (m_op == ActiveOperation.None) {
                    if (strict) {
                        throw new InvalidOperationException(ExMsg_NoOpInProgress);
                    }
                    return;
                }
                if (m_op != op) {
                    throw new InvalidOperationException("Internal error: Ending a non-active operation.");
                }
                ClearOp();
            }
        }

        /// <summary>
        /// Leaves no operation active; called under m_opLock.
        /// </summary>
        void ClearOp()
        {
            m_op = ActiveOperation.None;
            m_opStream = null;
        }

        void StartStreamOp(ActiveOperation op, Stream owner)
        {
            SetOp(op);
            m_opStream = owner;
        }

        internal bool IsActive(Stream owner)
        {
            return m_opStream == owner;
        }

        internal void EndStreamOp(Stream owner)
        {
            lock (m_opLock) {
                if (m_opStream == owner) {
                    ClearOp();
                }
            }
        }

        /// <summary>
        /// Puts the ConnectionId, when there is one, first in the headers.
        /// </summary>
        protected internal ObexHeaderCollection AddConnectionIdIf(ObexHeaderCollection headers)
        {
            if (m_connId.HasValue) {
                if (headers == null) {
                    headers = new ObexHeaderCollection();
                }
                headers.Insert(0, ObexHeaderId.ConnectionId, m_connId.Value);
            }
            return headers;
        }

        //--------------------------------------------------------------
        internal void readPdu(out byte[] buffer, out int length)
        {
            buffer = m_recvBuffer;
            if (buffer.Length < 3) {
                throw new ProtocolViolationException("Received PDU is bigger than our buffer size.");
            }
            ReadFully(buffer, 0, 3);
            length = ObexPduFactory.ReadLengthField(buffer, 1);
            if (length > buffer.Length) {
                throw new ProtocolViolationException("Received PDU is bigger than our buffer size.");
            }
            ReadFully(buffer, 3, length - 3);
            if (s_trace.TraceInfo) {
                Trace.WriteLine("OBEX received code 0x" + buffer[0].ToString("X2") + ", length " + length + ".");
            }
        }

        void ReadFully(byte[] buffer, int offset, int count)
        {
            while (count > 0) {
                int n = m_stream.Read(buffer, offset, count);
                if (n == 0) {
                    throw new EndOfStreamException("Still reading the PDU at the end of the stream.");
                }
                offset += n;
                count -= n;
            }
        }

        internal ObexParsedResponsePdu readResponse(ObexPduType replyType = ObexPduType.Response)
        {
            byte[] buffer;
            int length;
            readPdu(out buffer, out length);
            return replyType == ObexPduType.ResponseToConnect
                ? m_pdus.ParseResponseToConnect(buffer, length)
                : m_pdus.ParseResponse(buffer, length);
        }

        /// <summary>
        /// Sends the request and reads its reply. While one thread waits for its reply another
        /// may send (an Abort); the replies are read in the order of their requests.
        /// </summary>
        ObexParsedResponsePdu WriteRead(ObexCreatedPdu request, ObexPduType replyType)
        {
            int ticket;
            lock (m_writeLock) {
                m_stream.Write(request.Buffer, 0, request.Length);
                ticket = m_writeTicket++;
            }
            lock (m_readLock) {
                while (ticket != m_readTicket) {
                    Monitor.Wait(m_readLock);
                }
                try {
                    return readResponse(replyType);
                } finally {
                    ++m_readTicket;
                    Monitor.PulseAll(m_readLock);
                }
            }
        }

        protected internal ObexParsedResponsePdu WriteOneReadOneResponseIs(ObexCreatedPdu request, ObexResponseCode expected)
        {
            ObexParsedResponsePdu response = WriteRead(request, ObexPduType.Response);
            if (response.ResponseCode != expected) {
                throw new ObexResponseException(response.ResponseCode);
            }
            return response;
        }

        /// <summary>
        /// A request of a Put or Get stream: the reply must be Success or the given code, else
        /// the operation ends, as it does on any failure.
        /// </summary>
        internal ObexParsedResponsePdu StreamWriteRead(Stream owner, ObexCreatedPdu request, ObexResponseCode alsoGood)
        {
            try {
                ObexParsedResponsePdu response = WriteRead(request, ObexPduType.Response);
                if (response.ResponseCode != ObexResponseCode.Success && response.ResponseCode != alsoGood) {
                    throw new ObexResponseException(response.ResponseCode);
                }
                return response;
            } catch {
                EndStreamOp(owner);
                throw;
            }
        }

        /// <summary>
        /// Sends the request's headers, in as many packets as they need, and checks the last
        /// reply is Success.
        /// </summary>
        void Request(ActiveOperation op, ObexOpcode opcode, ObexHeaderCollection headers)
        {
            SetOp(op);
            try {
                headers = AddConnectionIdIf(headers);
                ObexParsedResponsePdu response;
                do {
                    response = WriteRead(m_pdus.CreateRequest(opcode, headers), ObexPduType.Response);
                } while (headers != null && headers.Count != 0 && response.ResponseCode == ObexResponseCode.Continue);
                if (response.ResponseCode != ObexResponseCode.Success) {
                    throw new ObexResponseException(response.ResponseCode);
                }
            } finally {
                EndOp(op, false);
            }
        }

        //--------------------------------------------------------------
        public void Connect()
        {
            Connect(null);
        }

        /// <summary>
        /// Connects, to the given service when a target is given; the peer must then name it in
        /// its Who header. Takes the peer's MRU and any ConnectionId from the reply.
        /// </summary>
        public void Connect(byte[] target)
        {
            SetOp(ActiveOperation.Connect);
            try {
                var headers = new ObexHeaderCollection();
                if (target != null) {
                    headers.Add(ObexHeaderId.Target, target);
                }
                ObexParsedResponsePdu response = WriteRead(
                    m_pdus.CreateRequest(ObexOpcode.Connect, headers), ObexPduType.ResponseToConnect);
                if (response.ResponseCode != ObexResponseCode.Success) {
                    throw new ObexResponseException(response.ResponseCode);
                }
                if (target != null && !(response.Headers.Contains(ObexHeaderId.Who)
                        && target.SequenceEqual(response.Headers.GetByteSeq(ObexHeaderId.Who)))) {
                    throw new ObexResponseException(ObexResponseCode.PeerUnsupportedService);
                }
                if (response.Headers.Contains(ObexHeaderId.ConnectionId)) {
                    m_connId = response.Headers.GetFourByte(ObexHeaderId.ConnectionId);
                }
            } finally {
                EndOp(ActiveOperation.Connect, false);
            }
        }

        //--------------------------------------------------------------
        /// <summary>
        /// Starts a Put: sends the headers, and reads the reply, before returning the stream to
        /// write the body to. Closing the stream ends the Put.
        /// </summary>
        public ObexPutStream Put(ObexHeaderCollection headers)
        {
            var stream = new ObexPutStream(this);
            StartStreamOp(ActiveOperation.PutStream, stream);
            try {
                headers = AddConnectionIdIf(headers);
                do {
                    StreamWriteRead(stream, m_pdus.CreateRequest(ObexOpcode.PutNonFinal, headers), ObexResponseCode.Continue);
                } while (headers != null && headers.Count != 0);
            } catch {
                EndStreamOp(stream);
                throw;
            }
            return stream;
        }

        /// <param name="length">The body's length, or -1 when it is not known.</param>
        public ObexPutStream Put(string name, string type, long length)
        {
            if (length < -1) {
                throw new ArgumentOutOfRangeException("length",
                    "Must be in range 0 to UInt32.MaxValue, although higher values are currently discarded.");
            }
            ObexHeaderCollection headers = NameAndType(name, type);
            if (length != -1 && length <= UInt32.MaxValue) {
                headers.Add(ObexHeaderId.Length, unchecked((int)(uint)length));
            }
            return Put(headers);
        }

        static ObexHeaderCollection NameAndType(string name, string type)
        {
            var headers = new ObexHeaderCollection();
            if (name != null) {
                headers.Add(ObexHeaderId.Name, name);
            }
            if (type != null) {
                headers.Add(ObexHeaderId.Type, type);
            }
            return headers;
        }

        public void PutFrom(Stream source, ObexHeaderCollection headers)
        {
            CopyAndClose(source, Put(headers));
        }

        public void PutFrom(Stream source, string name, string type)
        {
            PutFrom(source, name, type, -1);
        }

        public void PutFrom(Stream source, string name, string type, long length)
        {
            CopyAndClose(source, Put(name, type, length));
        }

        static void CopyAndClose(Stream source, Stream destination)
        {
            using (destination) {
                source.CopyTo(destination);
            }
        }

        //--------------------------------------------------------------
        /// <summary>
        /// Starts a Get: sends the request, and reads its first reply, before returning the
        /// stream to read the body from.
        /// </summary>
        public ObexGetStream Get(ObexHeaderCollection headers)
        {
            var stream = new ObexGetStream(this);
            StartStreamOp(ActiveOperation.GetStream, stream);
            try {
                headers = AddConnectionIdIf(headers);
                do {
                    stream.Take(StreamWriteRead(stream, m_pdus.CreateRequest(ObexOpcode.GetFinal, headers), ObexResponseCode.Continue));
                } while (headers != null && headers.Count != 0 && !stream.m_final);
            } catch {
                EndStreamOp(stream);
                throw;
            }
            return stream;
        }

        public ObexGetStream Get(string name, string type)
        {
            return Get(NameAndType(name, type));
        }

        public void GetTo(Stream destination, ObexHeaderCollection headers)
        {
            using (ObexGetStream source = Get(headers)) {
                source.CopyTo(destination);
            }
        }

        //--------------------------------------------------------------
        public void Delete(string name)
        {
            Delete(NameAndType(name, null));
        }

        public void Delete(ObexHeaderCollection headers)
        {
            if (headers != null && (headers.Contains(ObexHeaderId.Body) || headers.Contains(ObexHeaderId.EndOfBody))) {
                throw new ArgumentException(ExMsg_DeleteMustNotBodiesHeader);
            }
            Request(ActiveOperation.Delete, ObexOpcode.Delete, headers);
        }

        /// <summary>
        /// Changes to the named child folder, which must exist; a null name goes to the root.
        /// </summary>
        public void SetPath(string folderName)
        {
            var headers = new ObexHeaderCollection();
            // Flags: don't create the folder; constants: none.
            headers.Add(ObexHeaderId.ProxyPreHeadersBytes, new byte[] { 0x02, 0x00 });
            headers.Add(ObexHeaderId.Name, folderName);
            Request(ActiveOperation.SetPath, ObexOpcode.SetPath, headers);
        }

        //--------------------------------------------------------------
        public void Abort()
        {
            Abort(null);
        }

        /// <summary>
        /// Sends an Abort, with the reason as its Description, reads its reply, and ends the
        /// active operation. May be called from another thread while a Write waits.
        /// </summary>
        public void Abort(string reason)
        {
            m_aborting = true;
            try {
                ObexHeaderCollection headers = AddConnectionIdIf(null) ?? new ObexHeaderCollection();
                if (reason != null) {
                    headers.Add(ObexHeaderId.Description, reason);
                }
                WriteOneReadOneResponseIs(m_pdus.CreateRequest(ObexOpcode.Abort, headers), ObexResponseCode.Success);
            } finally {
                lock (m_opLock) {
                    ClearOp();
                }
                m_aborting = false;
            }
        }
    }
}
