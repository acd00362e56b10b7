using System;
namespace Agilent.Physics.BasicMath
{
	/// <summary>
	/// Integer logarithms built from two tables: the position of the highest set bit, then a lookup
	/// of log2 for the top 14 significant bits.
	/// </summary>
	public class IntLog
	{
		/// <summary>
		/// The lookup table has 2^14 = 16384 entries, so values below 16384 are looked up directly
		/// with no shift.
		/// </summary>
		private const int SignificantBits = 14;
		private const int FinalShift = 13;
		private const double BaseConvert = 0.301029995664; // Math.Log(2)/Math.Log(10)
		private static int[] m_LogTable256;
		private static float[] m_LookupTable;

		static IntLog()
		{
			// Each entry holds the index of the highest set bit of its index, e.g. entry 200 = 7,
			// because 128 <= 200 < 256.
			IntLog.m_LogTable256 = new int[256];
			IntLog.m_LogTable256[1] = 0;
			for (int i= 2; i < 256; i++)
			{
				IntLog.m_LogTable256[i]=1+IntLog.m_LogTable256[i/2];
			}
			// Zero has no set bit, so it gets -1; the first loop never writes this entry because
			// it starts at 2.
			IntLog.m_LogTable256[0] = -1; // Protection against floating point exception
			IntLog.m_LookupTable = new float[1 << IntLog.SignificantBits];
			for (int i = 1; i < 1 << IntLog.SignificantBits; i++)
			{
				// Entry 0 stays 0f, so a zero input gives a result of 0 rather than negative
				// infinity.
				IntLog.m_LookupTable[i] = (float)(Math.Log((double)i) / Math.Log(2));
			}
 		}
 
		// Log10 function delivers 7 digits of accuracy across the full uint32 range
		public static double Log10(uint v)
		{
			// This can be done with floating point intrinsics,
			// but in a platform-specific way
			int power;
			uint tempVal;
			int tempValb0, tempValb16, tempValb32, tempValb48;
			// The value is scanned from the top byte down, and the first non-zero byte gives the
			// highest set bit. For example, v = 0x00012345 has bit 16 as its highest.
			unchecked { tempValb48 = (int)(tempVal = v>>24); }
			if (tempVal != 0) power = 24 + IntLog.m_LogTable256[tempValb48];
			else
			{
				unchecked { tempValb32 = (int)(tempVal = v >> 16); }
				if (tempVal != 0) power = 16 + IntLog.m_LogTable256[tempValb32];
				else
				{
					unchecked { tempValb16 = (int)(tempVal = v >> 8); }
					if (tempVal != 0) power = 8 + IntLog.m_LogTable256[tempValb16];
					else
						unchecked { tempValb0 = (int)(tempVal = v); power = IntLog.m_LogTable256[tempValb0]; }
				}
			}
			// Eliminate negative values, get result for one fractional binary digit
			int tempShift = power-IntLog.FinalShift;
			double result;
			// Shifting right by power-13 keeps the top 14 bits as a table index below 16384. The
			// shift is added back because log2(x * 2^k) = log2(x) + k. For example, v = 1000000
			// has power 19 and shift 6, so the result is table[15625] + 6, about 19.93.
			if (tempShift > 0) result = IntLog.m_LookupTable[v >> tempShift] + tempShift;
			else result = IntLog.m_LookupTable[v];
			// log2 times log10(2) gives log10. For example, 19.93 * 0.30103 is about 6.0.
			return result*IntLog.BaseConvert;  // Math.Log(2)/Math.Log(10);
		}

		/// <summary>
		/// Same as Log10(uint) but scaled by 20, which is the decibel form of an amplitude ratio:
		/// 20*log10(v).
		/// </summary>
		public static double Log10_20(uint v)
		{
			// This can be done with floating point intrinsics,
			// but in a platform-specific way
			uint tempVal;
			int tempValb0, tempValb16, tempValb32, tempValb48;
			int power;
			unchecked { tempValb48 = (int)(tempVal = v >> 24); }
			if (tempVal != 0) power = 24 + IntLog.m_LogTable256[tempValb48];
			else
			{
				unchecked { tempValb32 = (int)(tempVal = v >> 16); }
				if (tempVal != 0) power = 16 + IntLog.m_LogTable256[tempValb32];
				else
				{
					unchecked { tempValb16 = (int)(tempVal = v >> 8); }
					if (tempVal != 0) power = 8 + IntLog.m_LogTable256[tempValb16];
					else
						unchecked { tempValb0 = (int)(tempVal = v); power = IntLog.m_LogTable256[tempValb0]; }
				}
			}
			// Eliminate negative values, get result for one fractional binary digit
			int tempShift = power-IntLog.FinalShift;
			double result;
			if (tempShift > 0) result = IntLog.m_LookupTable[v >> tempShift] + tempShift;
			else result = IntLog.m_LookupTable[v];
			return result*IntLog.BaseConvert*20;  // Math.Log(2)/Math.Log(10);
		}


