/*
 * Maps a sensor instance to the I2C address range of its driver type. It uses the PS200 and PS145
 * class limits, and 1 to 127 for any other type.
 */
using ObveZa.PressureMeterDevices;
using ObveZa.PressureMeterDevices.PS145;
using ObveZa.PressureMeterDevices.PS200;

namespace PressureSensorViewer.Core.Helpers
{
    public static class PressureSensorHelpers
    {
        /// <summary>
        /// 1 to 127 spans the 7-bit I2C address space without the general-call address 0.
        /// </summary>
        public const int DefaultMinimumI2CAddress = 1;
        public const int DefaultMaximumI2CAddress = 127;

        public static int GetMinimumI2CAddress(IPressureSensor pressureSensor)
        {
            // A null sensor matches neither type pattern and falls to the discard arm, which
            // returns 1.
            return pressureSensor switch
            {
                PS200PressureSensor => (byte)PS200PressureSensor.MinimumI2CAddress,
                PS145PressureSensor => (byte)PS145PressureSensor.MinimumI2CAddress,
                _ => DefaultMinimumI2CAddress,
            };
        }

        public static int GetMaximumI2CAddress(IPressureSensor pressureSensor)
        {
            // As with the minimum, null or an unknown type yields 127.
            return pressureSensor switch
            {
                PS200PressureSensor => (byte)PS200PressureSensor.MaximumI2CAddress,
                PS145PressureSensor => (byte)PS145PressureSensor.MaximumI2CAddress,
                _ => DefaultMaximumI2CAddress,
            };
        }
    }
}
