using System;

namespace LumitesterSC
{
    /// <summary>
    /// Bits of the flag fields that users and measurement results carry.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// The login user's MeasurerKbn: each set bit locks one menu for measurers who are not the
        /// administrator (the same bits MainPage tests).
        /// </summary>
        [Flags]
        public enum MeasurerKbn
        {
            EditMeasurementPoint = 0x01,
            Analysis = 0x02,
            Notice = 0x04,
            Setting = 0x08,
            Measurer = 0x10,
            Group = 0x20,
            PlanSetting = 0x40,
            MeasureData = 0x80
        }

        /// <summary>
        /// A measurement result's StateFlag2, as the device sends it.
        /// </summary>
        [Flags]
        public enum StateFlag2
        {
            IsShortCircuitDistinction = 0x01,
            IsShortCircuitLatch = 0x02,
            /// <summary>Measured in a test course.</summary>
            IsAutoDistinction = 0x04,
            /// <summary>Re-measured.</summary>
            IsAutoDistinctionError = 0x08
        }
    }
}
