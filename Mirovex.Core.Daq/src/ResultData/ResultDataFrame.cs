/*
 * Holds one frame of capture results and fills itself from byte messages, one result type per
 * AddData call. AddData records the header for that type. Raw, envelope and smoothed envelope
 * messages are copied straight into Int16 arrays. Peaks, MIP, power and frequency messages are
 * read into native-layout structs through MarshalStruct and then wrapped in result objects.
 * MarshalStruct allocates unmanaged memory, and AddData frees it afterwards.
 */
using Mirovex.Core.Daq.Feature;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using static Mirovex.Core.Daq.ResultData.DaqResultHeader;

namespace Mirovex.Core.Daq.ResultData
{
    [Serializable()]
    [DataContract()]
    public class ResultDataFrame
    {
        /// <summary>
        /// Upper bound on peaks per frame; it matches the 32 bits of saturatedPeakMask and the
        /// fixed array length in sPeakResults.
        /// </summary>
        public const int MAX_PEAKS = 32;


        [DataMember()]
        public List<Feature.Feature> FrameFeatures { get; set; }

        [DataMember()]
        public int FrameNumber { get; set; }

        /// <summary>
        /// AddData fills this with one header per result type received, keyed by type.
        /// </summary>
        [DataMember()]
        [XmlIgnore]
        public Dictionary<CaptureResultType, DaqResultHeader> ResultTypeSegmentHeaders { get; set; }

        [DataMember()]
        [XmlElement("Raw")]
        public Int16[] RawData { get; set; }

        [DataMember()]
        public UInt32 TotalPeaks { get; set; }

        [DataMember()]
        [XmlElement("Peaks")]
        public int[] Peaks { get; set; }

        [DataMember()]
        [XmlElement("PeakIsSaturated")]
        public bool[] PeakIsSaturated { get; set; }

        [DataMember()]
        [XmlElement("AdjustedPeaks")]
        public int[] AdjustedPeaks { get; set; }

        [DataMember()]
        [XmlIgnore]
        public double[] AdjustedPeaksMicroSeconds { get; set; }

        [DataMember()]
        [XmlElement("PeakValues")]
        public Int16[] PeakValues { get; set; }

        [DataMember()]
        [XmlElement("EnvelopeData")]
        public Int16[] EnvelopeData { get; set; }

        [DataMember()]
        public DaqPowerResult Power { get; set; }

        [DataMember()]
        [XmlElement("MIPData")]
        public DaqMipResult MIPData { get; set; }

        [DataMember()]
        [XmlElement("SmoothEnvelopeData")]
        public Int16[] SmoothEnvelopeData { get; set; }

        [DataMember()]
        [XmlElement("FrequencyData")]
        public DaqFrequencyResult FrequencyData { get; set; }

