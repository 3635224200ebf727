// Stand-in for UNet's NetworkTransport: a small working transport over TCP sockets. Each host
// keeps its own queue of Connect, Data and Disconnect events, filled by background threads and
// drained by ReceiveFromHost on the frame loop, which never blocks. On the wire a frame is a
// 4-byte little-endian payload length, a channel byte and the payload; channel 255 carries the
// transport's own frames: accept (the listener took the connection), ping and pong.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
	public static class NetworkTransport
	{
		const byte CONTROL = 255, ACCEPT = 1, PING = 2, PONG = 3;
		// UNet's NetworkError numbers.
		const byte WRONG_HOST = 1, WRONG_CONNECTION = 2, TIMEOUT = 6, MESSAGE_TOO_LONG = 7;

		class Event
		{
			public NetworkEventType type;
			public int conn, channel;
			public byte[] data;
			public byte error;
		}

		class Host
		{
			public int id, max;
			public TcpListener listener;
			public readonly Dictionary<int, Conn> conns = new Dictionary<int, Conn>();
			public readonly Queue<Event> events = new Queue<Event>();
			public int nextConn = 1;
		}

		class Conn
		{
			public Host host;
			public int id, port, ends, lost;
			public string address = string.Empty;
			public TcpClient tcp;
			public bool open, closed;
			public long rtt, rateStart;
			public int sentNow, recvNow, sentRate, recvRate;
			public readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
		}

		static readonly object sync = new object();
		static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static int nextHost, outgoing;
		static long ioTicks;
		static Timer pinger;

		public static void Init()
		{
			lock (sync) {
				if (pinger == null) pinger = new Timer(_ => pingAll(), null, 1000, 1000);
			}
		}

		public static int AddHost(HostTopology topology, int port) { return AddHost(topology, port, null); }
		public static int AddWebsocketHost(HostTopology topology, int port, string ip) { return AddHost(topology, port, ip); }
		// Port 0 makes a host that only connects out; any other port listens, on this machine's
		// loopback unless an address is given.
		public static int AddHost(HostTopology topology, int port, string ip)
		{
			Init();
			Host h = new Host();
			h.max = topology.MaxDefaultConnections;
			// Port 0 leaves the host without a listener here, whereas UNet binds port 0 to a port
			// the system picks.
			if (port != 0) {
				try {
					h.listener = new TcpListener(ip == null ? IPAddress.Loopback : IPAddress.Parse(ip), port);
					h.listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
					h.listener.Start();
				} catch (SocketException e) {
					Debug.Log("NetworkTransport: can't listen on port " + port + ": " + e.Message);
					return -1;
				}
			}
			lock (sync) {
				h.id = nextHost++;
				hosts[h.id] = h;
			}
			if (h.listener != null) background(() => acceptLoop(h));
			return h.id;
		}

		static void background(ThreadStart work)
		{
			Thread t = new Thread(work);
			t.IsBackground = true;
			t.Start();
		}

		static void acceptLoop(Host h)
		{
			while (true) {
				TcpClient tcp;
				try {
					tcp = h.listener.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				Conn c = null;
				lock (sync) {
					// Past the topology's limit the connection is closed unseen.
					// The accept frame goes first, before anything the game sends on this connection.
					if (hosts.ContainsKey(h.id) && h.conns.Count < h.max) {
						c = newConn(h, tcp);
						c.open = true;
						queue(c, CONTROL, new byte[] { ACCEPT });
						push(c, NetworkEventType.ConnectEvent, 0);
					}
				}
				if (c == null) {
					tcp.Close();
					continue;
				}
				start(c);
			}
		}

		static Conn newConn(Host h, TcpClient tcp)
		{
			Conn c = new Conn();
			c.host = h;
			c.tcp = tcp;
			c.id = h.nextConn++;
			c.rateStart = clock.ElapsedMilliseconds;
			h.conns[c.id] = c;
			if (tcp.Connected) setEndPoint(c);
			return c;
		}

		static void setEndPoint(Conn c)
		{
			IPEndPoint ep = (IPEndPoint)c.tcp.Client.RemoteEndPoint;
			c.address = ep.Address.ToString();
			c.port = ep.Port;
		}

		// Callers hold sync.
		static void push(Conn c, NetworkEventType type, byte error, int channel = 0, byte[] data = null)
		{
			Event e = new Event();
			e.type = type;
			e.conn = c.id;
			e.error = error;
			e.channel = channel;
			e.data = data;
			c.host.events.Enqueue(e);
		}

		static void start(Conn c)
		{
			background(() => readLoop(c));
			background(() => writeLoop(c));
		}

		static void readLoop(Conn c)
		{
			NetworkStream s = c.tcp.GetStream();
			byte[] head = new byte[5];
			try {
				while (true) {
					s.ReadExactly(head, 0, 5);
					int len = BitConverter.ToInt32(head, 0);
					if (len < 0 || len > 1 << 24) break;
					byte[] data = new byte[len];
					s.ReadExactly(data, 0, len);
					if (head[4] == CONTROL) {
						control(c, data);
						continue;
					}
					lock (sync) {
						if (c.closed) continue;
						count(c, false);
						push(c, NetworkEventType.DataEvent, 0, head[4], data);
					}
				}
			} catch (Exception) {
			}
			lock (sync) {
				if (!c.closed) push(c, NetworkEventType.DisconnectEvent, c.open ? (byte)0 : TIMEOUT);
				drop(c);
			}
			end(c);
		}

		static void control(Conn c, byte[] data)
		{
			if (data[0] == ACCEPT) {
				lock (sync) {
					if (c.closed) return;
					c.open = true;
					push(c, NetworkEventType.ConnectEvent, 0);
				}
			} else if (data[0] == PING) {
				data[0] = PONG;
				queue(c, CONTROL, data);
			} else if (data[0] == PONG) {
				c.rtt = clock.ElapsedMilliseconds - BitConverter.ToInt64(data, 1);
			}
		}

		static void writeLoop(Conn c)
		{
			NetworkStream s = c.tcp.GetStream();
			foreach (byte[] frame in c.outbox.GetConsumingEnumerable()) {
				long t0 = clock.ElapsedTicks;
				try {
					s.Write(frame, 0, frame.Length);
				} catch (Exception) {
					Interlocked.Increment(ref c.lost);
				}
				Interlocked.Add(ref ioTicks, clock.ElapsedTicks - t0);
				Interlocked.Decrement(ref outgoing);
			}
			try {
				c.tcp.Client.Shutdown(SocketShutdown.Send);
			} catch (Exception) {
			}
			end(c);
		}

		// The socket closes once both its reader and its writer are done.
		static void end(Conn c)
		{
			if (Interlocked.Increment(ref c.ends) == 2) c.tcp.Close();
		}

		// The connection leaves its host; what is queued is still written. Callers hold sync.
		static void drop(Conn c)
		{
			c.closed = true;
			c.host.conns.Remove(c.id);
			c.outbox.CompleteAdding();
		}

		static bool queue(Conn c, byte channel, byte[] payload)
		{
			byte[] frame = new byte[5 + payload.Length];
			BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
			frame[4] = channel;
			payload.CopyTo(frame, 5);
			try {
				Interlocked.Increment(ref outgoing);
				c.outbox.Add(frame);
				return true;
			} catch (InvalidOperationException) {
				Interlocked.Decrement(ref outgoing);
				return false;
			}
		}

		static void pingAll()
		{
			List<Conn> all = new List<Conn>();
			lock (sync) {
				foreach (Host h in hosts.Values) {
					foreach (Conn c in h.conns.Values) {
						if (c.open) all.Add(c);
					}
				}
			}
			foreach (Conn c in all) {
				byte[] ping = new byte[9];
				ping[0] = PING;
				BitConverter.GetBytes(clock.ElapsedMilliseconds).CopyTo(ping, 1);
				queue(c, CONTROL, ping);
			}
		}

		// Rates are the counts of the last whole second.
		static void roll(Conn c)
		{
			long now = clock.ElapsedMilliseconds;
			if (now - c.rateStart < 1000) return;
			c.sentRate = now - c.rateStart < 2000 ? c.sentNow : 0;
			c.recvRate = now - c.rateStart < 2000 ? c.recvNow : 0;
			c.sentNow = c.recvNow = 0;
			c.rateStart = now;
		}
		static void count(Conn c, bool sent)
		{
			roll(c);
			if (sent) c.sentNow++;
			else c.recvNow++;
		}

		// Starts connecting in the background; the host later reports a ConnectEvent, or a
		// DisconnectEvent when the connection fails or the listener turns it away.
		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
		{
			Conn c;
			lock (sync) {
				Host h;
				if (!hosts.TryGetValue(hostId, out h)) {
					error = WRONG_HOST;
					return 0;
				}
				c = newConn(h, new TcpClient());
			}
			error = 0;
			background(() => {
				try {
					c.tcp.Connect(address, port);
					setEndPoint(c);
				} catch (Exception) {
					lock (sync) {
						if (!c.closed) push(c, NetworkEventType.DisconnectEvent, TIMEOUT);
						drop(c);
					}
					c.tcp.Close();
					return;
				}
				start(c);
			});
			return c.id;
		}

		public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			connectionId = channelId = receivedSize = 0;
			error = 0;
			lock (sync) {
				Host h;
				if (!hosts.TryGetValue(hostId, out h)) {
					error = WRONG_HOST;
					return NetworkEventType.Nothing;
				}
				if (h.events.Count == 0) return NetworkEventType.Nothing;
				Event e = h.events.Dequeue();
				connectionId = e.conn;
				channelId = e.channel;
				error = e.error;
				if (e.data != null) {
					receivedSize = e.data.Length;
					if (e.data.Length > bufferSize) error = MESSAGE_TOO_LONG;
					Array.Copy(e.data, buffer, Math.Min(e.data.Length, bufferSize));
				}
				return e.type;
			}
		}

		static Conn find(int hostId, int connectionId, out byte error)
		{
			Host h;
			Conn c = null;
			error = 0;
			if (!hosts.TryGetValue(hostId, out h)) error = WRONG_HOST;
			else if (!h.conns.TryGetValue(connectionId, out c) || !c.open) error = WRONG_CONNECTION;
			return error == 0 ? c : null;
		}

		/// <summary>
		/// All channels share one TCP stream, so every send arrives once and in order whatever the
		/// channel's QoS, and any channel number is accepted. UNet applies each channel's QoS from
		/// the connection config and reports WrongChannel for a channel that is not configured.
		/// </summary>
		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			byte[] payload = new byte[size];
			Array.Copy(buffer, payload, size);
			lock (sync) {
				Conn c = find(hostId, connectionId, out error);
				if (c == null) return false;
				count(c, true);
				if (queue(c, (byte)channelId, payload)) return true;
				error = WRONG_CONNECTION;
				return false;
			}
		}

		// Closes the connection after what is queued for it; the other side sees a DisconnectEvent,
		// this side none.
		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			lock (sync) {
				Host h;
				Conn c = null;
				error = 0;
				if (!hosts.TryGetValue(hostId, out h)) error = WRONG_HOST;
				else if (!h.conns.TryGetValue(connectionId, out c)) error = WRONG_CONNECTION;
				if (c == null) return false;
				drop(c);
				return true;
			}
		}

		public static bool RemoveHost(int hostId)
		{
			Host h;
			lock (sync) {
				if (!hosts.TryGetValue(hostId, out h)) return false;
				hosts.Remove(hostId);
				foreach (Conn c in new List<Conn>(h.conns.Values)) drop(c);
			}
			if (h.listener != null) h.listener.Stop();
			return true;
		}

		// Closes every host and socket, so the ports can be taken again.
		public static void Shutdown()
		{
			List<int> ids;
			lock (sync) {
				ids = new List<int>(hosts.Keys);
			}
			foreach (int id in ids) RemoveHost(id);
		}

		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
		{
			lock (sync) {
				Conn c = find(hostId, connectionId, out error);
				address = c != null ? c.address : string.Empty;
				port = c != null ? c.port : 0;
			}
			network = NetworkID.Invalid;
			dstNode = NodeID.Invalid;
		}

		public static int GetCurrentIncomingMessageAmount()
		{
			int n = 0;
			lock (sync) {
				foreach (Host h in hosts.Values) {
					foreach (Event e in h.events) {
						if (e.type == NetworkEventType.DataEvent) n++;
					}
				}
			}
			return n;
		}

		public static int GetCurrentOutgoingMessageAmount() { return outgoing; }
		public static int GetNetIOTimeuS() { return (int)(ioTicks * 1000000 / Stopwatch.Frequency); }

		static int stat(int hostId, int connectionId, out byte error, Func<Conn, int> read)
		{
			lock (sync) {
				Conn c = find(hostId, connectionId, out error);
				if (c == null) return 0;
				roll(c);
				return read(c);
			}
		}
		public static int GetCurrentRtt(int hostId, int connectionId, out byte error) { return stat(hostId, connectionId, out error, c => (int)c.rtt); }
		public static int GetNetworkLostPacketNum(int hostId, int connectionId, out byte error) { return stat(hostId, connectionId, out error, c => c.lost); }
		public static int GetPacketReceivedRate(int hostId, int connectionId, out byte error) { return stat(hostId, connectionId, out error, c => c.recvRate); }
		public static int GetPacketSentRate(int hostId, int connectionId, out byte error) { return stat(hostId, connectionId, out error, c => c.sentRate); }
	}
}
