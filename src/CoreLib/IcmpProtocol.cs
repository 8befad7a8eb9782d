/*
 * Defines ICMPv4 and ICMPv6 message type codes, header size constants, and two packet classes that
 * serialize an 8-byte ICMP header followed by the caller's Data. The v4 ToBytes fills in the
 * one's-complement Internet checksum over the whole message. The v6 ToBytes writes type, code,
 * identifier and sequence number and leaves header bytes 2–3 zero.
 */
using System;

namespace CoreLib
{
	public static class IcmpProtocol
	{
		public enum Icmpv6MessageType : byte
		{
			DestinationUnreachable = 1,
			PacketTooBig,
			TimeExceeded,
			ParameterProblem,
			EchoRequest = 128,
			EchoReply,
			MulticastListenerQuery,
			MulticastListenerReport,
			MulticastListenerDone,
			RouterSolicitation,
			RouterAdvertisement,
			NeighborSolicitation,
			NeighborAdvertisement
		}

		public enum Icmpv4MessageType : byte
		{
			EchoReply,
			EchoRequest = 8,
			Timestamp = 13,
			TimestampReply,
			InformationRequest,
			InformationReply,
			/// <summary>
			/// Members after an explicit value count up from it, so DestinationUnreachable is 3,
			/// SourceQuench 4, Redirect 5 and ParameterProblem 12, even though they are declared
			/// after the 13–16 group.
			/// </summary>
			Unassigned = 2,
			DestinationUnreachable,
			SourceQuench,
			Redirect,
			TimeExceeded = 11,
			ParameterProblem
		}

		public const short IcmpHeaderSize = 8;

		public const byte DefaultDataSize = 32;

		public const short Ipv4HeaderSize = 20;

		/// <summary>
		/// This is the 20-byte IPv4 header plus the 8-byte ICMP header.
		/// </summary>
		public const short Ipv4IcmpHeaderSize = 28;

		public const short Ipv6IcmpHeaderSize = 48;

		public const short Ipv6HeaderSize = 40;

		public const short Ipv6ChecksumHeaderSize = 48;

		public const short Icmpv6HeaderSize = 8;

		public class Icmpv4Packet
		{
			public Icmpv4MessageType Type;

			public byte Code;

			public ushort Identifier;

			public ushort SequenceNumber;

			public byte[] Data;

			public byte[] ToBytes()
			{
				// Data must be non-null. The header takes bytes 0–7, and the checksum bytes 2–3
				// are still zero while the sum is taken, as the checksum rule requires.
				byte[] packet = new byte[8 + Data.Length];
				packet[0] = (byte)Type;
				packet[1] = Code;
				Buffer.BlockCopy(Data, 0, packet, 8, Data.Length);
				Buffer.BlockCopy(BitConverter.GetBytes(Identifier), 0, packet, 4, 2);
				Buffer.BlockCopy(BitConverter.GetBytes(SequenceNumber), 0, packet, 6, 2);
				ulong checksum = 0uL;
				int index = 0;
				for (; index < packet.Length - 1; index += 2)
				{
					// BitConverter uses machine byte order both for reading here and for writing
					// the result below; a one's-complement sum comes out the same in either order,
					// so the checksum is valid on any host. Identifier and SequenceNumber are
					// likewise stored in machine byte order.
					checksum += BitConverter.ToUInt16(packet, index);
				}
				// An odd final byte is added on its own.
				if (index != packet.Length)
				{
					checksum += packet[index];
				}
				// Carries are folded back in twice: a sum of 0x12345 becomes 0x1 + 0x2345 =
				// 0x2346, and the stored checksum is ~0x2346 = 0xDCB9.
				checksum = (checksum >> 16) + (checksum & 0xFFFF);
				checksum += checksum >> 16;
				Buffer.BlockCopy(BitConverter.GetBytes((ushort)(~checksum)), 0, packet, 2, 2);
				return packet;
			}
		}

		public class Icmpv6Packet
		{
			public Icmpv6MessageType Type;

			public byte Code;

			public ushort Checksum;

			public ushort Identifier;

			public ushort SequenceNumber;

			public byte[] Data;

			public byte[] ToBytes()
			{
				byte[] packet = new byte[8 + Data.Length];
				packet[0] = (byte)Type;
				packet[1] = Code;
				Buffer.BlockCopy(Data, 0, packet, 8, Data.Length);
				Buffer.BlockCopy(BitConverter.GetBytes(Identifier), 0, packet, 4, 2);
				Buffer.BlockCopy(BitConverter.GetBytes(SequenceNumber), 0, packet, 6, 2);
				return packet;
			}
		}
	}
}
