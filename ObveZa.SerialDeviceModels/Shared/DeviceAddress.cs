/*
 * Wraps a one-byte device address with implicit conversions to and from byte and int, so the three
 * can be passed interchangeably. The int path keeps only the low byte, so 0x150 becomes 0x50, and
 * converting a null DeviceAddress to byte throws.
 */
namespace ObveZa.SerialDeviceModels.Shared
{
    public class DeviceAddress
    {
        public byte Address { get; }

        public DeviceAddress(byte address)
        {
            Address = address;
        }

        public DeviceAddress(int address)
        {
            Address = (byte)address;
        }

        public override string ToString()
        {
            return Address.ToString();
        }

        public string ToString(string format)
        {
            return Address.ToString(format);
        }

        public static implicit operator DeviceAddress(byte address) => 
            new DeviceAddress(address);

        public static implicit operator DeviceAddress(int address) => 
            new DeviceAddress(address);

        public static implicit operator byte(DeviceAddress deviceAddress) => deviceAddress.Address;
    }
}
