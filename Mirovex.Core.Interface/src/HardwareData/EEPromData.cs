/*
 * Builds and parses the byte images kept in a board's EEPROM. Each image is a series of records,
 * and each record is an EEPROMHeader followed by a payload. The header holds a two-byte CRC, a
 * format byte and a one- or two-byte length. BoardData, PulserData, TransducerAppData,
 * TransducerEquLut and FluidicsBoardData each pair a parsing constructor with a GetBytes or Update
 * path. The parsing constructor reads the header at an offset and fills fields only if ValidateCrc
 * passes; the GetBytes or Update path writes the payload and lets the header fill in length and
 * CRC. GetPulserEEProm and GetTransducerEEProm place the records at the fixed region offsets
 * declared below. Multi-byte integers are little-endian, and floats use BitConverter's host byte
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Interface.HardwareData {
    public class EEPromData {
        /// <summary>
        /// Fixed-point value that stands for 1.0 in the frequency-equalization table: entries are
        /// stored as y * 16384 and read back as n / 16384, so 0x2000 reads as 0.5.
        /// </summary>
        public const ushort XDUCER_EQ_LUT_ONE = 0x4000;
        /// <summary>
        /// Evaluates to 200. With PhaseAccLength it puts equalization entry i at i * 200 / 4096
        /// MHz, about 0.0488 MHz per step, so entry 511 sits at 24.951 after rounding.
        /// </summary>
        public const double WfgClkMHz = 2e8 / 1e6;
        public const int PhaseAccLength = 4096;
        /// <summary>
        /// Number of two-byte entries in the equalization payload, giving 1024 payload bytes.
        /// </summary>
        public const int NUM_FREQ_EQ_ENTRIES = 512;

        public static byte eePromSize = 128;
        public static byte standardRegionSize = 64;

        public static byte boardEEStart = 0;
        /// <summary>
        /// Static initializers run in textual order, so this gets 64 only because
        /// standardRegionSize is declared above. The app record of both images starts here, so the
        /// board record must fit in the first 64 bytes.
        /// </summary>
        public static byte appEEStart = standardRegionSize;
        public static byte maxPulserGainEntries = 7;
        /// <summary>
        /// Each pulser LUT entry is an X float and a Y float, 8 bytes. With the 7-entry cap plus
        /// the use and count bytes, the pulser payload is 58 bytes.
        /// </summary>
        public static byte pulserGainEntrySize = 8;

        /// <summary>
        /// The equalization record starts at 128 and its region is 1088 bytes, so a transducer
        /// image is always 1216 bytes; the 1029-byte record leaves the tail zero.
        /// </summary>
        public static int frequencyEqualizationRegionStart = 0x80;
        public static int frequencyEqualizationRegionSize = 0x440;
        public static int InternalEEPROMID = -1;

        /// <summary>
        /// Puts the board record at offset 0 and the pulser record at appEEStart. The array ends
        /// right after the 62-byte pulser record, giving 126 bytes. Throws CoreException when the
        /// serial number does not parse as a uint or the gain LUT has more than 7 entries.
        /// </summary>
        public static byte[] GetPulserEEProm(RFModule rf,
                                             byte boardVersionMajor,
                                             byte boardVersionMinor,
                                             int vendorId,
                                             string productNumber) {
            BoardData boardData = new BoardData(BoardTypes.Pulser,
                                                boardVersionMajor,
                                                boardVersionMinor,
                                                vendorId,
                                                rf.SerialNumber,
                                                productNumber);
            PulserData appData = new PulserData(rf);
            byte[] appEEProm = appData.GetBytes(rf);
            byte[] eeprom = new byte[appEEStart + appEEProm.Length];
            boardData
                .GetBytes()
                .CopyTo(eeprom, (int)boardEEStart);
            appEEProm.CopyTo(eeprom, (int)appEEStart);
            return eeprom;
        }

        /// <summary>
        /// Produces a fixed-size image: board record at 0, transducer app record (16 bytes) at 64,
        /// and equalization record (1029 bytes, two-byte length field) at 128. Bytes between
        /// records stay zero. Throws if the serial number does not parse as a uint.
        /// </summary>
        public static byte[] GetTransducerEEProm(Transducer tr,
                                                 byte boardVersionMajor,
                                                 byte boardVersionMinor,
                                                 int vendorId,
                                                 string productNumber) {
            BoardData boardData = new BoardData(BoardTypes.Transducer,
                                                boardVersionMajor,
                                                boardVersionMinor,
                                                vendorId,
                                                tr.SerialNumber,
                                                productNumber);
            TransducerAppData appData = new TransducerAppData(tr);
            TransducerEquLut equLutData = new TransducerEquLut(tr);
            byte[] eeprom = new byte[
                frequencyEqualizationRegionStart +
                frequencyEqualizationRegionSize];
            boardData
                .GetBytes()
                .CopyTo(eeprom, (int)boardEEStart);
            appData
                .GetBytes()
                .CopyTo(eeprom, (int)appEEStart);
            equLutData
                .GetBytes(tr)
                .CopyTo(eeprom, frequencyEqualizationRegionStart);
            return eeprom;
        }

        /// <summary>
        /// Header shared by every record, stored as CRC low, CRC high, format, length low and, with
        /// a two-byte length field, length high. Length counts the header itself. The CRC covers
        /// everything from the format byte up to StartOffset + Length - 1.
        /// </summary>
        public class EEPROMHeader {
            /// <summary>
            /// Reads the header at startOffset. lengthFieldSize must match how the record was
            /// written, since it decides whether a fifth byte is taken as the length's high byte.
            /// No bounds or CRC check happens here; callers follow with ValidateCrc.
            /// </summary>
            public EEPROMHeader(int startOffset, byte[] eepromData, int lengthFieldSize = 1) {
                int index = startOffset;
                StartOffset = startOffset;
                CRC = eepromData[index++];
                CRC |= (eepromData[index++] << 8);
                Format = eepromData[index++];
                Length = eepromData[index++];
                if (lengthFieldSize > 1) {
                    Length |= (eepromData[index++] << 8);
                }
                HeaderLength = index - startOffset;
            }

            /// <summary>
            /// Used when building a record from values. StartOffset stays 0, which GetHeaderBytes
            /// relies on because it computes the CRC over a fresh array that starts at index 0.
            /// Format stays 0 unless a caller sets it.
            /// </summary>
            public EEPROMHeader(int lengthFieldSize = 1) {
                HeaderLength = 3 + lengthFieldSize;
            }

            /// <summary>
            /// Serializes the current fields in on-device order. CRC is whatever was last stored,
            /// so the list-taking overload overwrites it afterwards.
            /// </summary>
            public List<byte> GetHeaderBytes(int lengthFieldSize = 1) {
                List<byte> data = new List<byte>();
                data.Add((byte)CRC);
                data.Add((byte)(CRC >> 8));
                data.Add((byte)Format);
                data.Add((byte)Length);
                if (lengthFieldSize > 1) {
                    data.Add((byte)(Length >> 8));
                }
                return data;
            }

            /// <summary>
            /// Builds a complete record. Length is set first so the length byte is part of the CRC
            /// input; the CRC is then computed over bytes 2..Length-1 of the new array and patched
            /// into bytes 0 and 1. For a 17-byte board payload, Length becomes 21 and the CRC
            /// covers 19 bytes. lengthFieldSize must agree with the constructor's, or the payload
            /// copied at HeaderLength would not line up with the header bytes.
            /// </summary>
            public byte[] GetHeaderBytes(List<byte> appData, int lengthFieldSize = 1) {
                Length = HeaderLength + appData.Count;
                byte[] data = new byte[Length];
                GetHeaderBytes(lengthFieldSize).CopyTo(data, 0);
                appData.CopyTo(data, HeaderLength);
                CRC = CalcCrc(data, false);
                data[0] = (byte)CRC;
                data[1] = (byte)(CRC >> 8);
                return data;
            }

            /// <summary>
            /// Recomputes the CRC over the record as it now sits in eepromData and rewrites the
            /// header in place, keeping the stored Format and Length. Callers write the payload
            /// first so the new CRC covers it. Throws if Length does not fit the array or is
            /// shorter than the header.
            /// </summary>
            public void Update(byte[] eepromData) {
                int index = StartOffset;
                CRC = CalcCrc(eepromData, true);
                eepromData[index++] = (byte)CRC;
                eepromData[index++] = (byte)(CRC >> 8);
                eepromData[index++] = (byte)Format;
                eepromData[index++] = (byte) Length;
                if (HeaderLength > index) {
                    eepromData[index++] = (byte) (Length >> 8);
                }
            }

            /// <summary>
            /// Returns 0 without throwing when the length is out of range and throwException is
            /// false, which is why ValidateCrc repeats the range checks. Otherwise the CRC16 runs
            /// over Length - 2 bytes starting two bytes past StartOffset, so it skips the stored
            /// CRC itself.
            /// </summary>
            public ushort CalcCrc(byte[] eepromData, bool throwException) {
                ushort myCrc = 0;
                if (Length + StartOffset > eepromData.Length) {
                    if (throwException)
                        throw new CoreException(
                            ErrorCode.EEPROM_DATA_LEN_INVALID,
                            SubsystemCode.NODE_LOADER_SYSTEM,
                            string.Format("EEPROM len ({0}) is over the maximum ({1})",
                                          Length, eepromData.Length - StartOffset),
                            ErrorSeverity.Low);
                } else if (Length < HeaderLength) {
                    if (throwException)
                        throw new CoreException(
                            ErrorCode.EEPROM_DATA_LEN_INVALID,
                            SubsystemCode.NODE_LOADER_SYSTEM,
                            string.Format("EEPROM len ({0}) is less than header len ({1})",
                                          Length, HeaderLength),
                            ErrorSeverity.Low);
                } else {
                    byte[] crcData = new byte[Length - 2];
                    Array.Copy(eepromData, StartOffset + 2, crcData, 0, Length - 2);
                    myCrc = CoreHelper.CalculateCrc16(crcData.ToList());
                }
                return myCrc;
            }

            /// <summary>
            /// A 0 from CalcCrc on a bad length could match a stored CRC of 0, so the length
            /// conditions are checked again here. With throwException set, length problems surface
            /// as CalcCrc's specific messages, and only a real mismatch reaches the generic one
            /// below.
            /// </summary>
            public bool ValidateCrc(byte[] eepromData, bool throwException) {
                bool valid = (CRC == CalcCrc(eepromData, throwException))
                             && Length >= HeaderLength
                             && Length + StartOffset <= eepromData.Length;
                if (!valid & throwException) {
                    throw new CoreException(
                            ErrorCode.EEPROM_DATA_LEN_INVALID,
                            SubsystemCode.NODE_LOADER_SYSTEM,
                            "Invalid EEPROM CRC",
                            ErrorSeverity.Low);
                }
                return valid;
            }

            /// <summary>
            /// Reads one byte and advances index only when index is below both Length and the array
            /// size. Otherwise it returns 0 with index unchanged, or throws. Length here is an
            /// absolute bound within the array, not one relative to a record.
            /// </summary>
            public static byte GetByte(byte[] eepromData, ref int index, int Length, bool throwException) {
                byte data = 0;
                if (index < Length && index < eepromData.Length) {
                    data = eepromData[index++];
                } else if (throwException) {
                    throw new CoreException(
                        ErrorCode.EEPROM_DATA_LEN_INVALID,
                        SubsystemCode.NODE_LOADER_SYSTEM,
                        string.Format("EEPROM length ({0}) is smaller than expected", Length),
                        ErrorSeverity.Low);
                }
                return data;
            }

            /// <summary>
            /// Uses Length as the absolute bound, unlike the instance GetFloat, which adds
            /// StartOffset.
            /// </summary>
            public byte GetByte(byte[] eepromData, ref int index, bool throwException) {
                return GetByte(eepromData, ref index, Length, throwException);
            }

            /// <summary>
            /// Assembles size bytes little-endian: bytes 0x34, 0x12 with size 2 give 0x1234. Past
            /// the bound, missing bytes contribute 0 when not throwing. A size of 4 fills all 32
            /// bits, so callers cast to uint for values above int.MaxValue.
            /// </summary>
            public static int GetValue(byte[] eepromData, int size, int Length, ref int index, bool throwException) {
                int value = 0;
                int shift = 0;
                for (int i = 0; i < size; i++) {
                    value |= (GetByte(eepromData, ref index, Length, throwException) << shift);
                    shift += 8;
                }
                return value;
            }

            /// <summary>
            /// Appends the low size bytes of value, least significant first. Higher bytes are
            /// dropped, so AddValue(data, 0x1234) with the default size adds only 0x34.
            /// </summary>
            public static void AddValue(List<byte> data, uint value, int size = 1) {
                int shift = 0;
                for (int i = 0; i < size; i++) {
                    data.Add((byte)(value >> shift));
                    shift += 8;
                }
            }

            public int GetValue(byte[] eepromData, int size, ref int index, bool throwException) {
                return GetValue(eepromData, size, Length, ref index, throwException);
            }

            /// <summary>
            /// Needs four bytes, index through index + 3, inside both bounds. Otherwise it returns
            /// NaN with index unchanged, unless throwing. Callers treat NaN as the sign of a short
            /// read.
            /// </summary>
            public static float GetFloat(byte[] eepromData, ref int index, int Length, bool throwException) {
                float data = float.NaN;
                if (index + 3 < Length && index + 3 < eepromData.Length) {
                    data = BitConverter.ToSingle(eepromData, index);
                    index += 4;
                } else if (throwException) {
                    throw new CoreException(
                        ErrorCode.EEPROM_DATA_LEN_INVALID,
                        SubsystemCode.NODE_LOADER_SYSTEM,
                        string.Format("EEPROM length is smaller {0} than expected", Length),
                        ErrorSeverity.Low);
                }
                return data;
            }

            public float GetFloat(byte[] eepromData, ref int index, bool throwException) {
                // Bounds the read by the record's end in the array, StartOffset + Length, so index
                // is an absolute position.
                return GetFloat(eepromData, ref index, StartOffset + Length, throwException);
            }

            /// <summary>
            /// 4 with a one-byte length field, 5 with two; it is the payload's offset from
            /// StartOffset.
            /// </summary>
            public int HeaderLength;
            public int StartOffset;
            public int CRC { get; set; }
            public int Format { get; set; }
            public int Length { get; set; }
        }

        /// <summary>
        /// Board identity record: a two-byte board type, major and minor version, one vendor byte,
        /// a four-byte serial number and the product number stored without its dash. That makes 17
        /// payload bytes and 21 in all when the product number has at least three characters.
        /// </summary>
        public class BoardData {
            /// <summary>
            /// Offsets here start at HeaderLength, and the Header overloads bound reads by Length,
            /// both counted from the array start. If the CRC fails, BoardType stays Invalid and the
            /// other fields keep their defaults. An unknown board-type value also leaves Invalid.
            /// </summary>
            public BoardData(int startOffset, byte[] eepromData, bool throwException) {
                BoardType = BoardTypes.Invalid;
                Header = new EEPROMHeader(startOffset, eepromData);
                int index = Header.HeaderLength;
                if (Header.ValidateCrc(eepromData, throwException)) {
                    int boardType = Header.GetValue(eepromData, 2, ref index, throwException);
                    if (Enum.IsDefined(typeof(BoardTypes), boardType)) {
                        BoardType = (BoardTypes)boardType;
                    }
                    BoardVersionMajor = Header.GetByte(eepromData, ref index, throwException);
                    BoardVersionMinor = Header.GetByte(eepromData, ref index, throwException);
                    VendorId = Header.GetByte(eepromData, ref index, throwException);
                    SerialNumber = (uint)Header.GetValue(eepromData, 4, ref index, throwException);
                    ProductNumber = "";
                    // Reads eight bytes and inserts a dash after the third, so stored ABC12345
                    // comes back as ABC-12345. Any byte that is not a letter or digit, including
                    // zero padding, becomes '?'.
                    for (int i = 0; i < 8; i++) {
                        char c = (char)Header.GetByte(eepromData, ref index, throwException);
                        if (Char.IsLetterOrDigit(c))
                            ProductNumber += c;
                        else
                            ProductNumber += "?";
                        if (i == 2)
                            ProductNumber += "-";
                    }
                }
            }

            /// <summary>
            /// Builds a record from values for writing. serialNumber must parse as a uint, or a
            /// CoreException with EEPROM_INVALID_DATA is thrown. The header is fresh, so Format is
            /// written as 0.
            /// </summary>
            public BoardData(BoardTypes boardType,
                             byte boardVersionMajor,
                             byte boardVersionMinor,
                             int vendorId,
                             string serialNumber,
                             string productNumber) {
                Header = new EEPROMHeader();
                BoardType = boardType;
                BoardVersionMajor = boardVersionMajor;
                BoardVersionMinor = boardVersionMinor;
                VendorId =vendorId;
                uint tmp;
                if (uint.TryParse(serialNumber, out tmp)) {
                    SerialNumber = tmp;
                } else {
                    throw new CoreException(
                        ErrorCode.EEPROM_INVALID_DATA,
                        SubsystemCode.NODE_LOADER_SYSTEM,
                        string.Format("Serialnumber {0} is not an integer", serialNumber),
                        ErrorSeverity.Low);
                }
                ProductNumber = productNumber;
            }

            public byte[] GetBytes() {
                List<byte> data = new List<byte>();
                EEPROMHeader.AddValue(data, (uint)BoardType, 2);
                EEPROMHeader.AddValue(data, BoardVersionMajor);
                EEPROMHeader.AddValue(data, BoardVersionMinor);
                // Only the low byte of VendorId is stored, matching the single byte the parser
                // reads.
                EEPROMHeader.AddValue(data, (uint)VendorId);
                EEPROMHeader.AddValue(data, SerialNumber, 4);
                // Walks nine positions and skips index 2, the dash slot, so ABC-12345 yields eight
                // bytes. A shorter number of at least three characters is zero-padded to eight
                // bytes, and characters past index 8 are dropped.
                for (int i = 0; i < 9; i++) {
                    if (i < this.ProductNumber.Length) {
                        if (i != 2) {
                            byte c = (byte)ProductNumber[i];
                            EEPROMHeader.AddValue(data, c, 1);
                        }
                    } else {
                        EEPROMHeader.AddValue(data, 0, 1);
                    }
                }
                byte[] eepromData = Header.GetHeaderBytes(data);
                return eepromData;
            }

            public EEPROMHeader Header { get; set; }
            public BoardTypes BoardType { get; set; }
            public byte BoardVersionMajor { get; set; }
            public byte BoardVersionMinor { get; set; }
            public int VendorId { get; set; }
            public uint SerialNumber { get; set; }
            public string ProductNumber { get; set; }
        }

        /// <summary>
        /// Pulser output-voltage gain table: a LUTUse byte, a count byte, then X/Y float pairs, at
        /// most maxPulserGainEntries of them.
        /// </summary>
        public class PulserData {
            /// <summary>
            /// Use is copied only when every entry parsed. On a bad table, Use keeps its default,
            /// LutValues holds the entries that did parse, and IsValid is false. If the CRC fails,
            /// LutValues stays null and IsValid false.
            /// </summary>
            public PulserData(int startOffset, byte[] eepromData, bool throwException) {
                Header = new EEPROMHeader(startOffset, eepromData);
                int index = startOffset + Header.HeaderLength;
                if (Header.ValidateCrc(eepromData, throwException)) {
                    bool isValid;
                    LUTUse use;
                    this.LutValues = GetLutItems(index, eepromData, startOffset + Header.Length, throwException, out isValid, out use);
                    this.IsValid = isValid;
                    if (isValid) {
                        this.Use = use;
                    }
                }
            }

            public PulserData(RFModule rf) {
                Use = rf.OutputVoltageGainLUT.Use;
                LutValues = rf.OutputVoltageGainLUT.Lut;
                IsValid = true;
                Header = new EEPROMHeader();
            }

            /// <summary>
            /// Same as the RFModule constructor but sets a format value, which GetHeaderBytes
            /// writes into the header and covers with the CRC.
            /// </summary>
            public PulserData(RFModule rf, int applicationFormat)
                : this(rf) {
                Header.Format = applicationFormat;
            }

            /// <summary>
            /// The payload is a fixed 58 bytes, so a short table leaves trailing zeros. A table
            /// with more than seven entries makes SetEEPROMLUT report an error, and it is thrown
            /// here instead of being written.
            /// </summary>
            public byte[] GetBytes(RFModule rf) {
                byte[] data = new byte[2 + maxPulserGainEntries * pulserGainEntrySize];
                string errorString;
                SetEEPROMLUT(rf.OutputVoltageGainLUT, 0, data.Length, data, out errorString);
                if (errorString != null) {
                    throw new CoreException(
                        ErrorCode.EEPROM_INVALID_DATA,
                        SubsystemCode.NODE_LOADER_SYSTEM,
                        errorString,
                        ErrorSeverity.Low);
                }
                byte[] eepromData = Header.GetHeaderBytes(data.ToList());
                return eepromData;
            }

            /// <summary>
            /// length is the absolute end of the record in the array. An undefined use byte falls
            /// back to Interpolate. Entries with a NaN from a short read or a Y of 0 are left out
            /// and clear isValid, but reading goes on through all count entries. Kept values are
            /// rounded to three decimals.
            /// </summary>
            public static List<LUTItem1D> GetLutItems(int startOffset, byte[] eepromData, int length, bool throwException, out bool isValid, out LUTUse use) {
                int index = startOffset;

                int tmpUse = EEPromData.EEPROMHeader.GetByte(eepromData, ref index, length, throwException);
                int count = EEPromData.EEPROMHeader.GetByte(eepromData, ref index, length, throwException);
                isValid = true;
                use = LUTUse.Interpolate;
                if (Enum.IsDefined(typeof(LUTUse), tmpUse)) {
                    use = (LUTUse)tmpUse;
                }
                List<LUTItem1D> lutValues = new List<LUTItem1D>();
                for (int i = 0; i < count; i++) {
                    double x = EEPromData.EEPROMHeader.GetFloat(eepromData, ref index, length, throwException);
                    double y = EEPromData.EEPROMHeader.GetFloat(eepromData, ref index, length, throwException);
                    if (double.IsNaN(x) || double.IsNaN(y) || y == 0) {
                        isValid = false;
                    } else {
                        lutValues.Add(new LUTItem1D(
                            Math.Round(x, 3),
                            Math.Round(y, 3)));
                    }
                }
                return lutValues;
            }

            /// <summary>
            /// maxItems is the space after the use and count bytes divided by 8, so a 58-byte
            /// buffer holds 7 entries. Entries are narrowed from double to float as they are
            /// written.
            /// </summary>
            public static void SetEEPROMLUT(LUT1D lut, int startOffset, int length, byte[] eepromData, out string errorString) {
                int index = startOffset;
                int maxItems = (length - startOffset - 2) / pulserGainEntrySize;
                
                errorString = null;
                if (lut.Lut.Count > maxItems) {
                    errorString = string.Format(
                        "Pulser LUT length ({0}) is larger than maximum ({1}).  Truncating table",
                        lut.Lut.Count,
                        maxItems);
                }
                // Add LUT data
                eepromData[index++] = (byte)lut.Use;
                eepromData[index++] = (byte)lut.Lut.Count;
                lut.Init();
                for (int i = 0; i < lut.Lut.Count && i < maxItems; i++) {
                    BitConverter.GetBytes((float)lut.Lut[i].X).CopyTo(eepromData, index);
                    index += 4;
                    BitConverter.GetBytes((float)lut.Lut[i].Y).CopyTo(eepromData, index);
                    index += 4;
                }
                lut.Init(); // redo the lut calc
            }

            private static bool ApplicationFormatIsValid(int dataFormatFromEEPROM) {
                return 1 == dataFormatFromEEPROM;
            }

            public EEPROMHeader Header { get; set; }
            public LUTUse Use { get; set; }
            public List<LUTItem1D> LutValues { get; set; }
            public bool IsValid { get; private set; }
        }

        /// <summary>
        /// Transducer parameters record: NominalApertureMm, ToFFocus and RelativeEfficiency as
        /// three floats, 12 payload bytes and 16 in all.
        /// </summary>
        public class TransducerAppData {
            /// <summary>
            /// Reads the floats within StartOffset + Length. On a CRC failure they stay 0, and a
            /// short record yields NaN when not throwing.
            /// </summary>
            public TransducerAppData(int startOffset, byte[] eepromData, bool throwException) {
                Header = new EEPROMHeader(startOffset, eepromData);
                int index = startOffset + Header.HeaderLength;
                if (Header.ValidateCrc(eepromData, throwException)) {
                    NominalApertureMm = Header.GetFloat(eepromData, ref index, throwException);
                    ToFFocus = Header.GetFloat(eepromData, ref index, throwException);
                    RelativeEfficiency = Header.GetFloat(eepromData, ref index, throwException);
                }
            }

            /// <summary>
            /// Narrows the transducer's values to float, the only width the record holds.
            /// </summary>
            public TransducerAppData(Transducer tr) {
                Header = new EEPROMHeader();
                NominalApertureMm = (float)tr.NominalApertureMm;
                ToFFocus = (float)tr.ToFFocus;
                RelativeEfficiency = (float)tr.RelativeEfficiency;
            }

            public byte[] GetBytes() {
                List<byte> data = new List<byte>();
                data.AddRange(BitConverter.GetBytes(NominalApertureMm).ToList());
                data.AddRange(BitConverter.GetBytes(ToFFocus).ToList());
                data.AddRange(BitConverter.GetBytes(RelativeEfficiency).ToList());
                byte[] eepromData = Header.GetHeaderBytes(data);
                return eepromData;
            }

            public EEPROMHeader Header { get; set; }
            public float NominalApertureMm { get; private set; }
            public float ToFFocus { get; private set; }
            public float RelativeEfficiency { get; private set; }
        }

        /// <summary>
        /// Frequency-equalization table of NUM_FREQ_EQ_ENTRIES fixed-point values at evenly spaced
        /// frequencies. Only Y is stored and X is recomputed from the index. It uses a two-byte
        /// length field, which a 1029-byte record needs.
        /// </summary>
        public class TransducerEquLut {
            /// <summary>
            /// On a CRC failure LutValues is an empty list and IsValid is false.
            /// </summary>
            public TransducerEquLut(int startOffset, byte[] eepromData, bool throwException) {
                Header = new EEPROMHeader(startOffset, eepromData, 2);
                int index = startOffset + Header.HeaderLength;
                LutValues = new List<LUTItem1D>();
                IsValid = false;
                if (Header.ValidateCrc(eepromData, throwException)) {
                    bool isValid;
                    this.LutValues = GetLUTItems(index, eepromData, startOffset + Header.Length, throwException, out isValid);
                    this.IsValid = isValid;
                }
            }

            /// <summary>
            /// LutValues here is the transducer's own point list, while GetBytes samples that LUT
            /// at the fixed table frequencies instead of writing these points.
            /// </summary>
            public TransducerEquLut(Transducer tr) {
                Header = new EEPROMHeader(2);
                LutValues = tr.FrequencyEqualizationLUT.Lut;
                IsValid = true;
            }

            public byte[] GetBytes(Transducer tr) {
                byte[] data = new byte[2 * NUM_FREQ_EQ_ENTRIES];
                SetEEPROMLUT(tr.FrequencyEqualizationLUT, 0, data);
                byte[] eepromData = Header.GetHeaderBytes(data.ToList(), 2);
                return eepromData;
            }

            /// <summary>
            /// Reads 512 entries no matter what the header length says. For entry i, X = round(i *
            /// 200 / 4096, 3) and Y = stored / 16384 rounded to three places, so entry 2 holding
            /// 0x3000 gives (0.098, 0.75). A stored 0, including bytes past the bound when not
            /// throwing, drops that entry and clears isValid, so the list can hold fewer than 512
            /// points.
            /// </summary>
            public static List<LUTItem1D> GetLUTItems(int startOffset, byte[] eepromData, int length, bool throwException, out bool isValid) {
                isValid = true;
                int index = startOffset;
                List<LUTItem1D> lutValues = new List<LUTItem1D>();

                for (int i = 0; i < NUM_FREQ_EQ_ENTRIES; i++) {
                    double x = Math.Round((i * WfgClkMHz) / PhaseAccLength, 3);
                    int nVal = EEPromData.EEPROMHeader.GetValue(eepromData, 2, length, ref index, throwException);
                    double y = Math.Round(nVal / (double)XDUCER_EQ_LUT_ONE, 3);
                    if (double.IsNaN(x) || double.IsNaN(y) || y == 0) {
                        isValid = false;
                    } else {
                        lutValues.Add(new LUTItem1D(x, y));
                    }
                }
                return lutValues;
            }

            /// <summary>
            /// Samples the LUT at each table frequency and stores Y * 16384 truncated to a ushort,
            /// low byte first. For example, 0.333 becomes 5455 (0x154F), which reads back as 0.333
            /// after rounding. Writes 1024 bytes from startOffset, so the buffer must hold them.
            /// </summary>
            public static void SetEEPROMLUT(LUT1D frequencyLut, int startOffset, byte[] eepromData) {
                int index = startOffset;
                frequencyLut.Init();
                for (int i = 0; i < NUM_FREQ_EQ_ENTRIES; i++) {
                    // Rounding i * WfgClkMHz changes nothing for a whole-number clock, so these
                    // frequencies match the X values the parser computes.
                    double frequency = (Math.Round((double)i * WfgClkMHz)) / PhaseAccLength;
                    double efficiency = Math.Round(frequencyLut.FindY(Math.Round(frequency, 3)), 3);
                    ushort itemVal = (ushort)(efficiency * XDUCER_EQ_LUT_ONE);
                    eepromData[index++] = (byte)itemVal;
                    eepromData[index++] = (byte)(itemVal >> 8);
                }
            }

            public EEPROMHeader Header { get; set; }
            public List<LUTItem1D> LutValues { get; set; }
            public bool IsValid { get; private set; }
        }

        /// <summary>
        /// Fluidics calibration record holding two floats. It is only parsed from an existing image
        /// and then changed in place through Update.
        /// </summary>
        public class FluidicsBoardData {
            /// <summary>
            /// Both values start as NaN, so a failed CRC leaves them unset. IsValid is set once the
            /// CRC passes, even if a short record left a value NaN.
            /// </summary>
            public FluidicsBoardData(int startOffset, byte[] eepromData, bool throwException) {
                Header = new EEPROMHeader(startOffset, eepromData);
                int index = startOffset + Header.HeaderLength;
                MVoltsAtZeroC = float.NaN;
                MVoltsPerDegreeC = float.NaN;
                if (Header.ValidateCrc(eepromData, throwException)) {
                    MVoltsAtZeroC = Header.GetFloat(eepromData, ref index, throwException);
                    MVoltsPerDegreeC = Header.GetFloat(eepromData, ref index, throwException);
                    IsValid = true;
                }
            }

            /// <summary>
            /// Overwrites the two floats right after the header and only then calls Header.Update,
            /// so the recomputed CRC covers the new values. Length is not changed, so the record
            /// must already hold eight payload bytes.
            /// </summary>
            public void Update(byte[] eepromData) {
                int index = Header.StartOffset + Header.HeaderLength;
                BitConverter.GetBytes(MVoltsAtZeroC).CopyTo(eepromData, index);
                index += 4;
                BitConverter.GetBytes(MVoltsPerDegreeC).CopyTo(eepromData, index);
                index += 4;
                Header.Update(eepromData);
            }

            public EEPROMHeader Header { get; set; }
            public float MVoltsAtZeroC { get; set; }
            public float MVoltsPerDegreeC { get; set; }
            public bool IsValid { get; private set; }
        }

        /// <summary>
        /// Error-log layout: a count byte at offset 0, a next-error byte at 1, and a two-byte
        /// header. Each offset is derived from the one before, so moving one shifts those after it.
        /// </summary>
        public static byte errLogNumErrorsOffset = 0x00;
        public static byte errLogNextErrorOffset = (byte)(errLogNumErrorsOffset + 1);
        public static byte errLogHeaderLen = (byte)(errLogNextErrorOffset + 1);
    }
}
