/*
 * Builds text in a reusable StringBuilder, writing integers digit by digit from a lookup table,
 * and refreshes a cached string after every change so ToString can return it without converting
 * again.
 */
using System;
using System.Text;

namespace GaltaVik
{
	public class GarbageFreeStringBuilder
	{
		#region Character digit lookup arrays

		private static readonly char[] digitLookup =
		{
			'0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
			'A', 'B', 'C', 'D', 'E', 'F'
		};

		#endregion

		#region Fields and Properties

		private static readonly uint decimalPlaces = 5U;
		//5 digits for accuracy = 00.00001

		//Internal StringBuilder
		private int sbCapacity;
		private StringBuilder sb = new StringBuilder();
		private string myString = string.Empty;

		//Public properties
		public int Length
		{
			set
			{
				this.sb.Length = value;
				this.UpdateMyString();
			}
			get
			{
				return this.sb.Length;
			}
		}

		/// <summary>
		/// Update our buffered string
		/// </summary>
		private void UpdateMyString()
		{
			this.myString = this.sb.ToString();
		}

		#endregion

		#region Functions

		public void Append(uint value, int padAmount)
		{
			Append(value, padAmount, ' ');
		}
		/// <summary>
		/// Appends max(padAmount, digit count) pad characters, then overwrites the rightmost ones
		/// with digits from last to first; 42 with pad 5 gives three spaces then 42, and 0 counts
		/// as one digit.
		/// </summary>
		public void Append(uint value, int padAmount, char padCharacter)
		{
			int digitCount = 0;
			uint reductionValue = value;
			do
			{
				reductionValue /= 10U;
				digitCount++;
			} while (reductionValue > 0U);

			this.sb.Append(padCharacter, Math.Max(padAmount, digitCount));

			int i = sb.Length;

			while (digitCount > 0)
			{
				i--;
				this.sb[i] = digitLookup[value % 10U];
				value /= 10U;
				digitCount--;
			}
			digitCount++;

			this.UpdateMyString();
		}
		public void Append(int value, int padAmount = 0)
		{
			Append(value, padAmount, ' ');
		}
		public void Append(int value, int padAmount, char padCharacter)
		{
			// The minus sign goes before the padding, so -7 with pad 3 gives a minus, two spaces
			// and 7.
			if (value < 0)
			{
				this.sb.Append("-");
				Append(-value, padAmount, padCharacter);
			}
			else
			{
				Append((uint)value, padAmount, padCharacter);
			}
		}
		public void Append(string value)
		{
			this.sb.Append(value);
			this.UpdateMyString();
		}

		public void Prepend(string value)
		{
			this.sb.Insert(0, value);
			this.UpdateMyString();
		}

		public void Set(string value)
		{
			this.sb.Length = 0;
			Append(value);
		}

		/// <summary>
		/// Returns the string cached at the last change.
		/// </summary>
		public new string ToString()
		{
			return this.myString;
		}

		#endregion
	}
}
