/*
 * Converts between raw encoder counts and axis positions, and renders status words as readable
 * reports, for three encoder types. The static constructor registers one handler per type holding
 * four conversion functions. Each public method looks the type up and calls the matching function,
 * falling back to -1 or an empty string for a type with no handler. Error response strings are
 * mapped to error codes through a fixed table.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mirovex.Core.Interface.HardwareData
{
	/// <summary>
	/// Provides helper for interfacing with different encoder types
	/// </summary>
	public static class EncoderUtil
	{
		/// <summary>
		/// Maps each encoder type to the handlers used to convert and interpret its values
		/// </summary>
		private static Dictionary<EncoderType, EncoderHandler> EncoderMap = new Dictionary<EncoderType, EncoderHandler>();

		/// <summary>
		/// Runs once before first use, after both static field initializers. Adding another encoder
		/// type needs one more entry here with all four functions.
		/// </summary>
		static EncoderUtil()
		{
			EncoderMap.Add(EncoderType.LA11, new EncoderHandler(LA11ConvertPosition, LA11ToEncoderUnits, LA11ToAxisReference, LA11InterpretStatus));
			EncoderMap.Add(EncoderType.MHA8, new EncoderHandler(MHA8ConvertPosition, MHA8ToEncoderUnits, MHA8ToAxisReference, MHA8InterpretStatus));
			EncoderMap.Add(EncoderType.AMT212A, new EncoderHandler(AMT212AConvertPosition, AMT212AToEncoderUnits, AMT212AToAxisReference, AMT212AInterpretStatus));
		}

		/// <summary>
		/// Keys match exactly and case-sensitively, so "E30" or " e30" is not recognised.
		/// </summary>
		private static readonly Dictionary<string, EncoderErrorCode> _errorMap = new Dictionary<string, EncoderErrorCode>
		{
			{"e30", EncoderErrorCode.NOT_SET},
			{"e31", EncoderErrorCode.BAD_CRC},
			{"e32", EncoderErrorCode.STATUS},
			{"e33", EncoderErrorCode.COMM}
		};

		/// <summary>
		/// Returns NONE for a null, empty or unlisted response, so these cases cannot be told apart
		/// from the result.
		/// </summary>
		public static EncoderErrorCode ParseErrorCode(string errorResponse)
		{
			var error = EncoderErrorCode.NONE;
			if (!string.IsNullOrEmpty(errorResponse) && _errorMap.ContainsKey(errorResponse))
			{
				error = _errorMap[errorResponse];
			}

			return error;
		}

		/// <summary>
		/// True only when the response is one of the four listed strings. The error is set in every
		/// case, to NONE when the result is false.
		/// </summary>
		public static bool IsEncoderError(string errorMessage, out EncoderErrorCode error)
		{
			error = ParseErrorCode(errorMessage);

			return error != EncoderErrorCode.NONE;

		}

		private delegate double ToAxisUnitsDelegate(int posBits);
		/// <summary>
		/// An unregistered type returns -1 instead of throwing.
		/// </summary>
		public static double ToAxisUnits(EncoderType type, int position)
		{
			if (EncoderMap.ContainsKey(type))
				return EncoderMap[type].ToAxisUnits(position);
			return -1;
		}


		private delegate int ToEncoderUnitsDelegate(double position);
		public static int ToEncoderUnits(EncoderType type, double position)
		{
			if (EncoderMap.ContainsKey(type))
				return EncoderMap[type].ToEncoderUnits(position);
			return -1;
		}


		private delegate double ToAxisReferenceDelegate(int encPos, int offset, Boolean posRef);
		public static double ToAxisReference(EncoderType type, int encoderPos, int encoderHome, Boolean positiveOffset)
		{
			if (EncoderMap.ContainsKey(type))
				return EncoderMap[type].ToAxisReference(encoderPos, encoderHome, positiveOffset);
			return -1;
		}

		private delegate string InterpretStatusDelegate(uint statusBits);
		/// <summary>
		/// Returns an empty string both for an unregistered type and for AMT212A, whose interpreter
		/// produces nothing.
		/// </summary>
		public static string ReadStatus(EncoderType type, uint status)
		{
			if (EncoderMap.ContainsKey(type))
				return EncoderMap[type].InterpretStatus(status);
			return string.Empty;
		}

		/// <summary>
		/// Groups the four per-type functions so the map holds a single entry per encoder type.
		/// </summary>
		private class EncoderHandler
		{
			public ToAxisUnitsDelegate ToAxisUnits { get; set;}
			public ToEncoderUnitsDelegate ToEncoderUnits { get; set;}
			public ToAxisReferenceDelegate ToAxisReference { get; set;}
			public InterpretStatusDelegate InterpretStatus { get; set;}

			public EncoderHandler(ToAxisUnitsDelegate toAxisUnits, ToEncoderUnitsDelegate toEncoderUnits, ToAxisReferenceDelegate toAxisReference, InterpretStatusDelegate interpretStatus)
			{
				ToAxisUnits = toAxisUnits;
				ToEncoderUnits = toEncoderUnits;
				ToAxisReference = toAxisReference;
				InterpretStatus = interpretStatus;
			}
		}


		private static Double LA11ConvertPosition(int position)
		{
			// The shift multiplies the count by 8 before dividing by 4095, rounded to six places.
			// 4095 counts give 8.0, and 1 count gives 0.001954.
			return Math.Round(((double)(position << 3) / 4095), 6, MidpointRounding.AwayFromZero);
		}


		private static int LA11ToEncoderUnits(double position)
		{
			// This is the inverse of LA11ConvertPosition: 8.0 gives 32760 and then 4095 after the
			// shift. The arithmetic right shift floors, so -0.0005 gives -2 and then -1, not 0.
			return (int)Math.Round(4095 * position, 0, MidpointRounding.AwayFromZero) >> 3;
		}


		private static double LA11ToAxisReference(int absPos, int absHome, Boolean posRef)
		{
			// No wrap is applied, so the result is the plain signed difference. A true posRef
			// chooses home minus position.
			int rel = posRef ? (absHome - absPos) : (absPos - absHome); 
			return LA11ConvertPosition(rel);
		}


		private static string LA11InterpretStatus(uint status)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("----------------- STATUS SUMMARY -----------------");
			sb.AppendLine("Device........................................LA11");
			sb.AppendLine(string.Format("Value.....................................0x{0:X6}", status));
			sb.AppendLine();
			// Saved so the check below can tell whether any message was appended after the header.
			int headerLength = sb.Length;
			// Bits 9 and 8 are read inverted, so a cleared bit produces the message. Status 0x300
			// with no other bits set gives STATUS OK, while status 0 reports both Position Invalid
			// and Position near limit.
			if (((~(status >> 9)) & 0x01) == 0x01) sb.AppendLine("ERROR.............................Position Invalid");
			if ((((status >> 6) & 0x01)) == 0x01) sb.AppendLine("ERROR..................Readhead distance too large");
			if ((((status >> 5) & 0x01)) == 0x01) sb.AppendLine("ERROR................................Readhead lost");
			if ((((status >> 0) & 0x01)) == 0x01) sb.AppendLine("ERROR.................Frequency. Speed is too high");

			if (((~(status >> 8)) & 0x01) == 0x01) sb.AppendLine("WARNING........................Position near limit");
			if ((((status >> 4) & 0x01)) == 0x01) sb.AppendLine("WARNING..............Temperature approaching limit");

			if (sb.Length == headerLength) sb.AppendLine("STATUS OK");
			sb.AppendLine();
			sb.AppendLine("------------------ END SUMMARY -------------------");

			return sb.ToString();
		}
		
		
		private static Double MHA8ConvertPosition(int position)
		{
			// Maps 1048575 counts onto 360, rounded to four places; 524288 gives 180.0002.
			return Math.Round((double)position * 360 / 1048575, 4, MidpointRounding.AwayFromZero);
		}
		
		
		private static int MHA8ToEncoderUnits(double position)
		{
			return (int)Math.Round(position * 1048575 / 360, 0, MidpointRounding.AwayFromZero);
		}
		
		
		private static double MHA8ToAxisReference(int encPos, int absHome, Boolean posRef)
		{
			int rel = 0;
			// Adding 1048575 keeps rel non-negative while the difference stays within one span.
			// Here a true posRef gives position minus home, the opposite sense to LA11.
			if (posRef) rel = 1048575 - absHome + encPos;
			else rel = 1048575 + absHome - encPos;
			if (rel >= 1048575) rel -= 1048575;
			// Results at or above 786431 become negative. With home 1000 and posRef true, position
			// 1500 gives 1049075, then 500 and 0.1717; position 500 gives 1048075, then -500 and
			// -0.1717.
			if (rel >= 786431) rel -= 1048575;
			return MHA8ConvertPosition(rel);
		}
		
		
		private static string MHA8InterpretStatus(uint status)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("----------------- STATUS SUMMARY -----------------");
			sb.AppendLine("Device........................................MHA8");
			sb.AppendLine(string.Format("Value.....................................0x{0:X6}", status));
			sb.AppendLine();
			int headerLength = sb.Length;
			// Unlike LA11, each bit here reports its message when set. No blank line separates the
			// messages from the closing line.
			if ((((status >> 11) & 0x01)) == 0x01) sb.AppendLine("ERROR..........................Position is Invalid");
			if ((((status >> 7) & 0x01)) == 0x01) sb.AppendLine("ERROR.........................Readhead lost signal");
			if ((((status >> 5) & 0x01)) == 0x01) sb.AppendLine("ERROR............Power supply voltage out of range");
			if ((((status >> 4) & 0x01)) == 0x01) sb.AppendLine("ERROR........................Internal system error");
			if ((((status >> 3) & 0x01)) == 0x01) sb.AppendLine("ERROR.....................Magnetic pattern invalid");
			if ((((status >> 2) & 0x01)) == 0x01) sb.AppendLine("ERROR......Acceleration, position changed too fast");

			if ((((status >> 10) & 0x01)) == 0x01) sb.AppendLine("WARNING........................Position near limit");
			if ((((status >> 9) & 0x01)) == 0x01) sb.AppendLine("WARNING..................Signal amplitude too high");
			if ((((status >> 8) & 0x01)) == 0x01) sb.AppendLine("WARNING...................Signal amplitude too low");
			if ((((status >> 6) & 0x01)) == 0x01) sb.AppendLine("WARNING..............Temperature approaching limit");

			if (sb.Length == headerLength) sb.AppendLine("STATUS OK");
			sb.AppendLine("------------------ END SUMMARY -------------------");

			return sb.ToString();
		}

		private static Double AMT212AConvertPosition(int position)
		{
			// Maps 4095 counts onto 360, rounded to four places; 1024 gives 90.022.
			return Math.Round((double)position * 360 / 4095, 4, MidpointRounding.AwayFromZero);
		}


		private static int AMT212AToEncoderUnits(double position)
		{
			return (int)Math.Round(position * 4095 / 360, 0, MidpointRounding.AwayFromZero);
		}


		private static double AMT212AToAxisReference(int encPos, int absHome, Boolean posRef)
		{
			// A rel outside one turn is wrapped into it; values at or above 3071 (about 270
			// degrees) then wrap down.
			int rel = (posRef) ? (encPos - absHome) : (4095 - encPos + absHome);
			// With home 100 and posRef true, position 50 gives -50, then 4045 after this step,
			// then -50 again and -4.3956. Without posRef, position 150 gives 4045 directly and
			// ends at the same -4.3956.
			if (rel < 0) rel += 4095;
			if (rel >= 4095) rel -= 4095;
			if (rel >= 3071) rel -= 4095;
			return AMT212AConvertPosition(rel);
		}


		/// <summary>
		/// Always empty, because no status bits are decoded for this type.
		/// </summary>
		private static string AMT212AInterpretStatus(uint status)
		{
			return string.Empty;
		}

	}
}
