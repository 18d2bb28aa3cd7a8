using System.Collections.Generic;
using System.Linq;

using Mirovex.Core.Hardware;
using Mirovex.Core.Interface.Data;

namespace Mirovex.Core.Instrument
{
    public partial class InstrumentController
    {
        /// <summary>
        /// Runs the motion profiles of a path axis by axis, in order: writes each profile to its
        /// axis board slot (PathNumber) before it runs, starts the next one, and counts the
        /// board's segment-complete ("pc") events of the running profile. When a profile's last
        /// segment completes, its events are dropped and the next profile of that axis is written
        /// to the board.
        /// </summary>
        private class ProfileManager
        {
            private readonly InstrumentController _instrument;
            private readonly Dictionary<string, Queue<MotionProfile>> _pending;
            private readonly Dictionary<string, MotionProfile> _onBoard = new Dictionary<string, MotionProfile>();
            private readonly Dictionary<string, int> _segmentsLeft = new Dictionary<string, int>();
            private readonly Dictionary<string, SpiMessageQueue> _events = new Dictionary<string, SpiMessageQueue>();

            public ProfileManager(InstrumentController instrument, List<AxisMotionProfile> profiles)
            {
                _instrument = instrument;
                _pending = profiles.ToDictionary(p => p.AxisName, p => new Queue<MotionProfile>(p.MotionProfiles));
            }

            private void Load(string axisName, MotionProfile profile)
            {
                _instrument.WriteMotionProfileToBoard(axisName, profile);
                _onBoard[axisName + " " + profile.PathNumber] = profile;
            }

            /// <summary>
            /// Writes as many profiles of each axis as the board has slots for.
            /// </summary>
            public void LoadAllMotionProfiles()
            {
                foreach (var axis in _pending)
                {
                    foreach (var profile in axis.Value.Take(MotionProfile.MaxPath))
                    {
                        Load(axis.Key, profile);
                    }
                }
            }

            public bool ExecuteNextProfileForAxis(string axisName, bool reverse)
            {
                var profile = _pending[axisName].Dequeue();
                if (!_onBoard.TryGetValue(axisName + " " + profile.PathNumber, out var loaded) || !ReferenceEquals(loaded, profile))
                {
                    Load(axisName, profile);
                }
                _segmentsLeft[axisName] = profile.MotionSegments.Count;
                var axis = _instrument.ConfigController.GetAxis(axisName);
                _events[axisName] = _instrument._spi.RegisterForEvent($"M {axis.CanBusIndex} {axis.ID} pc");
                return _instrument.KickAxisMotionProfile(axisName, profile.PathNumber, reverse);
            }

            public void UpdateSegComplete(string axisName)
            {
                if (_segmentsLeft.ContainsKey(axisName) && --_segmentsLeft[axisName] == 0)
                {
                    _instrument._spi.DeregisterForEvent(_events[axisName]);
                    _events.Remove(axisName);
                    if (_pending[axisName].Count > 0)
                    {
                        Load(axisName, _pending[axisName].Peek());
                    }
                }
            }

            /// <summary>
            /// Waits for the next segment-complete event of the axis's running profile. In
            /// simulation no board sends one, so the segment counts as complete at once.
            /// </summary>
            public bool WaitForSegComplete(string axisName, int timeoutMs)
            {
                bool complete = _instrument.ConfigController.Simulation ||
                    (_events.TryGetValue(axisName, out var queue) && _instrument._spi.WaitForMessage(queue, timeoutMs, "profile segment complete") != null);
                if (complete)
                {
                    UpdateSegComplete(axisName);
                }
                return complete;
            }
        }
    }
}
