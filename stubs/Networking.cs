// Stand-in for UNet's message types (UnityEngine.Networking, .Networking.Types): MessageBase,
// NetworkWriter and NetworkReader with a real binary encoding (little-endian numbers, packed
// UInt32 in 7-bit groups, strings as a UInt16 byte count and UTF-8), and the configuration
// types that NetworkTransport takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Serialize(NetworkWriter writer) { }
		public virtual void Deserialize(NetworkReader reader) { }
	}

	public class NetworkWriter
	{
		readonly MemoryStream buf = new MemoryStream();
		public int Position { get { return (int)buf.Position; } }
		public byte[] ToArray() { return buf.ToArray(); }

		public void Write(byte value) { buf.WriteByte(value); }
		public void Write(bool value) { buf.WriteByte(value ? (byte)1 : (byte)0); }
		public void Write(short value) { buf.Write(BitConverter.GetBytes(value)); }
		public void Write(ushort value) { buf.Write(BitConverter.GetBytes(value)); }
		public void Write(int value) { buf.Write(BitConverter.GetBytes(value)); }
		public void Write(uint value) { buf.Write(BitConverter.GetBytes(value)); }
		public void Write(float value) { buf.Write(BitConverter.GetBytes(value)); }
		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(string value)
		{
			byte[] b = Encoding.UTF8.GetBytes(value ?? string.Empty);
			Write((ushort)b.Length);
			buf.Write(b);
		}
		// The message's own fields, with no length in front.
		public void Write(MessageBase msg) { msg.Serialize(this); }
		/// <summary>
		/// The low seven bits go first, and every byte but the last has its high bit set, so 300
		/// gives 0xAC 0x02. UNet's own packing differs: it uses one byte up to 240 and a lead byte
		/// from 241 on above that, so these bytes do not match UNet's.
		/// </summary>
		public void WritePackedUInt32(uint value)
		{
			while (value >= 0x80) {
				buf.WriteByte((byte)(value | 0x80));
				value >>= 7;
			}
			buf.WriteByte((byte)value);
		}
	}

	public class NetworkReader
	{
		readonly byte[] buf;
		int pos;
		public NetworkReader(byte[] buffer) { buf = buffer; }
		public int Position { get { return pos; } }

		int take(int n)
		{
			if (pos + n > buf.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end of " + buf.Length + " bytes");
			pos += n;
			return pos - n;
		}
		public byte ReadByte() { return buf[take(1)]; }
		public bool ReadBoolean() { return ReadByte() != 0; }
		public short ReadInt16() { return BitConverter.ToInt16(buf, take(2)); }
		public ushort ReadUInt16() { return BitConverter.ToUInt16(buf, take(2)); }
		public int ReadInt32() { return BitConverter.ToInt32(buf, take(4)); }
		public uint ReadUInt32() { return BitConverter.ToUInt32(buf, take(4)); }
		public float ReadSingle() { return BitConverter.ToSingle(buf, take(4)); }
		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public string ReadString()
		{
			int n = ReadUInt16();
			return Encoding.UTF8.GetString(buf, take(n), n);
		}
		public uint ReadPackedUInt32()
		{
			uint value = 0;
			for (int shift = 0; shift < 35; shift += 7) {
				byte b = ReadByte();
				value |= (uint)(b & 0x7F) << shift;
				if (b < 0x80) return value;
			}
			throw new InvalidDataException("NetworkReader: packed UInt32 longer than 5 bytes");
		}
		public T ReadMessage<T>() where T : MessageBase, new()
		{
			T msg = new T();
			msg.Deserialize(this);
			return msg;
		}
	}

	public enum QosType
	{
		Unreliable, UnreliableFragmented, UnreliableSequenced, Reliable, ReliableFragmented,
		ReliableSequenced, StateUpdate, ReliableStateUpdate, AllCostDelivery
	}

	public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing, BroadcastEvent }

	// The timings are kept but not used: TCP on the loopback does the delivery.
	public class ConnectionConfig
	{
		public readonly List<QosType> Channels = new List<QosType>();
		public byte AddChannel(QosType qos)
		{
			Channels.Add(qos);
			return (byte)(Channels.Count - 1);
		}
		public uint AckDelay, AllCostTimeout, ConnectTimeout, DisconnectTimeout, MinUpdateTimeout;
		public uint PingTimeout, ReducedPingTimeout, ResendTimeout;
		public ushort FragmentSize, MaxCombinedReliableMessageCount, MaxCombinedReliableMessageSize;
		public ushort MaxSentMessageQueueSize, PacketSize;
		public byte MaxConnectionAttempt, NetworkDropThreshold, OverflowDropThreshold;
		public bool IsAcksLong;
	}

	public class HostTopology
	{
		public ConnectionConfig DefaultConfig { get; private set; }
		public int MaxDefaultConnections { get; private set; }
		/// <summary>
		/// Any config and count are taken here, while UNet's HostTopology throws on a null config
		/// or on a count of zero or less.
		/// </summary>
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			DefaultConfig = defaultConfig;
			MaxDefaultConnections = maxDefaultConnections;
		}
	}
}

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }
	public enum NodeID : ushort { Invalid = 0 }
}
