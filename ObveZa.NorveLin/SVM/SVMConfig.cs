/*
 * XML-serializable SVM configuration that extends DeviceConfig with slam time, duty cycle and
 * lists of solenoid, analog input and analog output settings, exposed through ISVMConfig as
 * read-only sequences. The copying constructor takes every public property from any IDeviceConfig
 * by name through reflection, then applies its own slam time and duty cycle.
 */
using System.Xml.Serialization;
using ObveZa.SharedDevices.Configs;

namespace ObveZa.NorveLin.SVM;

public class SVMConfig : DeviceConfig, ISVMConfig
{
    public SVMConfig() : base() { }

    public SVMConfig(
        IDeviceConfig deviceConfig,
        int? slamTime = null,
        int? dutyCycle = null) : this()
    {
        // Uses the runtime type of deviceConfig. Each of its properties must also exist on
        // SVMConfig with a setter, or the reflection calls throw, and reference values such as
        // lists end up shared, not duplicated.
        var properties = deviceConfig.GetType().GetProperties();
        foreach (var property in properties)
        {
            GetType()
                .GetProperty(property.Name)
                .SetValue(this, property.GetValue(deviceConfig, null), null);
        }

        // These always overwrite any copied values, so passing null clears a SlamTime or DutyCycle
        // taken from an SVMConfig source.
        SlamTime = slamTime;
        DutyCycle = dutyCycle;
    }

    public int? SlamTime { get; set; }
    public int? DutyCycle { get; set; }

    IEnumerable<SVMSolenoidConfig> ISVMConfig.Solenoids => this.Solenoids;
    /// <summary>
    /// Relies on IEnumerable covariance to expose the List&lt;AnalogSignalConfig&gt; as
    /// IAnalogSignalConfig items.
    /// </summary>
    IEnumerable<IAnalogSignalConfig> ISVMConfig.AnalogInputs => this.AnalogInputs;
    IEnumerable<IAnalogSignalConfig> ISVMConfig.AnalogOutputs => this.AnalogOutputs;

    /// <summary>
    /// Serializes as a &lt;Solenoids&gt; element holding one &lt;Solenoid&gt; per entry; the two
    /// lists below follow the same pattern.
    /// </summary>
    [XmlArray("Solenoids")]
    [XmlArrayItem("Solenoid")]
    public List<SVMSolenoidConfig> Solenoids { get; set; } = [];

    [XmlArray("AnalogInputs")]
    [XmlArrayItem("AnalogInput")]
    public List<AnalogSignalConfig> AnalogInputs { get; set; } = [];

    [XmlArray("AnalogOutputs")]
    [XmlArrayItem("AnalogOutput")]
    public List<AnalogSignalConfig> AnalogOutputs { get; set; } = [];
}