        /// <summary>
        /// Native layout of a peaks message: mask and count followed by two inline 32-element
        /// arrays, 4 + 4 + 128 + 64 = 200 bytes, which is the minimum length MarshalStruct accepts
        /// for this type.
        /// </summary>
        [Browsable(false)]
        public struct sPeakResults
        {
            /// <summary>
            /// 32 peaks, using bits 0-31 for each peaks
            /// </summary>
            public int saturatedPeakMask;
            public int totalPeaks;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PEAKS)]
            public int[] peaks;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PEAKS)]
            public Int16[] peakValues;
        };

        /// <summary>
        /// Creating the dictionary here lets AddData add headers without a null check.
        /// </summary>
        public ResultDataFrame()
        {
            ResultTypeSegmentHeaders = new Dictionary<CaptureResultType, DaqResultHeader>();
        }

        /// <summary>
        /// Copies dataLength bytes of messageData into newly allocated unmanaged memory and reads a
        /// T from it. pIntPtr is set before the size check, and an out argument writes through to
        /// the caller's variable, so the caller holds the allocation even when an exception follows
        /// and must free it. dataLength must be at least Marshal.SizeOf(T); for sPeakResults a
        /// 150-byte message is rejected, while trailing bytes beyond the struct are copied but not
        /// read.
        /// </summary>
        public T MarshalStruct<T>(int dataLength, byte[] messageData, out IntPtr pIntPtr)
        {
            pIntPtr = IntPtr.Zero;
            T pStruct = default(T);
            try
            {
                pIntPtr = Marshal.AllocHGlobal(dataLength);
                if (dataLength < Marshal.SizeOf(typeof(T)))
                {
                    throw new Exception(string.Format("Capture error - capture type CaptureResultTypePeaks result size {0} < size of {1}", dataLength, typeof(T).Name));
                }

                Marshal.Copy(messageData, 0, pIntPtr, dataLength);
                pStruct = (T)Marshal.PtrToStructure(pIntPtr, typeof(T));

            }
            catch (Exception ex)
            {
                // Logs the message, then rethrows it as a plain Exception carrying the same text;
                // the pointer stays with the caller.
                Console.WriteLine("{0}", ex.Message);
                throw new Exception(ex.Message);
            }
            return pStruct;
        }

        public void AddData(DaqCaptureSeg segment, CaptureResultType resultType, int dataLength, byte[] messageData, ResultsHeader resultsHeader)
        {
            // Add throws on a repeated result type before the try block, so a duplicate is neither
            // parsed nor allocated.
            ResultTypeSegmentHeaders.Add(resultType, new DaqResultHeader(resultsHeader));

            IntPtr pMsgData = IntPtr.Zero;
            try
            {
                switch (resultType)
                {
                    case CaptureResultType.CaptureResultTypeRaw:
                        {
                            // Two bytes per sample, e.g. 10 bytes give 5 samples; an odd
                            // dataLength makes BlockCopy throw because the array holds one byte
                            // fewer than requested.
                            var newData = new Int16[dataLength / 2];
                            Buffer.BlockCopy(messageData, 0, newData, 0, dataLength);
                            RawData = newData;
                            break;
                        }
                    case CaptureResultType.CaptureResultTypePeaks:
                        {
                            int peakResultsSize = Marshal.SizeOf(typeof(sPeakResults));
                            sPeakResults pResult = MarshalStruct<sPeakResults>(dataLength, messageData, out pMsgData);
                            // Counts above 32 would overrun the fixed arrays and the 32-bit mask.
                            if (pResult.totalPeaks > MAX_PEAKS)
                            {
                                throw new Exception(string.Format("Capture error - total peaks {0} > MAX_PEAKS", pResult.totalPeaks));
                            }
                            TotalPeaks = (UInt32)pResult.totalPeaks;

                            PeakIsSaturated = new bool[TotalPeaks];
                            for (int bit = 0; bit < TotalPeaks; bit++)
                            {

                                // Bit i of the mask flags peak i, e.g. mask 5 (binary 101) with 3
                                // peaks gives true, false, true.
                                PeakIsSaturated[bit] = ((pResult.saturatedPeakMask & (1 << bit)) != 0);
                            }

                            Peaks = new int[TotalPeaks];
                            // Only the first totalPeaks entries of each fixed 32-element array are
                            // kept.
                            Array.Copy(pResult.peaks, Peaks, pResult.totalPeaks);

                            PeakValues = new Int16[TotalPeaks];
                            Array.Copy(pResult.peakValues, PeakValues, pResult.totalPeaks);

                        }

                        break;
                    case CaptureResultType.CaptureResultTypeEnvelope:
                        {
                            var newData = new Int16[dataLength / 2];
                            Buffer.BlockCopy(messageData, 0, newData, 0, dataLength);
                            EnvelopeData = newData;
                            break;
                        }
                    case CaptureResultType.CaptureResultTypeMIP:
                        {
                            var mipResults = MarshalStruct<DaqMipResult.sMipResults>(dataLength, messageData, out pMsgData);
                            // The segment's start goes to DaqMipResult as a float leading-edge
                            // value; this is the only case that reads segment.
                            float leadingEdge = segment.startSegment;
                            var result = new DaqMipResult(leadingEdge, mipResults);

                            MIPData = result;

                            break;
                        }
                    case CaptureResultType.CaptureResultTypePower:
                        {
                            var powerResultSize = Marshal.SizeOf(typeof(DaqPowerResult.sPowereResults));
                            var powerResults = MarshalStruct<DaqPowerResult.sPowereResults>(dataLength, messageData, out pMsgData);

                            Power = new DaqPowerResult(powerResults);

                            
                            break;
                        }
                    case CaptureResultType.CaptureResultTypeSmoothEnvelope:
                        {
                            var newData = new Int16[dataLength / 2];
                            Buffer.BlockCopy(messageData, 0, newData, 0, dataLength);
                            SmoothEnvelopeData = newData;
                            break;
                        }
                    case CaptureResultType.CaptureResultTypeFrequency:
                        {
                            var freqResults = MarshalStruct<DaqFrequencyResult.sFrequencyResults>(dataLength, messageData, out pMsgData);
                            var result = new DaqFrequencyResult(freqResults);
                            FrequencyData = result;
                            break;
                        }
                    // Other result types keep their header but set no data property.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                // Frees the block allocated by MarshalStruct on success or failure; the byte-copy
                // cases leave pMsgData at zero.
                if (pMsgData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pMsgData);
                }
            }
        }

        /// <summary>
        /// True only when a power result has been added and its measurement length is nonzero.
        /// </summary>
        public bool HasPowerMeasurement()
        {
            return Power != null && Power.MeasurementLengthUs != 0;
        }
    }
}
