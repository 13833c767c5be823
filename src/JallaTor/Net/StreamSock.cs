/*
 * A non-blocking TCP client that sends and receives length-framed packets. Connect resolves the
 * host asynchronously, creates a socket for the chosen address family, connects and raises
 * OnConnected. DisConnect tears down and can raise OnDisConnected. Send queues Packets, which
 * OnSend frames, compresses, encrypts and writes. OnRecv reads bytes, cuts out complete frames and
 * queues decoded Packets for GetPacket. Nothing inside drives OnSend or OnRecv, so they must be
 * called repeatedly. The queues and buffers are shared with the async callbacks without locks.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System;
using JallaTor.Net;
using JallaTor.Common;

namespace JallaTor.Net
{
    /// <summary>
    /// TCP连接
    /// </summary>
    class StreamSock
    {
        /// <summary>
        /// DisConnect can pass null here when no socket exists.
        /// </summary>
        public delegate void SockEvent(Socket sock);

        Socket _sock = null;

        /// <summary>
        /// This is set by Connect and cleared only by DisConnect, so it stays true after a
        /// successful connect and later Connect calls return until DisConnect runs.
        /// </summary>
        bool _isConnecting = false;

        SockEvent OnConnectedDelegate;

        SockEvent OnDisConnectedDelegate;

        public SockEvent OnConnected
        {
            get { return OnConnectedDelegate; }
            set { OnConnectedDelegate = value; }
        }

        public SockEvent OnDisConnected
        {
            get { return OnDisConnectedDelegate; }
            set { OnDisConnectedDelegate = value; }
        }

        public Socket NativeSock
        {
            get { return _sock; }
        }

        public bool Connected
        {
            get
            {
                if (_sock == null)
                    return false;
                // Socket.Connected reports the state as of the socket's last operation.
                return _sock.Connected;
            }
        }

        public void Connect(string addr, int port)
        {
            if (_isConnecting)  // 正在连接
                return;
            // Passing false closes any previous socket and clears buffers without raising
            // OnDisConnected.
            DisConnect(false);
            _isConnecting = true;
            // The port travels as the async state so that the callback can build the endpoint.
            Dns.BeginGetHostAddresses(addr, EndGetHostAddresses, port);
        }

        void EndGetHostAddresses(IAsyncResult async)
        {
            Logger.LogMsg("EndGetHostAddresses!");
            try
            {
                int port = (int)async.AsyncState;
                IPAddress[] ips = Dns.EndGetHostAddresses(async);
                // Only the first resolved address is used.
                if (PrefetchSocketPolicy(ips[0].ToString()))
                {
                    AddressFamily enumAddressFamily = AddressFamily.InterNetwork;
                    string strIP = string.Empty;
                    // Fills in the address string and address family that the socket is created
                    // with.
                    NetworkUtility.GetIpAndType(ips[0].ToString(), port.ToString(),out strIP, out enumAddressFamily);

                    Debug.Log("Socket AddressFamily : " + enumAddressFamily.ToString() + ", IP : " + strIP);
                    _sock = new Socket(enumAddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    // Non-blocking mode means Send and Receive may move only part of the data or
                    // throw WouldBlock.
                    _sock.Blocking = false;
                    IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(strIP), port);
                    Logger.LogMsg("Begin connect to " + strIP + "  Port : "+port);
                    _sock.BeginConnect(endpoint, EndConnect, null);
                }
                else
                {
                    Logger.LogError("Prefetch Socket Policy error");
                    DisConnect(true);
                }
            }
            catch (SocketException e)
            {
                Logger.LogException(e);
                DisConnect(true);
            }
        }

		void EndConnect(IAsyncResult async)
		{
            Logger.LogMsg("EndConnect!");
			try
			{
                if (_sock != null)
					_sock.EndConnect(async);
				if (OnConnected != null)
					OnConnected(_sock);
			}
			catch (SocketException e)
			{
				// WouldBlock is ignored here, with neither a disconnect nor an OnConnected call.
				if (e.NativeErrorCode.Equals((int)SocketError.WouldBlock))
				{
				}
				else
				{
					Logger.LogException(e);
					DisConnect(true);
				}
			}
		}
        /// <summary>
        /// 发送心跳
        /// </summary>
        public void PingServer()
        {
            if (Connected)
            {

                // Socket errors from the heartbeat are swallowed, so a ping never disconnects by
                // itself.
                try
                {         
                    byte[] b = new byte[1];
                    if(_sock!=null)
                        _sock.Send(b, 0, SocketFlags.None);
                }
                catch(SocketException)
                {
                }
            }
        }

        public void DisConnect(bool callOnDisConnect)
        {
            // Flags and buffers are cleared and the callback is raised while _sock is still set;
            // only then is the socket closed and nulled.
            _isConnecting = false;
            ClearBuffer();
            if (callOnDisConnect && OnDisConnected != null)
                OnDisConnected(_sock);
            if (_sock == null)
            {
                return;
            }

            try
            {                
                _sock.Close();
                _sock = null;
            }
            catch (SocketException se)
            {
                Logger.LogException(se);
            }
        }
		
		void ClearBuffer()
		{
			// Any unsent queued packets and partly received bytes are discarded.
			_sendQueue.Clear();
			_recvQueue.Clear();
			_recvSize = 0;
			_sendSize = 0;
			Array.Clear(_recvBuffer, 0, _recvBuffer.Length);
			Array.Clear(_sendBuffer, 0, _sendBuffer.Length);
		}
		
        public void Send(Packet pack)
        {
            _sendQueue.Enqueue(pack);
        }

        public Packet GetPacket()
        {
            if (_recvQueue.Count <= 0)
                return null;
            return _recvQueue.Dequeue();
        }

        /// <summary>
        /// This is static, so it applies to every instance at once.
        /// </summary>
        public static bool _usingEncrypt = false;

        int _recvSize = 0;
        int _sendSize = 0;

        /// <summary>
        /// A frame longer than this buffer can never be received.
        /// </summary>
        byte[] _recvBuffer = new byte[NetDef.PACKET_MAX_LEN];
        byte[] _sendBuffer = new byte[NetDef.PACKET_MAX_LEN];

        int _lastSendSize = 0;
        byte[] _lastSendBuffer = new byte[NetDef.PACKET_MAX_LEN];

        Queue<Packet> _sendQueue = new Queue<Packet>();

        Queue<Packet> _recvQueue = new Queue<Packet>();

        public void OnRecv()
        {
            if (_sock == null)
                return;
            // New bytes are appended after the unparsed data, reading at most into the remaining
            // free space.
            int readLen = _sock.Receive(_recvBuffer, _recvSize, _recvBuffer.Length - _recvSize, SocketFlags.None);
            // A zero-length read means the peer closed the connection.
            if (readLen <= 0)
            {
                DisConnect(true);
            }
            else
            {
                _recvSize += readLen;
            }

            while (true)
            {			    
                if (_recvSize < 4)
                    break;

                // A frame is a 4-byte length in BitConverter byte order that counts the 5-byte
                // header, then a compression flag byte, then the payload; for example, a length of
                // 25 carries a 20-byte payload at offsets 5 to 24.
                int packLen = BitConverter.ToInt32(_recvBuffer, 0);

                // Assert only acts in DEBUG builds; the check below always applies.
                SysUtil.Assert(packLen > 0 && packLen <= NetDef.PACKET_MAX_LEN, "invalid len in recv pack");

                // A length under 5 cannot hold the header, and one above the buffer size could
                // never complete.
                if (packLen < 5 || packLen > _recvBuffer.Length)
                {
                    Logger.LogError("invalid len in recv pack: " + packLen);
                    DisConnect(true);
                    break;
                }

                // If the frame is not complete yet, the code waits for more bytes on a later call.
                if (_recvSize < packLen)
                {
                    break;
                }

                // 解析收到的包

                bool isGZipMark = _recvBuffer[4] == 0 ? false : true;
                byte[] data = new byte[packLen-5];
                Array.Copy(_recvBuffer, 5, data, 0, packLen-5);
                // The payload is decrypted before it is decompressed, the reverse of the order
                // used in OnSend.
                if (_usingEncrypt)
                {                    
                    data = StreamEncrypt.DESDeCode(data);
                }

                if(isGZipMark)
                {
                    data = StreamGZip.DeCompress(data);
                }

                Packet recvPack = new Packet(data);
                _recvQueue.Enqueue(recvPack);


                // Leftover bytes move to the front, so if 40 bytes were buffered and a 25-byte
                // frame was consumed, 15 bytes are moved to offset 0.
                _recvSize -= packLen;
                if (_recvSize > 0)
                    Array.Copy(_recvBuffer, packLen, _recvBuffer, 0, _recvSize);
            }
        }

        /// <summary>
        /// 发送缓冲区中的数据
        /// </summary>
        public void OnSend()
        {
            if (_sock == null)
                return;
            // New frames are appended after bytes left unsent by an earlier partial send.
            int sendLen = _sendSize;
            while (_sendQueue.Count > 0)
            {
                // The packet is peeked, not dequeued, so one that does not fit stays queued and is
                // encoded again on the next call.
                Packet pack = _sendQueue.Peek();
                int packLen = pack.Size;
                byte[] data = pack.GetData();
                //压缩
                bool isGZipMark = data.Length > 10 ? true : false;
                byte[] gzip = new byte[1];
                if(isGZipMark)
                {
                    data = StreamGZip.Compress(data);
                    packLen = data.Length;
                    gzip[0] = 1;
                }

                //加密
                if (_usingEncrypt)
                {
                    data = StreamEncrypt.DESEnCode(data);
                    packLen = data.Length;
                }

                if (sendLen + packLen + 5 > _sendBuffer.Length)
                {
                    break;
                }

                pack = _sendQueue.Dequeue();
                if (pack == null)
                {
                    break;
                }
                // The header stores the encoded length plus 5, so 20 encoded bytes get a header
                // value of 25.
                Array.Copy(BitConverter.GetBytes(packLen+5), 0, _sendBuffer, sendLen, 4);
                Array.Copy(gzip, 0, _sendBuffer, sendLen + 4, 1);
                Array.Copy(data, 0, _sendBuffer, sendLen + 5, packLen);
                sendLen += packLen + 4 + 1;
            }

            if (sendLen > 0)
            {
                // _lastSendSize stays nonzero only if the Send call below throws, which lets
                // ReSendLastPack replay the whole batch.
                _lastSendSize = sendLen;
                Array.Copy(_sendBuffer, 0, _lastSendBuffer, 0, sendLen);
                int sent = _sock.Send(_sendBuffer, 0, sendLen, SocketFlags.None);
                // A non-blocking socket may take only part; the rest goes first next time.
                _sendSize = sendLen - sent;
                Array.Copy(_sendBuffer, sent, _sendBuffer, 0, _sendSize);
                _lastSendSize = 0;
            }
        }

        public void ReSendLastPack()
        {
            if (_sock == null)
                return;
            // The saved batch is sent once and then forgotten, and a partial send here is not
            // tracked.
            if (_lastSendSize > 0)
            {
                Debug.Log("send last packet size=" + _lastSendSize);
                _sock.Send(_lastSendBuffer, 0, _lastSendSize, SocketFlags.None);
                _lastSendSize = 0;
            }
        }

        public void OnError()
        {
            if (_sock == null)
                return;
            // This only logs; unlike OnException, it does not disconnect.
            Logger.LogError("sock error");
        }

        public void OnException(SocketException se)
        {
            if (se == null)
                return;
            // Logs the error code, then disconnects and raises OnDisConnected.
            Logger.LogException(se, "sock error code: " + se.ErrorCode);
            DisConnect(true);
        }

        /// <summary>
        /// Unity iPhone 平台2.3需要
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private static bool PrefetchSocketPolicy(string ip)
        {
            // Accepts every address, so EndGetHostAddresses goes straight on to create the socket.
            return true;
        }
    }
}
