// Stand-in for CodeStage Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): values kept
// xor-ed in memory, with implicit conversions to and from the plain types so callers use them
// as ints, floats, doubles and bools.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Nothing here reports tampering: a changed hidden value is simply read back as whatever the
	/// xor gives. The Anti-Cheat Toolkit's obscured types instead notify its cheating detector.
	/// </summary>
	public struct ObscuredInt : IEquatable<ObscuredInt>, IFormattable
	{
		const int Key = 0x5A3C96E1;
		readonly int hidden;
		readonly bool set; // default(ObscuredInt) holds 0

		ObscuredInt(int value) { hidden = value ^ Key; set = true; }

		int Value { get { return set ? hidden ^ Key : 0; } }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Value; }

		public bool Equals(ObscuredInt other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	public struct ObscuredFloat : IEquatable<ObscuredFloat>, IFormattable
	{
		const int Key = 0x2B7D41C5;
		readonly int hidden;
		readonly bool set; // default(ObscuredFloat) holds 0

		ObscuredFloat(float value) { hidden = BitConverter.SingleToInt32Bits(value) ^ Key; set = true; }

		float Value { get { return set ? BitConverter.Int32BitsToSingle(hidden ^ Key) : 0f; } }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.Value; }

		public bool Equals(ObscuredFloat other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	public struct ObscuredDouble : IEquatable<ObscuredDouble>, IFormattable
	{
		const long Key = 0x4E91D2A7360BC85FL;
		readonly long hidden;
		readonly bool set; // default(ObscuredDouble) holds 0

		ObscuredDouble(double value) { hidden = BitConverter.DoubleToInt64Bits(value) ^ Key; set = true; }

		double Value { get { return set ? BitConverter.Int64BitsToDouble(hidden ^ Key) : 0d; } }

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble value) { return value.Value; }

		public bool Equals(ObscuredDouble other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredDouble && Equals((ObscuredDouble)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		const byte Key = 0xA5;
		readonly byte hidden;
		readonly bool set; // default(ObscuredBool) holds false

		ObscuredBool(bool value) { hidden = (byte)((value ? 1 : 0) ^ Key); set = true; }

		bool Value { get { return set && (hidden ^ Key) != 0; } }

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.Value; }

		public bool Equals(ObscuredBool other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
	}

	/// <summary>
	/// Only the static xor helper exists here. In the Anti-Cheat Toolkit, ObscuredString is also a
	/// type that holds a string, with implicit conversions to and from string.
	/// </summary>
	public static class ObscuredString
	{
		const string Key = "7Kq2";

		/// <summary>Xors every char with the key; applying it twice gives the input back.</summary>
		public static string EncryptDecrypt(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			char[] result = new char[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				result[i] = (char)(value[i] ^ Key[i % Key.Length]);
			}
			return new string(result);
		}
	}
}
