/*
 * Turns acquisition results into DataContract XML strings and back. It also writes them out as
 * comma-separated text made of stacked sections, and reads the waveform section of that text back
 * into raw result records. The single-result save methods wrap their argument in a one-element
 * list and call the list versions, whose "multiple" flag adds a set number to column labels. Most
 * section writers walk sets in list order and frames in ascending key order: they build header
 * strings first, then emit rows in the same order so cells line up with labels. The wave savers
 * call the section writers one after another on the same open writer.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;

namespace Mirovex.Core.Daq.ResultData
{
    /// <summary>
    /// Holds only static members and two constants, so no state carries between calls. Section
    /// writers append at the writer's current position, and the order of sections in a file is set
    /// by the order in which callers invoke them.
    /// </summary>
    public class SaveResultsUtility
    {
      
        /// <summary>
        /// Written after every item by SerializeListData and searched for by DeSerializeListData,
        /// which splits at its first occurrence, so an item's own text must not contain this
        /// sequence.
        /// </summary>
        private const string SERIALIZED_DATA_SEPERATOR = "<<*EOM*>>\r\n";
        public const string RESULT_FILENAME = "ResultData.rslt";

        #region Results Serialization Methods
        /// <summary>
        /// Uses ResultData as the contract type, so the root element comes from the ResultData data
        /// contract.
        /// </summary>
        public static string SerializeResultsData(ResultData resultData)
        {
            return SerializeData<ResultData>(resultData);
        }

        /// <summary>
        /// Returns null when the text cannot be read, because DeSerializeData turns any failure
        /// into default(T).
        /// </summary>
        public static ResultData DeSerializeResultsData(string resultDataString)
        {
            return DeSerializeData<ResultData>(resultDataString);
        }
        #endregion

        #region Serialization Methods

        /// <summary>
        /// The serializer is built for typeof(T), not for the runtime type of data, so T decides
        /// the root element name and namespace; the result is indented XML text collected in a
        /// StringWriter.
        /// </summary>
        public static string SerializeData<T>(object data)
        {
            var returnValue = string.Empty;
            var ser = new DataContractSerializer(typeof(T));

            using (var sw = new StringWriter())
            {
                var settings = new XmlWriterSettings() { OmitXmlDeclaration = true };
                using (XmlWriter xw = new XmlTextWriter(sw) { Formatting = Formatting.Indented })
                {
                    ser.WriteObject(xw, data);
                    returnValue = sw.GetStringBuilder().ToString();
                    xw.Close();
                }
                sw.Close();
            }

            return returnValue;
        }

        /// <summary>
        /// Reads text produced by SerializeData with a serializer for T. Any exception during setup
        /// or reading is caught and the method returns default(T), so for reference types a failure
        /// and a null result look the same to the caller.
        /// </summary>
        public static T DeSerializeData<T>(string dataString)
        {
            var returnValue = default(T);
                XmlDictionaryReader xmlReader = null;
                try
                {
                    var ser = new DataContractSerializer(typeof(T));
                    // Both limits are 100 × 1024 × 1024 = 104,857,600, counting characters for
                    // strings and elements for arrays; content past them makes ReadObject throw,
                    // which ends in default(T).
                    var quotas = new XmlDictionaryReaderQuotas() { MaxStringContentLength = 100 * 1024 * 1024, MaxArrayLength = 100 * 1024 * 1024 };
                    // Encoding.ASCII maps each character outside the ASCII range to a '?' byte
                    // before the XML is parsed.
                    var stringBytes = Encoding.ASCII.GetBytes(dataString);
                    xmlReader = XmlDictionaryReader.CreateTextReader(stringBytes, quotas);
                    returnValue = (T)ser.ReadObject(xmlReader);
                }
                catch (Exception ex)
                {
                    var exMessage = ex.Message;
                }

            return returnValue;
        }

        #region List Methods

        /// <summary>
        /// Concatenates each item's XML followed by the separator, so n items give n separators and
        /// the text ends with one; an empty list gives an empty string.
        /// </summary>
        public static string SerializeListData<T>(List<T> list)
        {
            var returnString = string.Empty;
            foreach (var item in list)
            {
                returnString += SerializeData<T>(item);
                returnString += SERIALIZED_DATA_SEPERATOR;
            }
            return returnString;
        }

        /// <summary>
        /// Peels items off the front one separator at a time; the loop ends only through the catch,
        /// when IndexOf returns -1 and Substring(0, -1) throws. Example: "A&lt;sep&gt;B&lt;sep&gt;"
        /// yields A and B, then the empty remainder stops the loop. Text after the last separator
        /// is dropped, a null input gives an empty list, and an item that fails to parse is still
        /// added as default(T).
        /// </summary>
        public static List<T> DeSerializeListData<T>(string listString)
        {
            var readMoreData = true;
            var returnList = new List<T>();
            while (readMoreData)
            {
                try
                {
                    var dataEnd = listString.IndexOf(SERIALIZED_DATA_SEPERATOR);
                    var dataString = listString.Substring(0,dataEnd);
                    listString = listString.Substring(dataEnd + SERIALIZED_DATA_SEPERATOR.Length);
                    returnList.Add(DeSerializeData<T>(dataString));
                }
                catch { readMoreData = false; }
            }
         return returnList;
        }

        #endregion
        #endregion
        #region Util Methods
        /// <summary>
        /// Looks up the header that the frame recorded for resultType and divides its TimeStamp by
        /// 100, e.g. 12345 gives "123.45" in default double formatting. Returns an empty string
        /// when the header dictionary is null, lacks the type, or maps it to null; the frame key
        /// itself must be present in FrameResults.
        /// </summary>
        public static string GetTimeStampAsString(ResultData resultData, Int32 frame, CaptureResultType resultType)
        {
            string time = "";

            Dictionary<CaptureResultType, DaqResultHeader> headers = resultData.FrameResults[frame].ResultTypeSegmentHeaders;
            if (headers != null && headers.ContainsKey(resultType))
            {
                DaqResultHeader header = headers[resultType];
                if (header != null)
                {
                    time = string.Format("{0}", (double)header.TimeStamp / 100.0);
                }
            }

            return time;
        }

        #endregion

        #region Save File Methods
        /// <summary>
        /// Save data to CSV File
        /// </summary>
        public static void SaveWaveData(String path, ResultData resultData, Waveforms NOTUSED, DaqMipStatus mipStatus, bool saveHilberEnvelope, bool saveSmoothHilbertEnvelope, bool showMIP)
        {
            // The Waveforms argument is dropped and the call goes to the overload without it.
            SaveWaveData(path, resultData, mipStatus, saveHilberEnvelope, saveSmoothHilbertEnvelope, showMIP);
        }

        /// <summary>
        /// Appends one full export for a single ResultData to path. It writes a waveform matrix
        /// with one column per frame and data kind, then power, frequency, optional MIP, DMA and
        /// DVA sections, all through one StreamWriter that is closed when the block ends.
        /// </summary>
        public static void SaveWaveData(String path, ResultData resultData, DaqMipStatus mipStatus, bool saveHilberEnvelope, bool saveSmoothHilbertEnvelope, bool showMIP)
        {
            // At least one frame is required; this check runs outside the try, so its exception
            // reaches the caller without the "Error saving data" prefix.
            if (resultData == null || resultData.FrameResults.Count < 1)
            { 
              throw new Exception("No result data."); 
            }

            try
            {
                // Passing true opens the file in append mode: a missing file is created, and
                // saving twice to the same path leaves two complete exports one after the other.
                using (StreamWriter file = new StreamWriter(path, true))
                {
                    string headerRow = "Time(us)";
                    string timeStampRow = "TimeStamp(Us)";

                    Boolean containsHilbertFrame = false;
                    Boolean containsSmoothHilbertFrame = false;
                    Boolean containsRawFrame = false;
                    Boolean containsPowerData = false;

                    // This first pass only sets flags, so the column layout is fixed for the whole
                    // table before anything is written. A kind found in any frame (and requested,
                    // for envelopes) gets a column for every frame.
                    foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                    {
                        if (saveHilberEnvelope)
                        {
                            if (resultData.FrameResults[ii].EnvelopeData != null)
                            {
                                containsHilbertFrame = true;
                            }
                        }
                        if (saveSmoothHilbertEnvelope)
                        {
                            if (resultData.FrameResults[ii].SmoothEnvelopeData != null)
                            {
                                containsSmoothHilbertFrame = true;
                            }
                        }
                        if (resultData.FrameResults[ii].RawData != null)
                        {
                            containsRawFrame = true;
                        }
                        if (resultData.FrameResults[ii].HasPowerMeasurement())
                        {
                            containsPowerData = true;
                        }
                    }

                    // Requested envelope columns are narrowed to what exists, so asking for
                    // envelopes when no frame has them adds no empty columns. Raw columns depend
                    // only on containsRawFrame, never on a request.
                    if (saveHilberEnvelope)
                    {
                        saveHilberEnvelope = containsHilbertFrame;
                    }
                    if (saveSmoothHilbertEnvelope)
                    {
                        saveSmoothHilbertEnvelope = containsSmoothHilbertFrame;
                    }

                    // The matrix, its header and its timestamp row are written only when some
                    // frame has at least one of the three kinds.
                    if(containsHilbertFrame || containsSmoothHilbertFrame || containsRawFrame)
                    {
                        // Columns per frame go envelope, smooth envelope, raw. Example with frames
                        // 1 and 2 holding envelope and raw data:
                        // "Time(us),HilbertEnvelope1,Frame1,HilbertEnvelope2,Frame2". The raw
                        // timestamp is appended for every frame whether or not a Frame column is
                        // written.
                        foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                        {
                            if (saveHilberEnvelope)
                            {
                                headerRow += string.Format(",HilbertEnvelope{0}", ii);
                                timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, ii, CaptureResultType.CaptureResultTypeEnvelope));
                            }
                            if (saveSmoothHilbertEnvelope)
                            {
                                headerRow += string.Format(",SmoothEnvelope{0}", ii);
                                timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, ii, CaptureResultType.CaptureResultTypeSmoothEnvelope));
                            }
                            if (containsRawFrame)
                            {
                                headerRow += string.Format(",Frame{0}", ii);
                            }
                            timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, ii, CaptureResultType.CaptureResultTypeRaw));
                        }

                        file.WriteLine(headerRow);

                        // The row count comes from the x axis length. Every present frame array is
                        // indexed with the same jj, so each must hold at least as many elements as
                        // the axis; otherwise the index throws and the catch below rewraps it.
                        var xAxis = resultData.SegmentXAxis;

                        for (int jj = 0; jj <= xAxis.GetUpperBound(0); jj++)
                        {
                            // Each row starts with the x value rounded to three decimals, e.g.
                            // 12.34567 becomes "12.346".
                            file.Write(string.Format("{0:0.000}", xAxis[jj]));
                            foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                            {
                                // A frame without this kind still gets an empty cell, keeping
                                // every row as wide as the header.
                                if (saveHilberEnvelope)
                                {
                                    if (resultData.FrameResults[ii].EnvelopeData != null && resultData.FrameResults[ii].EnvelopeData != null)
                                    {
                                        file.Write(string.Format(",{0}", resultData.FrameResults[ii].EnvelopeData[jj]));
                                    }
                                    else
                                    {
                                        file.Write(","); //add a blank for this set index
                                    }
                                }
                                if (saveSmoothHilbertEnvelope)
                                {
                                    if (resultData.FrameResults[ii].SmoothEnvelopeData != null && resultData.FrameResults[ii].SmoothEnvelopeData != null)
                                    {
                                        file.Write(string.Format(",{0}", resultData.FrameResults[ii].SmoothEnvelopeData[jj]));
                                    }
                                    else
                                    {
                                        file.Write(","); //add a blank for this set index
                                    }
                                }
                                if (containsRawFrame)
                                {
                                    if (resultData.FrameResults[ii].RawData != null && resultData.FrameResults[ii].RawData != null)
                                    {
                                        file.Write(string.Format(",{0}", resultData.FrameResults[ii].RawData[jj]));
                                    }
                                    else
                                    {
                                        file.Write(","); //add a blank for this set index
                                    }
                                }
                            }
                            file.WriteLine();
                        }
                        // A blank line ends the matrix and the timestamp row follows it.
                        file.WriteLine();
                        file.WriteLine(timeStampRow);
                    }

                    // One column per frame that has a power measurement, labelled "Frame1.<frame>"
                    // because setIndex stays 1 here. RMS is the square root of the summed squared
                    // counts over the sample count, e.g. 400 over 100 samples gives 2. The sample
                    // count is derived from the measurement length in microseconds by
                    // DaqBase.ConvertMicroSecondsToSamples.
                    if (containsPowerData)
                    {
                        headerRow = "PowerCapture";
                        var sumOfSquaredVoltage = "sumOfSquaredVoltage (Counts)";
                        var numSamples = "numSamples";
                        var RMSVoltage = "RMSVoltage (Counts)";
                        var setIndex = 1;
                        foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                        {
                            if (resultData.FrameResults[ii].HasPowerMeasurement())
                            {
                                double sumOfSqVoltage = resultData.FrameResults[ii].Power.SumOfSquaredVoltsInCounts;
                                float samples         = DaqBase.ConvertMicroSecondsToSamples((float)resultData.FrameResults[ii].Power.MeasurementLengthUs);
                                headerRow          += string.Format(",Frame{0}.{1}", setIndex, ii);
                                sumOfSquaredVoltage+= string.Format(",{0}"     , sumOfSqVoltage);
                                numSamples         += string.Format(",{0}"     , samples);
                                // A zero sample count makes this floating division give infinity
                                // or NaN rather than throw.
                                RMSVoltage         += string.Format(",{0}"     , Math.Sqrt(sumOfSqVoltage/samples));
                            }
                        }
                        file.WriteLine("");
                        file.WriteLine(headerRow);
                        file.WriteLine(sumOfSquaredVoltage);
                        file.WriteLine(numSamples);
                        file.WriteLine(RMSVoltage);
                    }
                    
                    // The remaining sections go into the same writer in a fixed order; this
                    // frequency call writes the OverPowerDetection, NullSpacing and Report types.
                    SaveResultsUtility.SaveFrequencyData(file, resultData);

                    if (showMIP)
                    {
                        // MIP blocks and the MIP status block are written only when showMIP is
                        // set; a null mipStatus simply produces no status block.
                        SaveMipData(file, resultData, mipStatus);
                    }

                    SaveDMAData(file, resultData);
                    SaveDVAData(file, resultData);
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes a plain Exception carrying only the prefixed message; the
                // original is not attached as InnerException.
                throw new Exception("Error saving data: " + ex.Message);
            }
        }

        public static void SaveMultipleWaveData(StreamWriter file, List<ResultData> resultDataList, Double[] segmentXAxis, Waveforms NOTUSED, List<DaqMipStatus> mipStatusList, bool saveHilberEnvelope, bool saveSmoothHilbertEnvelope, bool showMIP)
        {
            // The Waveforms argument is dropped and the call goes to the overload without it.
            SaveMultipleWaveData(file, resultDataList, segmentXAxis, mipStatusList, saveHilberEnvelope, saveSmoothHilbertEnvelope, showMIP);
        }

        /// <summary>
        /// Writes several ResultData sets side by side into a writer that the caller owns and must
        /// close. Columns are labelled "&lt;set&gt;.&lt;frame&gt;", where set is the 1-based list
        /// position, and segmentXAxis, when given, supplies the shared time column.
        /// </summary>
        public static void SaveMultipleWaveData(StreamWriter file, List<ResultData> resultDataList, Double[] segmentXAxis, List<DaqMipStatus> mipStatusList, bool saveHilberEnvelope, bool saveSmoothHilbertEnvelope, bool showMIP)
        {
            if (resultDataList == null || resultDataList.Count < 1)
            {
                throw new Exception("No result data.");
            }

            try
            {
                string headerRow = "Time(us)";
                int setIndex = 1;
                double lastStart = 0.0;
                bool extraXAxis = false;

                Boolean containsHilbertFrame       = false;
                Boolean containsSmoothHilbertFrame = false;
                Boolean containsRawFrame           = false;
                Boolean containsPowerData          = false;

                // Flags are gathered over all sets, so a kind found in any frame of any set gives
                // a column to every frame of every set.
                foreach (ResultData resultData in resultDataList)
                {
                    foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                    {
                        if (saveHilberEnvelope)
                        {
                            if (resultData.FrameResults[ii].EnvelopeData != null)
                            {
                                containsHilbertFrame = true;
                            }
                        }
                        if (saveSmoothHilbertEnvelope)
                        {
                            if (resultData.FrameResults[ii].SmoothEnvelopeData != null)
                            {
                                containsSmoothHilbertFrame = true;
                            }
                        }
                        if (resultData.FrameResults[ii].RawData != null)
                        {
                            containsRawFrame = true;
                        }
                        if (resultData.FrameResults[ii].HasPowerMeasurement())
                        {
                            containsPowerData = true;
                        }
                    }
                }

                if (saveHilberEnvelope)
                {
                    saveHilberEnvelope = containsHilbertFrame;
                }
                if (saveSmoothHilbertEnvelope)
                {
                    saveSmoothHilbertEnvelope = containsSmoothHilbertFrame;
                }

                if (containsHilbertFrame || containsSmoothHilbertFrame || containsRawFrame)
                {
                    // Header pass. When no shared axis is passed in, each set's first x value is
                    // compared with the previous set's. From the second set on, a different start
                    // inserts a "Time<set>(us)" column before that set's columns and sets
                    // extraXAxis. Example: set 1 starting at 0.0 and set 2 at 5.0 gives
                    // "...,Time2(us),HilbertEnvelope2.1,...".
                    string timeStampRow = "TimeStamp(Us)";
                    foreach (ResultData resultData in resultDataList)
                    {
                        if (segmentXAxis == null && resultData.SegmentXAxis != null && resultData.SegmentXAxis.Length > 0)
                        {
                            if (setIndex > 1 && lastStart != resultData.SegmentXAxis[0])
                            {
                                extraXAxis = true;//indicate that we need to save out a separate xaxis column
                                headerRow += string.Format(",Time{0}(us)", setIndex);
                            }
                            // This start is what the next set is compared against; a set without
                            // an axis leaves it unchanged.
                            lastStart = resultData.SegmentXAxis[0];//save the last x start offset
                        }

                        foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                        {
                            if (saveHilberEnvelope)
                            {
                                headerRow += string.Format(",HilbertEnvelope{0}.{1}", setIndex, ii);
                                timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, ii, CaptureResultType.CaptureResultTypeEnvelope));
                            }
                            if (saveSmoothHilbertEnvelope)
                            {
                                headerRow += string.Format(",SmoothEnvelope{0}.{1}", setIndex, ii);
                                timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, ii, CaptureResultType.CaptureResultTypeSmoothEnvelope));
                            }
                            if (containsRawFrame)
                            {
                                headerRow += string.Format(",Frame{0}.{1}", setIndex, ii);
                            }
                            timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, ii, CaptureResultType.CaptureResultTypeRaw));
                        }

                        // setIndex advances once per set, including sets with no frames, so labels
                        // always match list position.
                        setIndex++;
                    }

                    file.WriteLine(headerRow);

                    // Without a caller axis, the first set's axis gives the row count and the
                    // first column; extra time columns then come from each set's own axis.
                    if (segmentXAxis == null)
                    {
                        segmentXAxis = resultDataList[0].SegmentXAxis;
                    }

                    // One row per x axis point. setIndex restarts at 1 so that the
                    // extra-time-column test below repeats the header pass's decisions set by set.
                    for (int jj = 0; jj <= segmentXAxis.GetUpperBound(0); jj++)
                    {
                        setIndex = 1;

                        file.Write(string.Format("{0:0.000}", segmentXAxis[jj]));
                        foreach (ResultData resultData in resultDataList)
                        {
                            if (resultData.SegmentXAxis != null && resultData.SegmentXAxis.Length > 0)
                            {
                                // This mirrors the header pass: lastStart now holds the previous
                                // set's start from this same row, so a time value is written
                                // exactly where a "Time<set>(us)" label was added. The set's own
                                // axis is indexed with jj and must be at least as long as the row
                                // axis.
                                if (extraXAxis && setIndex > 1 && lastStart != resultData.SegmentXAxis[0])//check if we want to write another xaxis column
                                {
                                    double t = resultData.SegmentXAxis[jj];
                                    file.Write(string.Format(",{0:0.000}", resultData.SegmentXAxis[jj]));
                                }
                                lastStart = resultData.SegmentXAxis[0];//save the last x start offset
                            }

                            // Cells per frame follow the header's envelope, smooth envelope, raw
                            // order, with empty cells for missing arrays.
                            foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                            {
                                if (saveHilberEnvelope)
                                {
                                    if (resultData.FrameResults[ii].EnvelopeData != null && resultData.FrameResults[ii].EnvelopeData != null)
                                    {
                                        file.Write(string.Format(",{0}", resultData.FrameResults[ii].EnvelopeData[jj]));
                                    }
                                    else
                                    {
                                        file.Write(",");//add a blank for this set index
                                    }
                                }
                                if (saveSmoothHilbertEnvelope)
                                {
                                    if (resultData.FrameResults[ii].SmoothEnvelopeData != null && resultData.FrameResults[ii].SmoothEnvelopeData != null)
                                    {
                                        file.Write(string.Format(",{0}", resultData.FrameResults[ii].SmoothEnvelopeData[jj]));
                                    }
                                    else
                                    {
                                        file.Write(",");//add a blank for this set index
                                    }
                                }
                                if (containsRawFrame)
                                {
                                    if (resultData.FrameResults[ii].RawData != null && resultData.FrameResults[ii].RawData != null)
                                    {
                                        file.Write(string.Format(",{0}", resultData.FrameResults[ii].RawData[jj]));
                                    }
                                    else
                                    {
                                        file.Write(",");//add a blank for this set index
                                    }
                                }
                            }
                            setIndex++;
                        }
                        file.WriteLine();
                    }
                    file.WriteLine();
                    file.WriteLine(timeStampRow);

                }
                
                // Power columns cover every frame with a measurement across all sets, labelled
                // "Frame<set>.<frame>"; setIndex advances per set even when a set has no power
                // data.
                if (containsPowerData)
                {
                    headerRow = "PowerCapture";
                    var sumOfSquaredVoltage = "sumOfSquaredVoltage (Counts)";
                    var numSamples = "numSamples";
                    var RMSVoltage = "RMSVoltage (Counts)";
                    setIndex = 1;
                    foreach (ResultData resultData in resultDataList)
                    {
                        foreach (int jj in resultData.FrameResults.Keys.OrderBy(k => k))
                        {
                            if (resultData.FrameResults[jj].HasPowerMeasurement())
                            {
                                double sumOfSqVolt = resultData.FrameResults[jj].Power.SumOfSquaredVoltsInCounts;
                                float  samples     = DaqBase.ConvertMicroSecondsToSamples((float)resultData.FrameResults[jj].Power.MeasurementLengthUs);
                                headerRow +=       string.Format(",Frame{0}.{1}"    , setIndex, jj);
                                sumOfSquaredVoltage +=    string.Format(",{0}"   , (sumOfSqVolt));
                                numSamples +=            string.Format(",{0}"   ,  (samples));
                                RMSVoltage +=            string.Format(",{0}"   ,  (Math.Sqrt(sumOfSqVolt / samples)));
                            }
                        }
                        setIndex++;
                    }
                    file.WriteLine("");
                    file.WriteLine(headerRow);
                    file.WriteLine(sumOfSquaredVoltage);
                    file.WriteLine(numSamples);
                    file.WriteLine(RMSVoltage);
                }

                // The frequency sections here cover the OverPowerDetection and NullSpacing types,
                // each with set-numbered labels.
                SaveResultsUtility.SaveFrequencyData(file, true, DaqFrequencyResult.FrequencyType.OverPowerDetection, resultDataList);
                SaveResultsUtility.SaveFrequencyData(file, true, DaqFrequencyResult.FrequencyType.NullSpacing, resultDataList);

                if (showMIP)
                {
                    // Writes every MIP type plus the status block, with the status columns
                    // numbered by their position in mipStatusList.
                    SaveMipData(file, true, resultDataList, mipStatusList);
                }

                // DMA pings and DVA envelopes, both with set-numbered column labels.
                SaveDMAData(file, true, resultDataList);
                SaveDVAData(file, true, resultDataList);
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving data: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens path for writing from the start, replacing any earlier content, and passes
        /// currentWaveform to the overload that ignores it. A failure inside the writer overload is
        /// already wrapped there, so it is wrapped again here and its message carries the prefix
        /// twice.
        /// </summary>
        public static void SaveMultipleWaveData(String path, List<ResultData> resultDataList, Double[] segmentXAxis, Waveforms currentWaveform, List<DaqMipStatus> mipStatusList, bool saveHilberEnvelope, bool saveSmoothHilbertEnvelope, bool showMIP)
        {
            if (resultDataList == null || resultDataList.Count < 1)
            {
                throw new Exception("No result data.");
            }

            try
            {
                using (StreamWriter file = new StreamWriter(path))
                {
                    SaveMultipleWaveData(file, resultDataList, segmentXAxis, currentWaveform, mipStatusList, saveHilberEnvelope, saveSmoothHilbertEnvelope, showMIP);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving data: " + ex.Message);
            }
        }

        /// <summary>
        /// Transposed layout: the first line is "Time(us)" and the first set's axis, then one line
        /// per frame and kind labelled "Raw&lt;set&gt;.&lt;frame&gt;" or
        /// "Envelope&lt;set&gt;.&lt;frame&gt;". Each line holds its full array regardless of the
        /// axis length. Smooth envelopes are not written.
        /// </summary>
        public static void SaveMultipleWaveDataTimeByCol(StreamWriter file, List<ResultData> resultDataList, bool saveHilberEnvelope)
        {
            if (resultDataList == null || resultDataList.Count < 1)
            {
                throw new Exception("No result data.");
            }

            try
            {
                if (resultDataList[0].SegmentXAxis != null)
                {
                    file.Write("Time(us)");

                    for (int jj = 0; jj < resultDataList[0].SegmentXAxis.Length; jj++)
                    {
                        file.Write(string.Format(",{0:0.000}", resultDataList[0].SegmentXAxis[jj]));
                    }
                }

                // This line break is written even when the first set has no axis, so the frame
                // lines always start on the second line.
                file.WriteLine();

                int setIndex = 1;
                foreach (ResultData resultData in resultDataList)
                {
                    foreach (int ii in resultData.FrameResults.Keys.OrderBy(k => k))
                    {
                        // Raw lines need only non-empty raw data; envelope lines also need
                        // saveHilberEnvelope.
                        if (resultData.FrameResults[ii].RawData != null && resultData.FrameResults[ii].RawData.Length > 0)
                        {
                            file.Write(string.Format("Raw{0}.{1}", setIndex, ii));
                            for (int jj = 0; jj < resultData.FrameResults[ii].RawData.Length; jj++)
                            {
                                file.Write(string.Format(",{0}", resultData.FrameResults[ii].RawData[jj]));
                            }
                            file.WriteLine();
                        }

                        if (saveHilberEnvelope)
                        {
                            if (resultData.FrameResults[ii].EnvelopeData != null && resultData.FrameResults[ii].EnvelopeData.Length > 0)
                            {
                                file.Write(string.Format("Envelope{0}.{1}", setIndex, ii));
                                for (int jj = 0; jj < resultData.FrameResults[ii].EnvelopeData.Length; jj++)
                                {
                                    file.Write(string.Format(",{0}", resultData.FrameResults[ii].EnvelopeData[jj]));
                                }
                                file.WriteLine();
                            }
                        }
                    }
                    setIndex++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving data: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces any existing file at path; an error inside the writer overload is wrapped there
        /// and again here.
        /// </summary>
        public static void SaveMultipleWaveDataTimeByCol(String path, List<ResultData> resultDataList, bool saveHilberEnvelope)
        {
            if (resultDataList == null || resultDataList.Count < 1)
            {
                throw new Exception("No result data.");
            }

            try
            {
                using (StreamWriter file = new StreamWriter(path))
                {
                    SaveMultipleWaveDataTimeByCol(file, resultDataList, saveHilberEnvelope);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving data: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per entry of FramesFeatures, with a ToF and VPP column pair for each
        /// feature type seen in any frame, then optionally the peak lists of resultData. The null
        /// or empty check runs outside the try, so that message reaches the caller without the
        /// prefix.
        /// </summary>
        public static void SaveFeatureData(String path, Dictionary<Int32, List<Mirovex.Core.Daq.Feature.Feature>> FramesFeatures, bool saveAllPeaks = false, ResultData resultData = null)
        {
            if (FramesFeatures == null || FramesFeatures.Count < 1)
            {
                throw new Exception("No feature data is available to save. Please generate a ping with features and try again.");
            }
            try
            {
                using (StreamWriter file = new StreamWriter(path))
                {
                    var headerRow = string.Empty;
                    var frameIndex = 0;
                    var featureTypes = new List<Mirovex.Core.Daq.Feature.FeatureEnum>();

                    // Feature types are collected in the order first met while enumerating the
                    // dictionary values, which fixes the column order for every row.
                    foreach (var features in FramesFeatures.Values)
                    {
                        if (features != null)
                        {
                            foreach (var feature in features)
                            {
                                if (!featureTypes.Contains(feature.FeatureType))
                                {
                                    featureTypes.Add(feature.FeatureType);
                                }
                            }
                        }
                    }


                    // Writes "Frame" as the first header cell; headerRow then adds a
                    // "<type>ToF,<type>VPP" pair per collected type on the same line.
                    file.Write("Frame", frameIndex);

                    foreach (var feature in featureTypes)
                    {
                        headerRow += "," + feature.ToString() + "ToF" + "," + feature.ToString() + "VPP";
                    }
                    file.WriteLine(headerRow);

                    // The row number is the entry's position in enumeration order, counted from 0,
                    // not the dictionary key. A null list writes no row but still advances the
                    // count. Example: keys 3 and 7, both with lists, give rows "0" and "1".
                    frameIndex = 0;
                    foreach (var featureList in FramesFeatures.Values)
                    {
                        if (featureList != null)
                        {
                            file.Write("{0}", frameIndex);
                            foreach (var featureType in featureTypes)
                            {
                                // Find returns the first feature of the type, so a second feature
                                // of the same type in one frame is not written; a missing type
                                // leaves two empty cells.
                                var feature = featureList.Find((f) => { return f.FeatureType == featureType; });
                                if (feature != null)
                                {
                                    // The custom format ".0000" gives four decimals and no digit
                                    // before the point for values under 1, e.g. 0.5 prints as
                                    // ".5000" and 12.3 as "12.3000".
                                    file.Write(",{0:.0000},{1}", feature.ToF, feature.VPP);
                                }
                                else
                                {
                                    file.Write(",,");
                                }
                            }
                            file.WriteLine("");
                        }
                        frameIndex++;
                    }

                    //Save out all of the raw peaks in the raw feature data
                    if (saveAllPeaks && resultData != null)
                    {
                        // Reached only when saveAllPeaks is set and resultData is given. Each
                        // frame's adjusted peak times are paired by position with PeakValues, so
                        // PeakValues needs at least as many entries.
                        if (resultData.FrameResults != null && resultData.FrameResults.Count > 0)
                        {
                            foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                            {
                                if (resultData.FrameResults[frame].AdjustedPeaksMicroSeconds != null)
                                {
                                    file.WriteLine("");
                                    file.WriteLine("AllPeaksTimeFrame{0}(us),Amplitude", frame);
                                    var t = 0;
                                    foreach (var peak in resultData.FrameResults[frame].AdjustedPeaksMicroSeconds)
                                    {
                                        file.WriteLine("{0:0.0000},{1}", peak, resultData.FrameResults[frame].PeakValues[t]);
                                        t++;
                                    }
                                }
                            }
                        }
                        if (resultData.FrameResults != null && resultData.FrameResults.Count > 0)
                        {
                            foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                            {
                                // TotalPeaks, not Peaks.Length, sets how many raw peaks are
                                // written, so Peaks and PeakValues must each hold at least
                                // TotalPeaks entries; each stored peak is converted to
                                // microseconds by DaqBase.ConvertDecaPeakToMicroseconds.
                                if (resultData.FrameResults[frame].Peaks != null && resultData.FrameResults[frame].Peaks.Length > 0)
                                {
                                    file.WriteLine("");
                                    file.WriteLine("RawPeaksTimeFrame{0}(us),Amplitude", frame);
                                    for (int peakIndex = 0; peakIndex < resultData.FrameResults[frame].TotalPeaks; peakIndex++)
                                    {
                                        int peak = resultData.FrameResults[frame].Peaks[peakIndex];
                                        file.WriteLine("{0:0.0000},{1}", DaqBase.ConvertDecaPeakToMicroseconds(peak), resultData.FrameResults[frame].PeakValues[peakIndex]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving data: " + ex.Message);
            }
        }


        /// <summary>
        /// Builds a frame-keyed dictionary of FrameFeatures in ascending frame order and hands it
        /// to the overload above; with saveAllFeatures it also passes resultData so the peak lists
        /// are written. When resultData or its FrameResults is null, nothing is written and no file
        /// is created.
        /// </summary>
        public static void SaveFeatureData(String path, ResultData resultData, bool saveAllFeatures = false)
        {
            var framesFeatures = new Dictionary<Int32, List<Mirovex.Core.Daq.Feature.Feature>>();
            if (resultData != null && resultData.FrameResults != null)
            {
                foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                {
                    framesFeatures.Add(frame, resultData.FrameResults[frame].FrameFeatures);
                }
                if (saveAllFeatures)
                {
                    SaveFeatureData(path, framesFeatures, true, resultData);
                }
                else
                {
                    SaveFeatureData(path, framesFeatures, false);
                }
                
            }
        }

        /// <summary>
        /// Lays peaks out as rows by peak position, with a Time and Amplitude pair per frame and
        /// "-" cells where a frame has fewer peaks. The writer is owned by the caller.
        /// </summary>
        public static void SaveAllPeaks(StreamWriter file, bool multiple, List<ResultData> resultDataList)
        {
            var output = new List<string>();
            var headerRow = "PeakIndex";
            var resultDataIndex = 0;

            if (resultDataList != null)
            {
                foreach (var resultData in resultDataList)
                {
                    resultDataIndex++;
                    foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                    {
                        string frameIdentifier;
                        if (multiple)
                        {
                            frameIdentifier = string.Format("{0}.{1}", resultDataIndex, frame);
                        }
                        else
                        {
                            frameIdentifier = string.Format("{0}", frame);
                        }
                        if (resultData.FrameResults[frame].AdjustedPeaksMicroSeconds != null)
                        {
                            headerRow += string.Format(",Time[{0}] uS,Amplitude[{0}]", frameIdentifier, frameIdentifier);
                            var peakIndex = 0;
                            foreach (var value in resultData.FrameResults[frame].AdjustedPeaksMicroSeconds)
                            {
                                // A row created now is prefilled with one "-,-" pair for each key
                                // in this ResultData below frame. Example: frame 1 with 2 peaks,
                                // then frame 2 with 3, makes row 2 read "2,-,-,<time>,<amp>".
                                if (output.Count <= peakIndex)
                                {
                                    output.Add(string.Format("{0}", peakIndex));
                                    for (var j = resultData.FrameResults.Keys.Count(k => k < frame); j > 0; --j)
                                        output[peakIndex] += ",-,-";
                                }
                                output[peakIndex] += string.Format(",{0:0.0000},{1}", value, resultData.FrameResults[frame].PeakValues[peakIndex]);
                                ++peakIndex;
                            }
                            // Rows beyond this frame's peak count get a "-,-" pair, so rows
                            // created earlier grow in step with the header.
                            for (var j = peakIndex; j < output.Count; ++j)
                                output[j] += ",-,-";
                        }
                    }
                }
                // Header and rows are written only when the list is not null; an empty list writes
                // just "PeakIndex".
                file.WriteLine(headerRow);
                foreach (var outputRow in output)
                {
                    file.WriteLine(outputRow);
                }
            }
        }
        #region MIP Methods
        /// <summary>
        /// Writes the block for one MIP type: the labels of matching frames, a timestamp row, then
        /// one row per DaqMipResult property holding each matching frame's value. Nothing is
        /// written when no frame has MIPData of this type.
        /// </summary>
        public static void SaveMipData(StreamWriter file, bool multiple, DaqMipResult.MipType type, List<ResultData> resultDataList)
        {
            //save mip data
            DaqMipResult mipResult = new DaqMipResult();
            bool headersOut = false;
            var headerRow = "";
            var resultDataIndex = 1;
            foreach (var resultData in resultDataList)
            {
                foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                {
                    if (resultData.FrameResults[frame].MIPData != null && resultData.FrameResults[frame].MIPData != null)
                    {
                        var mipData = resultData.FrameResults[frame].MIPData;
                        if (mipData != null && mipData.type == type)
                        {
                            // Labels read "Frame<frame>" or, with multiple, "Frame<set>.<frame>";
                            // the leading comma leaves the first cell of the label row empty.
                            headerRow += ",Frame";
                            if (multiple)
                            {
                                headerRow += string.Format("{0}.", resultDataIndex);
                            }
                            headerRow += string.Format("{0}", frame);
                            headersOut = true;
                        }
                    }
                }
                resultDataIndex++;
            }
            if (headersOut)
            {
                file.WriteLine("");
                file.WriteLine("MIP Data," + type.ToString());
                file.WriteLine(headerRow);
            }

            if (headersOut)
            {
                headerRow = "TimeStamp Us";
                foreach (var resultData in resultDataList)
                {
                    foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                    {
                        if (resultData.FrameResults[frame].MIPData != null && resultData.FrameResults[frame].MIPData.type == type)
                        {
                            headerRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, frame, CaptureResultType.CaptureResultTypeMIP));
                        }
                    }
                }
                file.WriteLine(headerRow);

                // Rows follow the property list of a fresh DaqMipResult, skipping "type" and
                // "MipStatus". Values are fetched by name from each frame's own MIP object, and a
                // null property value makes ToString throw out of this method. Reflection does not
                // promise declaration order, so row order can differ from the order in the class.
                foreach (var prop in mipResult.GetType().GetProperties())
                {
                    //we dont want to output these
                    if (prop.Name != "type" && prop.Name != "MipStatus")
                    {
                        headerRow = string.Format("{0}", prop.Name);
                        foreach (var resultData in resultDataList)
                        {
                            foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                            {
                                if (resultData.FrameResults[frame].MIPData != null)
                                {
                                    var mipData = resultData.FrameResults[frame].MIPData;
                                    if (mipData != null && mipData.type == type)
                                    {
                                        var value = mipData.GetType().GetProperty(prop.Name).GetValue(mipData).ToString();
                                        headerRow += string.Format(",{0}", value);
                                    }
                                }
                            }
                        }
                        file.WriteLine(headerRow);
                    }
                }

            }
        }

        /// <summary>
        /// Writes one block per MIP type in this fixed order, then the status block. Every block
        /// gets set-numbered labels such as "Frame1.3", whatever multiple holds.
        /// </summary>
        public static void SaveMipData(StreamWriter file, bool multiple, List<ResultData> resultDataList, List<DaqMipStatus> mipStatusList)
        {
            SaveMipData(file, true, DaqMipResult.MipType.PrePing, resultDataList);
            SaveMipData(file, true, DaqMipResult.MipType.MipMeasurement, resultDataList);
            SaveMipData(file, true, DaqMipResult.MipType.ThresholdMeasurement, resultDataList);
            SaveMipData(file, true, DaqMipResult.MipType.WidthReport, resultDataList);
            SaveMipData(file, true, DaqMipResult.MipType.Frequency, resultDataList);
            SaveMipData(file, true, DaqMipResult.MipType.MoundHeightBaseline, resultDataList);
            SaveMipData(file, true, DaqMipResult.MipType.MoundHeightMeasurment, resultDataList);

            SaveMipStatus(file, mipStatusList);
        }


        /// <summary>
        /// Wraps the single values in lists and leaves out nulls, so a null resultData writes no
        /// MIP blocks and a null status writes no status block.
        /// </summary>
        public static void SaveMipData(StreamWriter file, ResultData resultData, DaqMipStatus mipStatus)
        {
            var resultDataList = new List<ResultData>();
            if (resultData != null)
            {
                resultDataList.Add(resultData);
            }

            var mipStatusList = new List<DaqMipStatus>();
            if (mipStatus != null)
            {
                mipStatusList.Add(mipStatus);
            }
            
            SaveMipData(file, false, resultDataList, mipStatusList);
        }


        /// <summary>
        /// Needs at least one non-null status; the properties of its runtime type become the rows.
        /// The header numbers the non-null entries by their 1-based list position, e.g. [null, a,
        /// b] gives "MIP Status,2,3". Each row reads the same-named property from every non-null
        /// status.
        /// </summary>
        public static void SaveMipStatus(StreamWriter file, List<DaqMipStatus> mipStatusList)
        {
            DaqMipStatus firstStatus = null;

            if (mipStatusList != null && mipStatusList.Count >= 1)
            {
                foreach (var s in mipStatusList)
                {
                    if (s != null)
                    {
                        firstStatus = s;
                        break;
                    }
                }
            }


            if (firstStatus != null)
            {
                file.WriteLine("");
                var header = "MIP Status";
                for (int i=0; i<mipStatusList.Count; ++i)
                {
                    if (mipStatusList[i] != null)
                    {
                        header += string.Format(",{0}", i+1);
                    }
                }

                file.WriteLine(header);

                foreach (var prop in firstStatus.GetType().GetProperties())
                {
                    header = prop.Name;
                    foreach (var s in mipStatusList)
                    {
                        if (s != null)
                        {
                            var value = s.GetType().GetProperty(prop.Name).GetValue(s).ToString();
                            header += string.Format(",{0}", value);
                        }
                    }
                    file.WriteLine(header);
                }
            }
        }

        /// <summary>
        /// A null status gives a one-element list holding null, so nothing is written.
        /// </summary>
        public static void SaveMipStatus(StreamWriter file, DaqMipStatus mipStatus)
        {
            var statusList = new List<DaqMipStatus>();
            statusList.Add(mipStatus);
            SaveMipStatus(file, statusList);
        }
        #endregion

        #region Frequency Methods
        /// <summary>
        /// Converts the first two entries of nulls to MHz through FrequencyIndexMhz and returns
        /// true. With fewer than two entries, both outputs stay 0.0 and it returns false.
        /// frequencyResult must not be null.
        /// </summary>
        public static bool FindNullSpacing(DaqFrequencyResult frequencyResult, out double minFreq1, out double minFreq2)
        {
            var foundNullSpacing = false;
            minFreq1 = 0.0;
            minFreq2 = 0.0;

            //calc minFreq1
            if (frequencyResult.nulls != null && frequencyResult.nulls.GetLength(0) >= 2)
            {
                minFreq1 = frequencyResult.FrequencyIndexMhz(frequencyResult.nulls[0]);
                minFreq2 = frequencyResult.FrequencyIndexMhz(frequencyResult.nulls[1]);
                foundNullSpacing = true;
            }

            return (foundNullSpacing);
        }

        /// <summary>
        /// Second null minus first, e.g. 2.5 MHz and 4.0 MHz give 1.5; the result is 0.0 when fewer
        /// than two nulls exist.
        /// </summary>
        public static double FindNullSpacing(DaqFrequencyResult frequencyResult)
        {
            var nullDiff = 0.0;
            double minFreq1;
            double minFreq2;
            if (FindNullSpacing(frequencyResult, out minFreq1, out minFreq2) )
            {
                nullDiff = minFreq2 - minFreq1;
             }
            return nullDiff;
        }

        /// <summary>
        /// Adds one column, for one frame, to a table whose rows are array positions. numCols is
        /// the number of frames already added, so a row first created now is prefilled with that
        /// many ",0" cells, and rows past this frame's array length get ",0". Example: frame 0 with
        /// two nulls, then frame 1 with three, gives "nulls[2],0,&lt;f&gt;" as the new third row.
        /// values must not be null.
        /// </summary>
        private static void PrepNullFrequencyLines(int numCols, DaqFrequencyResult frequencyResult, String title, float[] values, ref List<string> lines)
        {
            {
                // index lives outside the loop so that the padding loop below continues from the
                // first row this frame did not fill.
                int index = 0;
                for (index = 0; index < values.GetLength(0); ++index)
                {
                    if (index >= lines.Count)
                    {
                        // We are going to add new columns, and these have to be 0 before the current column.
                        lines.Add($"{title}[{index}]");
                        for (int cols = 0; cols < numCols; cols++)
                            lines[index] += ",0";
                    }
                    lines[index] += $",{frequencyResult.FrequencyIndexMhz(values[index])}";
                }
                while (index < lines.Count)
                    lines[index++] += ",0";
            }
        }

        private static void WriteLines(StreamWriter file, List<string> lines)
        {
            foreach (var s in lines)
            {
                file.WriteLine(s);
            }
        }

        /// <summary>
        /// Writes the block for one frequency type. It emits start, end and label rows for matching
        /// frames, then one row per spectrum point with every frame's value, then the timestamp row
        /// and type-specific extras. Per-frame extras are gathered while the first spectrum row is
        /// built, so each frame contributes them once.
        /// </summary>
        public static void SaveFrequencyData(StreamWriter file, bool multiple, DaqFrequencyResult.FrequencyType type, List<ResultData> resultDataList)
        {
            var mipResult = new DaqMipResult();
            var headersOut = false;
            var headerRow = "StartTime";
            var endRow = "EndTime";
            var frequencyRow = "FrequencyMhz";
            var startingFrequency = 0.0f;
            var timeStampRow = "TimeStamp(Us)";
            var frequencyStepMhz = 0.0f;
            var resultDataIndex = 1;
            foreach (var resultData in resultDataList)
            {
                foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                {
                    if (resultData.FrameResults[frame].FrequencyData != null)
                    {
                        var frequencyData = resultData.FrameResults[frame].FrequencyData;
                        if (frequencyData.type == type)
                        {
                            headerRow += string.Format(",{0}", frequencyData.startTimeUs);
                            endRow += string.Format(",{0}", frequencyData.startTimeUs + frequencyData.lengthUs);
                            frequencyRow += ",Frame";
                            timeStampRow += string.Format(",{0}", SaveResultsUtility.GetTimeStampAsString(resultData, frame, CaptureResultType.CaptureResultTypeFrequency));
                            if (multiple)
                            {
                                frequencyRow += string.Format("{0}.", resultDataIndex);
                            }
                            frequencyRow += string.Format("{0}", frame);

                            // Only the first matching frame sets the frequency axis; later frames
                            // are labelled with it whatever their own range. Dividing the span by
                            // 63 puts row index 63 at the ending frequency, e.g. 10 to 73 MHz
                            // gives steps of 1.0 and labels 10.000, 11.000 and so on.
                            if (!headersOut)
                            {
                                headersOut = true;
                                startingFrequency = frequencyData.startingFrequencyMhz;
                                frequencyStepMhz = (frequencyData.endingFrequencyMhz - frequencyData.startingFrequencyMhz) / 63.0f;
                            }
                        }
                    }
                }
                resultDataIndex++;
            }
            if (headersOut)
            {
                file.WriteLine("");
                file.WriteLine("Frequency Analysis - {0}", type);
                file.WriteLine(headerRow);
                file.WriteLine(endRow);
                file.WriteLine(frequencyRow);

                // Labels are produced by adding the step to this float once per row.
                float currentFrequency = startingFrequency;

                var line = "min1";
                var line1 = "min2";

                int nullFreqArrayIndex = 0;
                var nullResultLines = new List<string>();
                var unqualifiedNullResultLines = new List<string>();
                var rtosNullResultLines = new List<string>();

                var overPowerFrequencyStart = new string[] { "FreqPowerStart[0]", "FreqPowerStart[1]" };
                var overPowerFrequencyEnd = new string[] { "FreqPowerEnd[0]", "FreqPowerEnd[1]" };
                var overPowerFrequencyPower = new string[] { "FreqPowerValue[0]", "FreqPowerValue[1]" };
                var normalizedFrequencyRow = "NormalizedFreqPower";

                // frequencyRow is reused here as the current output row; each matching frame's
                // data must hold at least NUM_SPECTURM_DATA_POINTS values.
                for (int dataPoints = 0; dataPoints < DaqFrequencyResult.NUM_SPECTURM_DATA_POINTS; dataPoints++)
                {
                    frequencyRow = string.Format("{0:0.000}", currentFrequency);
                    foreach (var resultData in resultDataList)
                    {
                        foreach (int frame in resultData.FrameResults.Keys.OrderBy(k => k))
                        {
                            if (resultData.FrameResults[frame].FrequencyData != null)
                            {
                                var frequencyData = resultData.FrameResults[frame].FrequencyData;
                                if (frequencyData != null && frequencyData.type == type)
                                {
                                    frequencyRow += string.Format(",{0}", frequencyData.data[dataPoints]);
                                    // The extras below run once per matching frame because they
                                    // sit under the first spectrum point.
                                    if (dataPoints == 0)
                                    {
                                        if (type == DaqFrequencyResult.FrequencyType.NullSpacing)
                                        {
                                            double minFreq1;
                                            double minFreq2; 
                                            // The return value is not checked, so a frame with
                                            // fewer than two nulls writes 0 for both minimums.
                                            FindNullSpacing(frequencyData, out minFreq1, out minFreq2);
                                            line += string.Format(",{0}", minFreq1);
                                            line1 += string.Format(",{0}", minFreq2);

                                            // nullFreqArrayIndex counts the matching frames
                                            // already handled, which tells PrepNullFrequencyLines
                                            // how many zero cells a newly created row needs.
                                            // nulls, unqualifiedNulls and rtosNulls must all be
                                            // non-null here.
                                            PrepNullFrequencyLines(nullFreqArrayIndex, frequencyData, "nulls", frequencyData.nulls, ref nullResultLines);
                                            PrepNullFrequencyLines(nullFreqArrayIndex, frequencyData, "unqualifiedNulls", frequencyData.unqualifiedNulls, ref unqualifiedNullResultLines);
                                            PrepNullFrequencyLines(nullFreqArrayIndex, frequencyData, "RTOSNulls", frequencyData.rtosNulls, ref rtosNullResultLines);
                                        }
                                        else if (type == DaqFrequencyResult.FrequencyType.OverPowerDetection)
                                        {
                                            // The range and power arrays each need at least two
                                            // entries; indices 0 and 1 each get their own start,
                                            // end and power rows.
                                            for (int i = 0; i < 2; i++)
                                            {
                                                overPowerFrequencyStart[i] += string.Format(",{0}", frequencyData.overPowerFrequencyRanges[i].startingFrequencyMhz);
                                                overPowerFrequencyEnd[i] += string.Format(",{0}", frequencyData.overPowerFrequencyRanges[i].endingFrequencyMhz);
                                                overPowerFrequencyPower[i] += string.Format(",{0}", frequencyData.overPowerFrequencyPower[i]);
                                            }

                                            // Normalized power is (P1 − P0) / (P1 + P0), e.g. P0 =
                                            // 2 and P1 = 6 give 0.5.
                                            normalizedFrequencyRow += string.Format(",{0}", (frequencyData.overPowerFrequencyPower[1] - frequencyData.overPowerFrequencyPower[0]) / (frequencyData.overPowerFrequencyPower[1] + frequencyData.overPowerFrequencyPower[0]));
                                        }

                                        ++nullFreqArrayIndex;
                                    }
                                }
                            }
                        }
                    }
                    currentFrequency += frequencyStepMhz;
                    file.WriteLine(frequencyRow);
                }
                file.WriteLine(timeStampRow);

                // NullSpacing adds the two minimum rows and the three null tables.
                // OverPowerDetection adds range rows, power rows and the normalized row. Other
                // types add nothing after the timestamp row.
                if (type == DaqFrequencyResult.FrequencyType.NullSpacing)
                {
                    file.WriteLine(line);
                    file.WriteLine(line1);
                    WriteLines(file, nullResultLines);
                    WriteLines(file, unqualifiedNullResultLines);
                    WriteLines(file, rtosNullResultLines);
                }
                else if (type == DaqFrequencyResult.FrequencyType.OverPowerDetection)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        file.WriteLine(overPowerFrequencyStart[i]);
                        file.WriteLine(overPowerFrequencyEnd[i]);
                    }

                    for (int i = 0; i < 2; i++)
                    {
                        file.WriteLine(overPowerFrequencyPower[i]);
                    }

                    file.WriteLine(normalizedFrequencyRow);
                }
            }
        }

        /// <summary>
        /// Writes the OverPowerDetection, NullSpacing and Report blocks in that order, each with
        /// set-numbered labels whatever multiple holds.
        /// </summary>
        public static void SaveFrequencyData(StreamWriter file, bool multiple, List<ResultData> resultDataList)
        {
            SaveFrequencyData(file, true, DaqFrequencyResult.FrequencyType.OverPowerDetection, resultDataList);
            SaveFrequencyData(file, true, DaqFrequencyResult.FrequencyType.NullSpacing, resultDataList);
            SaveFrequencyData(file, true, DaqFrequencyResult.FrequencyType.Report, resultDataList);
        }

        /// <summary>
        /// resultData must not be null, since the list writer reads its FrameResults directly.
        /// </summary>
        public static void SaveFrequencyData(StreamWriter file, ResultData resultData)
        {
            var resultDataList = new List<ResultData>();
            resultDataList.Add(resultData);
            SaveFrequencyData(file, false, resultDataList);
        }
        #endregion

        #region DMA
        /// <summary>
        /// Writes one DMA block for image index pingIndex and returns whether any set had samples
        /// for it. Each such set contributes NUM_SPECTURM_DATA_POINTS columns, and rows run to the
        /// longest sample count. Each sample entry must hold at least NUM_SPECTURM_DATA_POINTS
        /// values.
        /// </summary>
        public static Boolean SaveDMAData(StreamWriter file, bool multiple, Int32 pingIndex, List<ResultData> resultDataList)
        {
            var headerRow = "PowerIndex";
            var resultDataIndex = 0;
            var hasData = false;
            var totalSamples = 0;
            foreach (var resultData in resultDataList)
            {
                resultDataIndex++;
                if (resultData.DmaResult != null && resultData.DmaResult.image != null)
                {
                    if (pingIndex < resultData.DmaResult.image.Count)
                    {
                        Int32 samples = resultData.DmaResult.image[pingIndex].Count;
                        if (samples > 0)
                        {
                            // totalSamples keeps the largest count, e.g. sets with 4 and 7 samples
                            // give 7 rows.
                            if (totalSamples < samples)
                            {
                                totalSamples = samples;
                            }
                            hasData = true;
                            for (int frame = 0; frame < DaqFrequencyResult.NUM_SPECTURM_DATA_POINTS; frame++)
                            {
                                headerRow += ",FreqIndex ";
                                if (multiple)
                                {
                                    headerRow += string.Format("{0}.", resultDataIndex);
                                }
                                headerRow += string.Format("{0}", frame);
                            }
                        }
                    }
                }
            }
            if (hasData)
            {
                file.WriteLine("");
                file.WriteLine(string.Format("DMA Results Ping Index {0}", pingIndex));
                file.WriteLine(headerRow);

                for (int sample = 0; sample < totalSamples; sample++)
                {
                    string line = string.Format("{0}", sample);
                    foreach (var resultData in resultDataList)
                    {
                        resultDataIndex++;
                        if (resultData.DmaResult != null && resultData.DmaResult.image != null)
                        {
                            if (pingIndex < resultData.DmaResult.image.Count)
                            {
                                Int32 samples = resultData.DmaResult.image[pingIndex].Count;
                                if (samples > 0)
                                {
                                    // Past this set's own sample count, sampleData is null and all
                                    // of the set's cells in this row are left empty.
                                    var sampleData = (sample < samples) ? resultData.DmaResult.image[pingIndex][sample] : null;
                                    for (int frame = 0; frame < DaqFrequencyResult.NUM_SPECTURM_DATA_POINTS; frame++)
                                    {
                                        if (sampleData != null)
                                        {
                                            line += string.Format(",{0}", sampleData[frame]);
                                        }
                                        else
                                        {
                                            line += ",";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    file.WriteLine(line);
                }
            }
            return hasData;
        }

        /// <summary>
        /// Writes pings 0, 1, 2 and so on until the first index for which no set has samples; no
        /// ping after that index is written.
        /// </summary>
        public static void SaveDMAData(StreamWriter file, bool multiple, List<ResultData> resultDataList)
        {
            var pingIndex = 0;
            while(SaveDMAData(file, multiple, pingIndex, resultDataList))
            {
                pingIndex++;
            }
        }
        /// <summary>
        /// Single-set form with unnumbered column labels.
        /// </summary>
        public static void SaveDMAData(StreamWriter file, ResultData resultData)
        {
            SaveDMAData(file, false, new List<ResultData>() { resultData } );
        }

        #endregion

        #region DVA
        /// <summary>
        /// Writes one column per position in the first envelope of each drop result, and one row
        /// per envelope index up to the largest envelope count. Widths are recorded in
        /// dataEntryARray during the header pass, and the row pass reads them back with a counter
        /// in the same traversal order, so both passes must skip the same entries.
        /// </summary>
        public static void SaveDVAData(StreamWriter file, bool multiple, List<ResultData> resultDataList)
        {
            var headerRow = "PingDelay";
            var resultDataIndex = 0;
            var dataEntryARray = new List<Int32>();
            var totalEnvelopes = 0;
            foreach (var resultData in resultDataList)
            {
                resultDataIndex++;
                if(resultData.DvaResults != null && resultData.DvaResults.Count > 0)
                {
                    foreach (var dvaResult in resultData.DvaResults)
                    {
                        if (dvaResult.envelopes != null && dvaResult.envelopes.Count > 0)
                        {
                            if (totalEnvelopes < dvaResult.envelopes.Count)
                            {
                                totalEnvelopes = dvaResult.envelopes.Count;
                            }
                            // A drop's width comes from its first envelope, so its later envelopes
                            // need at least that many values.
                            int n = dvaResult.envelopes[0].Length;
                            dataEntryARray.Add(n);
                            for (int frame = 0; frame < n; frame++)
                            {
                                headerRow += string.Format(",Drop {0}[", dvaResult.dropIndex);
                                if (multiple)
                                {
                                    headerRow += string.Format("{0}.", resultDataIndex);
                                }
                                headerRow += string.Format("{0}]", frame);
                            }
                        }
                    }
                }
            }
            if (totalEnvelopes > 0)
            {
                file.WriteLine("DVA Results");
                file.WriteLine(headerRow);

                for (int p = 0; p < totalEnvelopes; p++)
                {
                    string line = string.Format("{0}", p);
                    var j = 0;
                    foreach (var resultData in resultDataList)
                    {
                        if(resultData.DvaResults != null && resultData.DvaResults.Count > 0)
                        {
                            foreach (var dvaResult in resultData.DvaResults)
                            {
                                if (dvaResult.envelopes != null && dvaResult.envelopes.Count > 0)
                                {
                                    var dataEntryCount = dataEntryARray[j++];
                                    // Example: drop 0 with three envelopes and drop 1 with one,
                                    // both two values wide, give four columns and three rows; rows
                                    // 1 and 2 leave drop 1's two cells empty.
                                    var envelopeData = (p < dvaResult.envelopes.Count) ? dvaResult.envelopes[p] : null;
                                    for (int n = 0; n < dataEntryCount; n++)
                                    {
                                        line += ",";
                                        if (envelopeData != null)
                                        {
                                            // "0.###" keeps up to three decimals and drops
                                            // trailing zeros, e.g. 1.5 prints as "1.5" and 2.34567
                                            // as "2.346".
                                            line += string.Format("{0:0.###}", envelopeData[n]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    file.WriteLine(line);
                }
                // A blank line follows this block; unlike the other sections, none precedes it.
                file.WriteLine("");
            }
        }

        public static void SaveDVAData(StreamWriter file, ResultData resultData)
        {
            // Single-set form with unnumbered column labels.
            SaveDVAData(file, false, new List<ResultData>() { resultData });
        }
        #endregion
        #endregion

        #region Read File Methods
        /// <summary>
        /// Searching skips lines until a waveform header appears, ProcessingWaveforms collects data
        /// rows, and Done ends the read loop.
        /// </summary>
        private enum ReadCsvState
        {
            Searching,
            ProcessingWaveforms,
            Done
        }
        /// <summary>
        /// Ordinal prefix test; a null or empty s gives false, and prefix must not be null.
        /// </summary>
        static public Boolean HasPrefix(String s, String prefix)
        {
            return (!String.IsNullOrEmpty(s) && s.Length >= prefix.Length && s.Substring(0, prefix.Length) == prefix);
        }
        /// <summary>
        /// Read the waveform data from a CSV file
        /// </summary>
        static public List<List<DaqRTOSResultData>> ReadWaveformData(String pathname)
        {
            // Each inner list holds the frames of one set, in header column order.
            var results = new List<List<DaqRTOSResultData>>();
            // The reader is disposed when reading ends, so the file is closed even if parsing throws.
            using (StreamReader file = new StreamReader(pathname))
            {
            string line;
            List<int> columnIndices = null;
            List<ushort> frameNumbers = null;
            List<int> setIndices = null;
            List<int>[] sampleValues = null;
            int row_length = 0;
            int lineNo = 0;
            ReadCsvState state = ReadCsvState.Searching;
            // Reading stops at end of file or as soon as the state reaches Done.
            while((line = file.ReadLine()) != null && state != ReadCsvState.Done)
            {
                lineNo++;
                var items = line.Split(',');
                switch (state)
                {
                    case ReadCsvState.Searching:
                        if(items != null && items.Length > 0)
                        {
                            // A header is a row whose first cell starts with "Frame", or
                            // "Time(us)" followed by a "Frame" cell, or "Time(us)" followed by
                            // "HilbertEnvelope" and then "Frame". This matches the wave savers'
                            // layouts in which a raw column leads or directly follows a Hilbert
                            // envelope column.
                            if (HasPrefix(items[0], "Frame") || (items.Length > 1 && items[0] == "Time(us)" &&
                                                              (HasPrefix(items[1], "Frame")
                                                               || 
                                                               (items.Length > 2 && items[0] == "Time(us)" && HasPrefix(items[1], "HilbertEnvelope") && HasPrefix(items[2], "Frame"))
                                                               )
                                                               )
                               )
                            {
                                // Found the matrix data...
                                row_length = items.Length;
                                state = ReadCsvState.ProcessingWaveforms;
                                columnIndices = new List<int>();
                                frameNumbers = new List<ushort>();
                                setIndices = new List<int>();
                                Int32 i = 0;
                                // Every header cell is checked for a "Frame" prefix, so each cell
                                // needs at least five characters; Substring(0, 5) throws on
                                // shorter ones.
                                foreach(var item in items)
                                {
                                    if(item.Substring(0, 5) == "Frame" )
                                    {
                                        Int32 setNum = 0;
                                        UInt16 frameNo = 0;

                                        // "Frame12" gives set 0 and frame 12; "Frame2.5" gives set
                                        // 2 and frame 5. Any other dot count or a non-numeric part
                                        // throws with the line and column.
                                        var setFrameArray = item.Substring(5).Split('.');
                                        if (setFrameArray.Length == 1)
                                        {
                                            if (!UInt16.TryParse(setFrameArray[0], out frameNo))
                                            {
                                                throw new Exception(string.Format("Failed to parse frame number on line {0}, column {1}, ({2})", lineNo, i, item));
                                            }
                                        }
                                        else if (setFrameArray.Length == 2)
                                        {
                                            if(!Int32.TryParse(setFrameArray[0], out setNum)
                                                || !UInt16.TryParse(setFrameArray[1], out frameNo))
                                            {
                                                throw new Exception(string.Format("Failed to parse set/frame number on line {0}, column {1}, ({2})", lineNo, i, item));
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception(string.Format("Failed to parse set or frame number on line {0}, column {1}, ({2})", lineNo, i, item));
                                        }

                                        columnIndices.Add(i);
                                        frameNumbers.Add(frameNo);
                                        setIndices.Add(setNum);
                                    }
                                    i++;
                                }
                                // One sample list per Frame column, in the order the columns
                                // appear.
                                sampleValues = new List<int>[columnIndices.Count];
                                for (i = 0; i < columnIndices.Count; i++)
                                {
                                    sampleValues[i] = new List<int>();
                                }
                            }
                            else if (items[0].Contains("Frequency") || items[0].Contains("MipData"))
                            {
                                state = ReadCsvState.Done;
                            }
                        }
                        break;

                    case ReadCsvState.ProcessingWaveforms:
                        // A data row must have as many cells as the header and a non-empty first
                        // cell. The blank line written after the matrix fails this test and
                        // triggers the conversion below.
                        if (items != null && items.Length == row_length && items[0].Length > 0)
                        {
                            for (int j = 0; j < columnIndices.Count; j++)
                            {
                                int sampleColumn = columnIndices[j];
                                if (columnIndices[j] < items.Length)
                                {
                                    Int32 intValue;
                                    // Values must parse as Int32. Only Frame columns are read, so
                                    // decimal envelope values in other columns are never parsed.
                                    if (Int32.TryParse(items[sampleColumn], out intValue))
                                    {
                                        sampleValues[j].Add(intValue);
                                    }
                                    else
                                    {
                                        throw new Exception(string.Format("Failed to parse value on line {0}, column {1}, ({2})", lineNo, sampleColumn, items[sampleColumn]));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Conversion runs only from this branch, so if the file ends right
                            // after the last data row, the loop exits without converting and those
                            // samples are not returned.
                            state = ReadCsvState.Done;
                            List<DaqRTOSResultData> resultsList = null;
                            int lastSetInedex = -1;
                            for (int i = 0; i < columnIndices.Count; i++)
                            {
                                var dp = new DaqRTOSResultData();

                                // A new inner list starts whenever the set number differs from the
                                // previous column's, so columns are grouped by runs of equal set
                                // numbers.
                                if(resultsList == null || setIndices[i] != lastSetInedex)
                                {
                                    resultsList = new List<DaqRTOSResultData>();
                                    results.Add(resultsList);
                                    lastSetInedex = setIndices[i];
                                }

                                dp.Header = new DaqResultHeader.ResultsHeader()
                                {
                                    frameNumber = (ushort) frameNumbers[i]
                                };

                                // Each sample becomes two bytes, low byte first: 1000 (0x03E8) is
                                // stored as 0xE8 then 0x03, and negative values keep their low 16
                                // bits.
                                dp.DataLength = sampleValues[i].Count * 2;
                                dp.Data = new byte[dp.DataLength];
                                dp.ResultType = CaptureResultType.CaptureResultTypeRaw;

                                for (int j = 0; j < sampleValues[i].Count; j++)
                                {
                                    dp.Data[(2*j) + 1] = (byte) (sampleValues[i][j] >> 8);
                                    dp.Data[(2*j)] = (byte) (sampleValues[i][j]);
                                }

                                resultsList.Add(dp);
                            }
                        }
                        break;
                }
            }
            }
            // results is empty when no header row was found.
            return results;
        }
        #endregion

        /// <summary>
        /// Returns one "Name,Value" line per public property of the runtime type of result, with an
        /// optional "Property,Value" header; double properties use three decimals, e.g. 1.23456
        /// gives "1.235". A null result gives an empty string, and a failure while reading
        /// properties returns the text built so far.
        /// </summary>
        static public string OneDimensionalObjectToCSVString(object result, bool writeHeader)
        {
            var output = String.Empty;

            if (result != null)
            {
                try
                {
                    var message = string.Empty;
                    PropertyInfo[] properties = null;

                    if (writeHeader)
                    {
                        output = string.Format("Property,Value{0}", Environment.NewLine);
                    }
                    
                    properties = result.GetType().GetProperties();
                    if (properties != null && properties.GetUpperBound(0) >= 0)
                    {
                        for (int i = 0; i <= properties.GetUpperBound(0); ++i)
                        {
                            // Only exactly Double matches; other numeric types, including nullable
                            // double, use default formatting.
                            if (properties[i].PropertyType.IsEquivalentTo(typeof(Double)))
                            {
                                output += string.Format("{0},{1:0.000}{2}", properties[i].Name, properties[i].GetValue(result, null), Environment.NewLine);
                            }
                            else
                            {
                                output += string.Format("{0},{1}{2}", properties[i].Name, properties[i].GetValue(result, null), Environment.NewLine);
                            }
                        }
                    }
                }
                catch
                {
                    //swallow any exception while forming the string
                }
            }

            return output;
        }

        /// <summary>
        /// Builds a table headed "Frame" plus every DaqMipResult property name, including type and
        /// MipStatus, then one row per frame that has MIPData. A null resultData gives an empty
        /// string, and any failure returns the text built so far.
        /// </summary>
        static public string GetMIPResultCSVString(ResultData resultData)
        {
            String output = string.Empty;


            if (resultData != null)
            {
                try
                {
                    bool writeHeader = true;
                    var message = string.Empty;
                    PropertyInfo[] properties = null;

                    if (writeHeader)
                    {
                        output = "Frame";
                        properties = typeof(DaqMipResult).GetProperties();
                        if (properties != null && properties.GetUpperBound(0) >= 0)
                        {
                            for (int i = 0; i <= properties.GetUpperBound(0); ++i)
                            {
                                output += string.Format(",{0}", properties[i].Name);
                            }
                        }
                        writeHeader = false;
                        output += Environment.NewLine;
                    }

                    // Frames come in the key enumeration order of FrameResults, unsorted, unlike
                    // the file writers; values are read through DaqMipResult's properties.
                    foreach (var mipResultDataIndex in resultData.FrameResults.Keys)
                    {
                        if (resultData.FrameResults[mipResultDataIndex].MIPData != null)
                        {
                            var mipResult = resultData.FrameResults[mipResultDataIndex].MIPData;
                            output += string.Format("{0}", mipResultDataIndex);
                            for (int i = 0; i <= properties.GetUpperBound(0); ++i)
                            {
                                output += string.Format(",{0}", properties[i].GetValue(mipResult, null));
                            }
                            output += Environment.NewLine;
                        }
                    }
                }
                catch
                {
                    //swallow any exception while forming the string
                }
            }

            return output;
        }
    }
}
