// Stand-in for the LZF compression class (liblzf's format: literal runs and back references), real compress and decompress.
using System;

public class LZF
{
	const int HashLog = 14;
	const int HashSize = 1 << HashLog;
	const int MaxLiteral = 1 << 5;
	const int MaxOffset = 1 << 13;
	const int MaxReference = (1 << 8) + (1 << 3);

	/// <summary>Compresses input into output and returns the byte count written, or 0 when output is too small.
	/// A control byte below 32 starts a run of that many plus one literal bytes; any other starts a back reference:
	/// length in its top three bits (7 = one more length byte follows), offset in its low five bits and the next byte.</summary>
	public int Compress(byte[] input, int inputLength, byte[] output, int outputLength)
	{
		var table = new int[HashSize];
		for (int i = 0; i < HashSize; i++)
		{
			table[i] = -1;
		}
		int ip = 0;
		int op = 1;
		int literals = 0;
		if (outputLength == 0)
		{
			return 0;
		}
		while (ip < inputLength - 2)
		{
			int slot = Hash(input, ip);
			int reference = table[slot];
			table[slot] = ip;
			int offset = ip - reference - 1;
			if (reference >= 0 && offset < MaxOffset
				&& input[reference] == input[ip] && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2])
			{
				int maxLength = Math.Min(inputLength - ip - 2, MaxReference);
				int length = 2;
				do
				{
					length++;
				}
				while (length < maxLength && input[reference + length] == input[ip + length]);
				// A reference takes up to three bytes, then the next literal run's control byte.
				if (op - (literals == 0 ? 1 : 0) + 3 + 1 > outputLength)
				{
					return 0;
				}
				output[op - literals - 1] = (byte)(literals - 1);
				if (literals == 0)
				{
					op--;
				}
				int encoded = length - 2;
				if (encoded < 7)
				{
					output[op++] = (byte)((offset >> 8) + (encoded << 5));
				}
				else
				{
					output[op++] = (byte)((offset >> 8) + (7 << 5));
					output[op++] = (byte)(encoded - 7);
				}
				output[op++] = (byte)offset;
				literals = 0;
				op++;
				for (int p = ip + 1; p < ip + length && p < inputLength - 2; p++)
				{
					table[Hash(input, p)] = p;
				}
				ip += length;
				continue;
			}
			if (!CopyLiteral(input, ref ip, output, ref op, outputLength, ref literals))
			{
				return 0;
			}
		}
		while (ip < inputLength)
		{
			if (!CopyLiteral(input, ref ip, output, ref op, outputLength, ref literals))
			{
				return 0;
			}
		}
		output[op - literals - 1] = (byte)(literals - 1);
		if (literals == 0)
		{
			op--;
		}
		return op;
	}

	static bool CopyLiteral(byte[] input, ref int ip, byte[] output, ref int op, int outputLength, ref int literals)
	{
		if (op + 1 >= outputLength)
		{
			return false;
		}
		literals++;
		output[op++] = input[ip++];
		if (literals == MaxLiteral)
		{
			output[op - literals - 1] = (byte)(literals - 1);
			literals = 0;
			op++;
		}
		return true;
	}

	static int Hash(byte[] data, int p)
	{
		int v = (data[p] << 16) | (data[p + 1] << 8) | data[p + 2];
		return ((v >> (3 * 8 - HashLog)) - v * 5) & (HashSize - 1);
	}

	/// <summary>Decompresses input into output and returns the byte count written, or 0 when output is too small or
	/// the data is not valid LZF.</summary>
	public static int Decompress(byte[] input, int inputLength, byte[] output, int outputLength)
	{
		int ip = 0;
		int op = 0;
		while (ip < inputLength)
		{
			int control = input[ip++];
			if (control < MaxLiteral)
			{
				int count = control + 1;
				if (op + count > outputLength || ip + count > inputLength)
				{
					return 0;
				}
				Array.Copy(input, ip, output, op, count);
				ip += count;
				op += count;
				continue;
			}
			int length = control >> 5;
			if (length == 7)
			{
				if (ip >= inputLength)
				{
					return 0;
				}
				length += input[ip++];
			}
			if (ip >= inputLength)
			{
				return 0;
			}
			int reference = op - ((control & 0x1f) << 8) - input[ip++] - 1;
			length += 2;
			if (reference < 0 || op + length > outputLength)
			{
				return 0;
			}
			for (int i = 0; i < length; i++)
			{
				output[op++] = output[reference++];
			}
		}
		return op;
	}
}
