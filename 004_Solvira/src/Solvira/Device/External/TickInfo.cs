using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvira.Device.External
{
	/// <summary>
	/// Represents a TickInfo Object from the Static VR platform.
	/// This gives an instantaneous snapshot of the pressure of each sensor.
	/// </summary>
	[System.Serializable]
	public class TickInfo
	{
		/// <summary>
		/// Tick count of the measure.
		/// </summary>
		public long tick
		{
			get; set;
		}
		/// <summary>
		/// The weight measured on the 4 pressure sensors
		/// </summary>
		public float[] channels
		{
			get; set;
		} = new float[4];
		/// <summary>
		/// Date of the TickInfo measure.
		/// </summary>
		public System.DateTime date;

		/// <summary>
		/// Default empty TickInfo .
		/// </summary>
		public TickInfo() { }

		/// <summary>
		/// TickInfo created from transmitted data values.
		/// </summary>
		/// <param name="data">The data representing the tick in bytes</param>
		public TickInfo(byte[] data)
		{
			// A tick frame is exactly 17 bytes; bytes 0 to 2 are not read here.
			if (data.Length != 17)
				throw new ArgumentException();

			// Tick is the big-endian value of bytes 3 and 4, so it ranges from 0 to 65535. This
			// constructor does not set date, which stays at its default.
			tick = ConvertToLong(data, 3, 2);
			for (int i = 0; i < channels.Length; i++)
			{
				// Each channel is 3 big-endian bytes starting at 5, 8, 11 and 14, divided by
				// 10000. Bytes 01 86 A0 give 100000, which becomes 10.0. Values are unsigned, so
				// parsed channels are never negative and top out at 1677.7215.
				channels[i] = ConvertToLong(data, 5 + i * 3, 3) / 10000f;
			}
		}
		/// <summary>
		/// Reads count bytes as an unsigned big-endian integer.
		/// </summary>
		private static long ConvertToLong(byte[] data, int startIndex, int count)
		{
			long value = 0;
			for (int i = startIndex; i < startIndex + count; i++)
			{
				value = (value << 8) + data[i];
			}
			return value;
		}

		/// <summary>
		/// Subtracts a calibration value to the TickInfo.
		/// </summary>
		/// <param name="baseline">the baseline to remove</param>
		/// <returns>Return a new TickInfo with the baseline being calculated off.</returns>
		public TickInfo ApplyBaseLine(TickInfo baseline)
		{
			TickInfo result = new TickInfo();
			result.tick = tick;
			// Both ticks must hold 4 channels. Tick and date come from this instance, not from the
			// baseline.
			result.channels = new float[]{ 	channels[0] - baseline.channels[0],
												channels[1] - baseline.channels[1],
												channels[2] - baseline.channels[2],
												channels[3] - baseline.channels[3]};
			result.date = date;
			return result;
		}

		/// <summary>
		/// Returns the sum of each channels.
		/// </summary>
		public float Weight
        {
			get { return channels.Sum(); }
        }

		/// <summary>
		/// Returns the sum of front channels.
		/// </summary>
		public float FrontWeight
		{
			// Channel order is 0 rear-left, 1 rear-right, 2 front-right, 3 front-left, as the
			// single-channel properties below map it.
			get { return channels[2] + channels[3]; }
		}

		/// <summary>
		/// Returns the sum of rear channels.
		/// </summary>
		public float RearWeight
		{
			get { return channels[0] + channels[1]; }
		}

		/// <summary>
		/// Returns the sum of left channels.
		/// </summary>
		public float LeftWeight
		{
			get { return channels[0] + channels[3]; }
		}

		/// <summary>
		/// Returns the sum of right channels.
		/// </summary>
		public float RightWeight
		{
			get { return channels[1] + channels[2]; }
		}

		/// <summary>
		/// Returns the front left channel.
		/// </summary>
		public float FrontLeftWeight
		{
			get { return channels[3]; }
		}

		/// <summary>
		/// Returns the front right channel.
		/// </summary>
		public float FrontRightWeight
		{
			get { return channels[2]; }
		}

		/// <summary>
		/// Returns the rear right channel.
		/// </summary>
		public float RearRightWeight
		{
			get { return channels[1]; }
		}

		/// <summary>
		/// Returns the rear left channel.
		/// </summary>
		public float RearLeftWeight
		{
			get { return channels[0]; }
		}

		/// <summary>
		/// Returns a string representing all the channels.
		/// </summary>
		/// <returns>Returns a string representation of the channels.</returns>
		public override string ToString()
		{
			return $"{tick} - FL:{channels[3].ToString("F3")}, FR:{channels[2].ToString("F3")}, RL:{channels[0].ToString("F3")}, RR:{channels[1].ToString("F3")}, ({date.ToString("HH:mm:ss:fff")})";
		}
        #region Operators
        /// <param name="a">The first tick to add.</param>
		/// <param name="b">The second tick to add.</param>
        /// <returns>Returns the sum of the two tick values.</returns>
        public static TickInfo operator +(TickInfo a, TickInfo b)
        {
			TickInfo c = new TickInfo();
			c.tick = b.tick;
			c.channels = new float[]{ 	a.channels[0] + b.channels[0],
										a.channels[1] + b.channels[1],
										a.channels[2] + b.channels[2],
										a.channels[3] + b.channels[3]};
			c.date = b.date;

			return c;
		}
		/// <param name="a">The first tick to substract.</param>
		/// <param name="b">The second tick to substract.</param>
		/// <returns>Returns the substraction of the two tick values.</returns>
		public static TickInfo operator -(TickInfo a, TickInfo b)
        {
			// The result takes tick and date from b, because + keeps them from its second operand
			// and * keeps b's.
			return a + b * -1;
		}
		/// <param name="a">The first tick to multiply.</param>
		/// <param name="n">The value to multiply the tick with.</param>
		/// <returns>Returns the tick multiplied by a value.</returns>
		public static TickInfo operator *(TickInfo a, float n)
		{
			TickInfo c = new TickInfo();
			c.tick = a.tick;
			c.channels = new float[] { 	a.channels[0] * n, 
										a.channels[1] * n, 
										a.channels[2] * n, 
										a.channels[3] * n };
			c.date = a.date;

			return c;
		}

		/// <param name="n">The value to multiply the tick with.</param>
		/// <param name="a">The first tick to multiply.</param>
		/// <returns>Returns the tick multiplied by a value.</returns>
		public static TickInfo operator *(float n, TickInfo a)
        {
			return a * n;
        }

		/// <param name="a">The first tick to divide.</param>
		/// <param name="n">The dividend to divide the tick with.</param>
		/// <returns>Returns the tick divided by a value.</returns>
		public static TickInfo operator /(TickInfo a, float n)
		{
			// When n is 0, float division gives infinite or NaN channels.
			return a * (1/n);
		}

        #endregion

        /// <summary>
        /// An empty list gives a default tick with 4 zero channels. The sum starts from the first
        /// element, but += builds new objects, so list items are never modified. Tick and date end
        /// up from the last element.
        /// </summary>
        internal static TickInfo Average(List<TickInfo> lastDatas)
        {
            if (lastDatas.Count == 0)
                return new TickInfo();

			TickInfo result = lastDatas[0];
			for (int i = 1; i < lastDatas.Count; i++)
				result += lastDatas[i];

			return result / lastDatas.Count;
        }
    }
}
