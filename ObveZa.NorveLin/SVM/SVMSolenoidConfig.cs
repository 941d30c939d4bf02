/*
 * One solenoid entry in an SVM config, with a nullable signal name and channel and no range check
 * here against the channel limits of 1 to 10.
 */
namespace ObveZa.NorveLin.SVM;

public class SVMSolenoidConfig
{
    public SVMSolenoidConfig() { }

    public string? SignalName { get; set; }
    public int? Channel { get; set; }
}
