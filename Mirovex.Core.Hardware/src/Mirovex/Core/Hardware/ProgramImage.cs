/*
 * Decodes a program image text file into byte records, one line per call. The constructor counts
 * all lines, then reopens the file so GetNextRecord starts at the first line; each call reads one
 * line, advances lineNumber and converts its hex digit pairs through HexString.HexNibToValue.
 */
using System;
using System.IO;
using Mirovex.Core.NLog;
using System.Collections.Generic;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Hardware
{
    class ProgramImage
    {
        StreamReader file;

        public int lineNumber { get; set; }
        public int numLines { get; }

        private string imageName;
        private ILogger Logger;

        [System.Runtime.InteropServices.DllImportAttribute("libMirovexSPI.so", EntryPoint = "CalcImageCrc")]
        public static extern bool CalcImageCrc(string imageName,
        out uint StartAdress, out uint ProgLen, out ushort crc);

        public ProgramImage(string imageName,ILogger logger)
        {
            Logger = logger;
            this.lineNumber = 0;
            this.imageName = imageName;
            // Counting reads the file to its end, so a fresh reader is needed to start records at
            // the first line.
            file = new StreamReader(imageName);
            while (file.ReadLine() != null) { this.numLines++; }
            file = new StreamReader(imageName);
        }
        public bool GetNextRecord(out List<byte> programRecord, out bool eof)
        {
            bool ok = true;
            eof = false;
            programRecord = new List<byte>(); ;
            string line = file.ReadLine();
            // At end of file eof is set and ok stays true with an empty record.
            if (line == null)
            {
                eof = true;
                return ok;
            }
            lineNumber++;
            // A valid line is ':' plus an even number of hex digits, hence an odd length.
            if(line.Length == 0 || line[0] != ':' || line.Length % 2 !=1)
            {
                ok = false;
                Logger.WriteError(EventIDs.BINARY_FILE_READ, $"Invalid image file line {lineNumber} file {imageName}");
                return ok;
            }
            int byteCnt = 1;
            ok = true;
            // Each pass takes a high then a low nibble; ':0A1B' yields bytes 0x0A and 0x1B.
            while(ok && byteCnt < line.Length)
            {
                int pbyte = 1;
                int nbyte = 0;
                ok = HexString.HexNibToValue(line[byteCnt++], out pbyte)
                        && HexString.HexNibToValue(line[byteCnt++], out nbyte);
                programRecord.Add((byte)((pbyte << 4) | nbyte));
            }
            return ok;
        }

    }
    class HexString
    {

        public static bool HexNibToValue(char c, out int value)
        {
            bool ok = true;
            int ic = (int)c;
            value = 0;
            // Codes 48-57 are '0'-'9', 97-102 are 'a'-'f' and 65-70 are 'A'-'F'; 'c' (99) gives 10
            // + 99 - 97 = 12.
            if ((ic >= 48) && (ic <= 57))
            {
                value = ic - 48;
            }
            else if ((ic >= 097) && (ic <= 102))
            {
                value = 10 + ic - 097;
            }
            else if ((ic >= 65) && (ic <= 70))
            {
                value = 10 + ic - 65;
            }
            else
            {
                // Any other character throws rather than returning false.
                string s = String.Format("Invlid hex char '{0}'", c);
                throw new CoreException(ErrorCode.PACKAGE_FILE_INVALID,
                SubsystemCode.TOP, s, EventIDs.BINARY_FILE_READ);
            }
            return ok;
        }
    }
}
