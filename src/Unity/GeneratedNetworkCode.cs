/*
 * Serialises string arrays for UNet messages as a UInt16 count followed by each string. Both
 * writers produce the same layout. A null array is written as count 0, and the reader turns count
 * 0 into an empty array, so null arrays arrive as empty ones.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
public class GeneratedNetworkCode
{
	public static void _WriteArrayString_None (NetworkWriter writer, string[] value)
	{
		// Null is encoded as count 0, which cannot be told apart from an empty array.
		if (value == null) { writer.Write((UInt16)0); return; }
		UInt16 arrayLength = (UInt16)value.Length;
		writer.Write(arrayLength);
		for (ushort i = 0; i < value.Length; i++)
		{
						writer.Write(value[i]);
		}
	}

	public static void WriteArrayString (NetworkWriter writer, string[] value)
	{
		if (value == null) { writer.Write((UInt16)0); return; }
		UInt16 arrayLength = (UInt16)value.Length;
		writer.Write(arrayLength);
		for (ushort i = 0; i < value.Length; i++)
		{
						writer.Write(value[i]);
		}
	}

	public static String[] _ReadArrayString_None (NetworkReader reader)
	{
		int num = reader.ReadUInt16();
		// A count of 0 returns a new empty array, never null.
		if (num == 0)
			return new String[0];
		String[] arrayString = new String[num];
		for (int i = 0; i < num; i++)
		{
			arrayString[i] = reader.ReadString();
		}
		return arrayString;
	}
}
}
