/*
 * Holds the single-character command codes of the CALBEDOR serial command language as char
 * constants in a static class, so callers use them without an instance.
 */
namespace ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;

/// <summary>
/// CALBEDOR Serial Command Language enum mapping
/// </summary>
public static class USBI2CCommand
{
    /// <summary>
    /// As const char, each value is copied into calling assemblies at compile time and can be a
    /// switch case label, so changing a code requires rebuilding those callers.
    /// </summary>
    public const char MasterWrite = 'W';
    public const char MasterRead = 'R';
    public const char BinaryMasterWrite = '$';
    public const char BinaryMasterRead = '?';
    public const char SetMasterClock = 'L';
    public const char EnableDelay = 'D';
    public const char SetDelay = 'T';
    public const char ReadFirmwarePartNumber = 'F';
    public const char ReadFirmwareRevision = 'V';
    public const char ReadSystemErrorCode = 'E';
    public const char ResetSoftware = '#';
    public const char EnableSlavePower = 'P';
    public const char BufferedWrite = 'B';
    public const char DataX = 'X';
    public const char DataY = 'Y';
    public const char DataZ = 'Z';
}
