/*
 * Keeps a set of flags as bits in a uint. Binary does bitwise add, check and remove, logging a
 * Unity warning when an operand is not a power of two. BinaryEnum maps each enum member to a
 * single bit and delegates to a Binary.
 */
using System.Linq;
using UnityEngine;

namespace Solvira.Math
{
    public class BinaryEnum<T> where T: System.Enum
    {
        protected Binary _binary;
        public BinaryEnum()
        {
            _binary = new Binary(0);
        }

        public BinaryEnum(T element)
        {
            _binary = new Binary(GetEnumValue(element));
        }

        public BinaryEnum(int value)
        {
            _binary = new Binary((uint)value);
        }

        public uint Value
        {
            get => _binary.Value;
        }

        /// <summary>
        /// The bit comes from the member's position in the name list, not its numeric value; for
        /// example, the third declared name gives 2^2 = 4. A name that is not found gives 0.
        /// </summary>
        protected uint GetEnumValue(T element)
        {
            var names = System.Enum.GetNames(typeof(T));
            var index = names.ToList().IndexOf(element.ToString());
            if (index >= 0)
                return (uint)Mathf.RoundToInt(Mathf.Pow(2, index));
            else
                return 0;
        }

        public void Add(T element)
        {
            _binary.Add(GetEnumValue(element));
        }
        public bool Check(T element)
        {
            return _binary.Check(GetEnumValue(element));
        }
        public void Remove(T element)
        {
            _binary.Remove(GetEnumValue(element));
        }
    }

    public class Binary
    {
        uint _value;
        public bool pureBinaryWarning = true;
        public Binary(uint value, bool pureBinaryWarning = true)
        {
            Value = value;
            this.pureBinaryWarning = pureBinaryWarning;
        }
        public uint Value { get => _value; set => _value = value; }
        public void Add(uint number)
        {
            PureBinaryWarning(number);
            Value = OR(number);
        }
        /// <summary>
        /// True only when every bit of number is set, so Check(0) is always true.
        /// </summary>
        public bool Check(uint number)
        {
            PureBinaryWarning(number);
            return AND(number) == number;
        }
        /// <summary>
        /// Clears bits only when all of them are set, so the XOR here acts as a clear. For example,
        /// removing 4 from Value 5 (binary 101) gives 5 ^ 4 = 1, while removing 6 from 5 changes
        /// nothing.
        /// </summary>
        public void Remove(uint number)
        {
            PureBinaryWarning(number);
            if (Check(number))
            {
                Value = XOR(number);
            }
        }
        /// <summary>
        /// Treats 0 as pure. Otherwise the base-2 logarithm must be whole, meaning number is a
        /// power of two such as 1, 2 or 8.
        /// </summary>
        public bool IsPureBinary(uint number)
        {
            if (number < 0) return false;
            if (number == 0) return true;
            var pow = Mathf.Log(number) / Mathf.Log(2);
            return Mathf.Ceil(pow) == Mathf.Floor(pow);
        }

        protected void PureBinaryWarning(uint number)
        {
            if (pureBinaryWarning && !IsPureBinary(number))
            {
                Debug.LogWarning("Operations with non-pure binary numbers are risky.");
            }
        }

        public uint AND(uint number)
        {
            return AND(Value, number);
        }
        public uint OR(uint number)
        {
            return OR(Value, number);
        }
        public uint XOR(uint number)
        {
            return XOR(Value, number);
        }

        public static uint AND(uint a, uint b)
        {
            return a & b;
        }
        public static uint OR(uint a, uint b)
        {
            return a | b;
        }
        public static uint XOR(uint a, uint b)
        {
            return a ^ b;
        }
    }
}