		// Log10 function delivers 7 digits of accuracy across the full uint32 range
		public static double Log10(ulong v)
		{
			// This can be done with floating point intrinsics,
			// but in a platform-specific way
			int power;
			ulong tempVal;
			ulong tempValb0, tempValb16, tempValb32, tempValb48;


			// The same byte-by-byte scan as the uint version, over eight bytes instead of four.
			tempValb48 = (tempVal = v >> 56);
			if (tempVal != 0) power = 56 + IntLog.m_LogTable256[tempValb48];
			else
			{
				tempValb32 = (tempVal = v >> 48);
				if (tempVal != 0) power = 48 + IntLog.m_LogTable256[tempValb32];
				else
				{
					tempValb16 = (tempVal = v >> 40);
					if (tempVal != 0) power = 40 + IntLog.m_LogTable256[tempValb16];
					else
					{
						tempValb16 = (tempVal = v >> 32);
						if (tempVal != 0) power = 32 + IntLog.m_LogTable256[tempValb16];
						else
						{
							tempValb48 = (tempVal = v >> 24);
							if (tempVal != 0) power = 24 + IntLog.m_LogTable256[tempValb48];
							else
							{
								tempValb32 = (tempVal = v >> 16);
								if (tempVal != 0) power = 16 + IntLog.m_LogTable256[tempValb32];
								else
								{
									tempValb16 = (tempVal = v >> 8);
									if (tempVal != 0) power = 8 + IntLog.m_LogTable256[tempValb16];
									else
									{
										tempValb0 = (uint)(tempVal = v); power = IntLog.m_LogTable256[tempValb0];
									}
								}
							}
						}
					}
				}
			}

			// Eliminate negative values, get result for one fractional binary digit
			int tempShift = power-IntLog.FinalShift;
			double result;
			// For large inputs, the dropped low bits make the result approximate, because only the
			// top 14 bits are kept.
			if (tempShift > 0) result = IntLog.m_LookupTable[v >> tempShift] + tempShift;
			else result = IntLog.m_LookupTable[v];
			return result*IntLog.BaseConvert;  // Math.Log(2)/Math.Log(10);
		}

		/// <summary>
		/// The 64-bit counterpart of Log10_20(uint): 20*log10(v).
		/// </summary>
		public static double Log10_20(ulong v)
		{
			// This can be done with floating point intrinsics,
			// but in a platform-specific way
			int power;
			ulong tempVal;
			ulong tempValb0, tempValb16, tempValb32, tempValb48;


			tempValb48 = (tempVal = v >> 56);
			if (tempVal != 0) power = 56 + IntLog.m_LogTable256[tempValb48];
			else
			{
				tempValb32 = (tempVal = v >> 48);
				if (tempVal != 0) power = 48 + IntLog.m_LogTable256[tempValb32];
				else
				{
					tempValb16 = (tempVal = v >> 40);
					if (tempVal != 0) power = 40 + IntLog.m_LogTable256[tempValb16];
					else
					{
						tempValb16 = (tempVal = v >> 32);
						if (tempVal != 0) power = 32 + IntLog.m_LogTable256[tempValb16];
						else
						{
							tempValb48 = (tempVal = v >> 24);
							if (tempVal != 0) power = 24 + IntLog.m_LogTable256[tempValb48];
							else
							{
								tempValb32 = (tempVal = v >> 16);
								if (tempVal != 0) power = 16 + IntLog.m_LogTable256[tempValb32];
								else
								{
									tempValb16 = (tempVal = v >> 8);
									if (tempVal != 0) power = 8 + IntLog.m_LogTable256[tempValb16];
									else
									{
										tempValb0 = (uint)(tempVal = v); power = IntLog.m_LogTable256[tempValb0];
									}
								}
							}
						}
					}
				}
			}

			// Eliminate negative values, get result for one fractional binary digit
			int tempShift = power-IntLog.FinalShift;
			double result;
			if (tempShift > 0) result = IntLog.m_LookupTable[v >> tempShift] + tempShift;
			else result = IntLog.m_LookupTable[v];
			return result*IntLog.BaseConvert*20;  // Math.Log(2)/Math.Log(10);
		}


	}
}
