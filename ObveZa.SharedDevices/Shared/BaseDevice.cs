using System;
using System.Diagnostics.CodeAnalysis;
using ObveZa.SharedDevices.Configs;

namespace ObveZa.SharedDevices.Shared
{
    /// <summary>
    /// Base definition of a hardware device.
    /// </summary>
    public abstract class BaseDevice
    {
        /// <summary>
        /// Prepend to a log subject for an event
        /// </summary>
        /// <remarks>Useful for viewing lots of logged messages coming from several opportunistic instances of this device.</remarks>
        protected string _loggerHeader;

        /// <summary>
        /// Our friendly name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="name">Friendly name.</param>
        public BaseDevice(string name)
        {
            SetName(name);
        }

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="deviceConfig">Device configuration.</param>
        /// <remarks>Uses <see cref="IDeviceConfig.Name"/> for device name.</remarks>
        public BaseDevice(IDeviceConfig deviceConfig)
        {
            // A null config throws here before any name check.
            SetName(deviceConfig.Name);
        }

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="deviceConfig">Device configuration.</param>
        /// <param name="fallbackName">If <paramref name="deviceConfig"/>'s name not set (null), this name is used instead.</param>
        /// <remarks>Useful if some concrete devices don't have a name, but do require one in the config for entry-level devices.</remarks>
        public BaseDevice(IDeviceConfig deviceConfig, string fallbackName)
        {
            // ?? replaces only null. An empty or whitespace config name is kept and then rejected
            // by SetName.
            string? deviceName = deviceConfig.Name ?? fallbackName;
            SetName(deviceName);
        }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="deviceName">Friendly implementation name.</param>
        /// <exception cref="ArgumentNullException"></exception>
        [MemberNotNull(nameof(Name),nameof(_loggerHeader))]
        protected void SetName(string deviceName)
        {
            // Empty and whitespace names also throw ArgumentNullException, not only null.
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentNullException(nameof(deviceName), "Device name is required but is set to null, empty or whitespace.");
            }

            Name = deviceName;
            // Gives, for example, "DMM1: " for a device named DMM1. MemberNotNull requires both
            // fields to be set on every path that returns.
            _loggerHeader = Name + ": ";
        }
    }
}
