using System.Linq;

namespace Mirovex.Core.Interface.Algorithms
{
    /// <summary>
    /// Running median over a fixed window of the most recent values, kept in a ring buffer.
    /// </summary>
    public class MedianFilter
    {
        public double[] Data { get; private set; }
        public int Size { get; private set; }
        public double Median { get; private set; }

        private int _medIndx;
        private int _counter;
        private int _oldIndx;


        public MedianFilter(int size)
        {
            Median = 0;
            Size = size;

            // Size must be > 0 and odd for the median to work
            if (Size < 3)
                Size = 1;
            else if ((Size & 0x01) == 0)
                Size += 1;

            Data = new double[Size];
            _counter = 0;
            _oldIndx = 0;
            _medIndx = 0;
        }


        /// <summary>
        /// Get the next median
        /// </summary>
        /// <param name="value">The next point that should be added to the list to calculate the next median</param>
        /// <returns>The new median of the str</returns>
        public double GetMedian(double value)
        {
            // Once the window is full, each new value overwrites the oldest slot in ring order. A
            // sorted copy is then taken, so Data itself stays in arrival order.
            if (_counter == Size)
            {
                // only do the sort once the collection of data has been collected
                Data[_oldIndx] = value;
                // Wraps the write slot, e.g. with Size 5 the slot goes 3, 4, 0, 1, and so on.
                _oldIndx = ++_oldIndx % Size;
                var dataArr = Data.OrderBy(x => x).ToList();
                // By this point _medIndx was fixed during the last fill step at (Size-1)/2. For
                // Size 5 it is 2.
                Median = dataArr[_medIndx];
            }
            else
            {
                // While filling, the value returned is the middle of a sorted copy of the values
                // received so far.
                Data[_counter] = value;
                _medIndx = _counter++ / 2;
                Median = Data.Take(_counter).OrderBy(x => x).ElementAt(_medIndx);
            }

            return Median;
        }
    }
}
