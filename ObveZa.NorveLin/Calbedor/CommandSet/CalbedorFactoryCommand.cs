namespace ObveZa.NorveLin.Calbedor.CommandSet;

/// <summary>
/// These are common commands used between all Calbedor boards.
/// </summary>
public static class CalbedorFactoryCommand
{
    /// <summary>
    /// Gets the self-test command.
    /// </summary>
    public static readonly byte SelfTest                = 0xFF;

    /// <summary>
    /// Gets the set factory parameter command.
    /// </summary>
    public static readonly byte SetFactoryParameter     = 0xFE;
        
    /// <summary>
    /// Gets the get factory parameter command.
    /// </summary>
    public static readonly byte GetFactoryParameter     = 0xFD;
    
    /// <summary>
    /// Gets the unlock Fram command.
    /// </summary>
    public static readonly byte UnlockFRAM              = 0xFC;

    /// <summary>
    /// Gets the set Fram command.
    /// </summary>
    public static readonly byte SetFRAM                 = 0xFB;
    
    /// <summary>
    /// Gets the erase Fram command.
    /// </summary>
    public static readonly byte EraseFRAM               = 0xFA;

    /// <summary>
    /// Gets the dump Fram command.
    /// </summary>
    public static readonly byte DumpFRAM                = 0xF9;

    /// <summary>
    /// Gets the copy Fram command.
    /// </summary>
    public static readonly byte CopyFRAM                = 0xF8;

    /// <summary>
    /// Gets the test LEDs command.
    /// </summary>
    public static readonly byte TestLEDs                = 0xF7;

    /// <summary>
    /// Gets the continuous rotation command.
    /// </summary>
    public static readonly byte ContinuousRotation      = 0xF6;

    /// <summary>
    /// Gets the home absolute command.
    /// </summary>
    public static readonly byte HomeAbsolute            = 0xF5;

    /// <summary>
    /// Gets the rotate absolute command.
    /// </summary>
    public static readonly byte RotateAbsolute          = 0xF4;

    /// <summary>
    /// Gets the rotate relative command.
    /// </summary>
    public static readonly byte RotateRelative          = 0xF3;

    /// <summary>
    /// Gets the rotate steps command.
    /// </summary>
    public static readonly byte RotateSteps             = 0xF2;
}

/// <summary>
/// Calbedor factory parameters for motor, by word address
/// </summary>
public static class CalbedorFactoryParameter
{
    /// <summary>
    /// Like the command tables, these count down from 0xFF, so HighSpeed shares 0xFF with SelfTest
    /// and ReplacePod. A parameter byte only has meaning next to the command it is sent with. These
    /// are static readonly, not const, so they cannot be used as switch case labels.
    /// </summary>
    public static readonly byte HighSpeed               = 0xFF;
    public static readonly byte LowSpeed                = 0xFE;
    public static readonly byte StepMode                = 0xFD;
}

/// <summary>
/// Calbedor commands specific to the valves
/// </summary>
public static class CalbedorFactoryValveCommand
{
    /// <summary>
    /// Valve factory commands also count down from 0xFF and reuse the byte values of the other
    /// factory tables. Keep them paired with the valve factory command that carries them.
    /// </summary>
    public static readonly byte ReplacePod              = 0xFF;
    public static readonly byte SetPodSN                = 0xFE;
    public static readonly byte GetPodSN                = 0xFD;
    public static readonly byte SetActuatorSN           = 0xFC;
    public static readonly byte GetActuatorSN           = 0xFB;
    public static readonly byte MoveValveFixed          = 0xFA;
    public static readonly byte UseCustomProfile        = 0xF9;
    public static readonly byte MapSensors              = 0xF8;
    public static readonly byte GetPressureAndTimePoint = 0xF7;
    public static readonly byte GetLoadGraphPoint       = 0xF6;
    public static readonly byte GetPressureGraphPoint   = 0xF5;
    public static readonly byte GetPressureLoadGraphPoint = 0xF4;
}
