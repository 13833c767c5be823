/*
 * Owns one client connection and turns it into a per-frame message pump. Update first polls the
 * socket for write, read and error readiness. It then drains received packets into commands
 * dispatched through ClientInvoker, and finally runs any connect or disconnect script callbacks
 * flagged since the last call. Outgoing packets are stamped with the next value from a Mersenne
 * Twister seeded by InitRandSeed. CallLocal pushes a command through the same dispatcher without
 * the network.
 */
using System;

using System.Net.Sockets;

using JallaTor;
using JallaTor.Common;
using JallaTor.Application;

namespace JallaTor.Net
{
	public class RPCMgr
	{
		public delegate void VoidDelete();
		
		public VoidDelete OnConnected {get; set;}
        
        public VoidDelete OnDisConnected {get; set;}
	
        /// <summary>
        /// Minimum seconds between two send passes in UpdateSock, so at most about 33 per second.
        /// </summary>
        const float SEND_DELTA_MIN = 0.03f;
		static RPCMgr s_instance; 
		
        float _lastSendTime;

		PseudoRandom.MersenneTwister rand = new PseudoRandom.MersenneTwister();

		/// <summary>
		/// Creates the shared instance on first call; the constructor is private, so this is the
		/// only way to obtain one.
		/// </summary>
		public static RPCMgr Get() {
			if(s_instance == null) {
				s_instance = new RPCMgr();
			}
			
			return s_instance;
		}

		StreamSock _streamSock = new StreamSock();
        public bool Connected { get { return _streamSock != null ? _streamSock.Connected : false; } }

        long _pingInterval = 0;

        private bool _needCallConnected = false;
        private bool _needCallDisConnected = false;

		private RPCMgr()
		{
            // Socket events are forwarded through the public delegates, so replacing OnConnected
            // or OnDisConnected changes what the socket triggers.
            _streamSock.OnConnected = (sock) =>
            {
                if (OnConnected != null) OnConnected();
            };
            _streamSock.OnDisConnected = (sock) =>
            {
                if (OnDisConnected != null) OnDisConnected();
            };
		}

        public void InitRandSeed(int seed)
        {
            rand.init_genrand((ulong)seed);
        }

        public int GetRandCode()
        {
            return (int)rand.genrand_uint32();
        }

        /// <summary>
        /// Replaces OnConnected with a flag setter, so the script callback registered with App runs
        /// later from Update instead of inside the socket event; the disconnect variant below works
        /// the same way.
        /// </summary>
        public void RegistOnConnectedCallback(object lua)
        {
            App.Instance.OnRegistOnConnectedCallback(lua);
            OnConnected = () =>
            {
                _needCallConnected = true;
            };
        }

        public void RegistOnDisConnectedCallback(object lua)
        {
            App.Instance.OnRegistOnDisConnectedCallback(lua);
            OnDisConnected = () =>
            {
                _needCallDisConnected = true;
            };
        }

		public void Update()
		{
            UpdateSock();
            InvokeCmds();
            // These run after InvokeCmds, so packets received in the same frame are dispatched
            // before the connect or disconnect callback.
            if (_needCallConnected)
            {
                App.Instance.OnCallOnConnectedCallback();
                _needCallConnected = false;
            }
            if (_needCallDisConnected)
            {
                App.Instance.OnCallOnDisConnectedCallback();
                _needCallDisConnected = false;
            }
		}

        public void ReSendLastPack()
        {
            _streamSock.ReSendLastPack();
        }

		public void ConnectServer(string addr, int port)
        {
			_streamSock.Connect(addr, port);
		}
		
		public void CloseServer()
        {
            _streamSock.DisConnect(false);
		}
        
        //参数如果是个数组，需要new object[] { array, };
        public void CallServer(short opcode, params object[] args)
        {
			if(_streamSock == null)
			{
				Logger.LogMsg("sock is null");
				return;
			}
            if (!_streamSock.Connected)
            {
                Logger.LogMsg("sock is not connected");
                return;
            }
            // Each sent packet consumes the next value of the random sequence; calls dropped above
            // while disconnected do not consume one.
            Packet pack = PackUtil.CreatePacket(opcode, GetRandCode(), args);
            Logger.LogMsg("call server, opcode=" + opcode);
            _streamSock.Send(pack);
		}

        public void CallServer(Packet pack)
        {
            if (_streamSock == null)
            {
                Logger.LogMsg("sock is null");
                return;
            }
            if (!_streamSock.Connected)
            {
                Logger.LogMsg("sock is not connected");
                return;
            }
            // Overwrites the 4 bytes after the 2-byte opcode with a fresh code, so a prebuilt
            // packet gets a new one on every send.
            pack.ReplaceInt(2, GetRandCode());
            _streamSock.Send(pack);
        }

        //参数如果是个数组，需要new object[] { array, };
        public void CallLocal(short opcode, params object[] args)
        {
            Packet pack = PackUtil.CreatePacket(opcode, 0, args);
            // Reads past the opcode and the code field, moving the cursor to the first argument
            // before the packet is handed to Command.
            pack.GetShort();
            pack.GetInt();
            Command cmd = new Command(opcode, pack);
            try
            {
                // Exceptions from the handler are logged, not rethrown, so a failing local call
                // does not reach the caller.
                ClientInvoker.Invoke(cmd); //必须try
            }
            catch (System.Exception e)
            {
                Logger.LogException(e, "invoke error, opcode=" + cmd.Opcode);
            }
        }

        private void UpdateSock()
        {
            if (!_streamSock.Connected) { return; }
            try
            {
                // Each Poll waits at most 10 microseconds; sending also waits until SEND_DELTA_MIN
                // has passed since the last send pass.
                if (_streamSock.Connected && _streamSock.NativeSock.Poll(10, SelectMode.SelectWrite) && UnityEngine.Time.time-_lastSendTime > SEND_DELTA_MIN)
                {
                    try
                    {
                        _lastSendTime = UnityEngine.Time.time;
                        _streamSock.OnSend();                        
                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        _streamSock.OnException(ex);
                    }
                }
                
                // Connected is tested again before each poll, so a step is skipped once the socket
                // is no longer connected.
                if (_streamSock.Connected && _streamSock.NativeSock.Poll(10, SelectMode.SelectRead))
                {
                    try
                    {
                        _streamSock.OnRecv();
                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        _streamSock.OnException(ex);
                    }
                }

                if (_streamSock.Connected && _streamSock.NativeSock.Poll(10, SelectMode.SelectError))
                {
                    try
                    {
                        _streamSock.OnError();
                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        _streamSock.OnException(ex);
                    }
                }
            }
            catch (Exception e)
            {
                // A non-socket exception from any step ends this frame's socket servicing and is
                // only logged.
                Logger.LogException(e);
            }
        }

        private void InvokeCmds()
        {
			// Drains every packet queued so far in one call; a handler exception is logged and the
			// loop moves on to the next packet.
			while(_streamSock != null)
			{
                Packet packet = _streamSock.GetPacket();
				if(packet == null) return;

				// Only the opcode is read here; the rest of the packet is left for the handler.
				short opcode = packet.GetShort();
				Command cmd = new Command(opcode, packet);
				
                try
                {
                    ClientInvoker.Invoke(cmd); //必须try
                }
                catch (System.Exception e)
                {
                    Logger.LogException(e, "invoke error, opcode=" + cmd.Opcode);
                }
			}
		}
	}
}
