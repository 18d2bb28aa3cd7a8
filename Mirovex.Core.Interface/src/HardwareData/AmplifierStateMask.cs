/*
 * Turns an AmplifierState value into display text: GetErrorString lists the known error bits it
 * finds, and GetAmpStateString names the two exact non-fault states or else reports a fault built
 * from that error list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mirovex.Core.Interface.HardwareData
{
    [DataContract]
    public class AmplifierStateMask
    {
        #region Public Functions

        public static string GetErrorString(AmplifierState ampState)
        {
            List<string> errors = new List<string>();
            // Each error bit is tested on its own, so several can appear together, always in this
            // fixed order.
            if ((ampState & AmplifierState.ErrorFrequencyTooLow) != 0)
            {
                errors.Add("Frequency of amplitude modulation input too low");
            }
            if ((ampState & AmplifierState.ErrorNegativeVoltage) != 0)
            {
                errors.Add("Negative voltage detected on amplitude modulation input");
            }
            if ((ampState & AmplifierState.ErrorSimultaneousPulses) != 0)
            {
                errors.Add("Simultaneous pulses detected on amplitude modulation input");
            }
            string errorString = "";
            foreach (string s in errors)
            {
                // The separator goes only between entries; with no error bits set the result is an
                // empty string.
                if (!string.IsNullOrEmpty(errorString))
                {
                    errorString += ", ";
                }
                errorString += s;
            }
            return errorString;
        }

        public static string GetAmpStateString(AmplifierState ampState)
        {
            string ampStateString = "";
            if (ampState == AmplifierState.Active)
            {
                ampStateString = "Active";
            }
            else
            if (ampState == AmplifierState.SleepMode)
            {
                ampStateString = "Sleeping";
            }
            else
            {
                // Any value that is not exactly Active or SleepMode lands here; with none of the
                // three error bits set it reads just "Faulted: ".
                ampStateString = string.Format("Faulted: {0}", GetErrorString(ampState));
            }
            return ampStateString;
        }
        #endregion
    }
}
