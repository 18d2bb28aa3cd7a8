/*
 * Event data that pairs a buffer index and a frame number with a text message for a capture event.
 */
using System;

namespace Mirovex.Core.Hardware
{
    public class CaptureDataEventArgs : EventArgs
    {
        public int BufferIndex { get; set; }
        public int Frame { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Leaves the properties at 0, 0 and null until they are set.
        /// </summary>
        public CaptureDataEventArgs() { }

        public CaptureDataEventArgs(int bufferIndex, int frame, string message)
        {
            this.BufferIndex = bufferIndex;
            this.Frame = frame;
            this.Message = message;
        }
    }
}
