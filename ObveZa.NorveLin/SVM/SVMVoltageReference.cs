/*
 * Smart enum of three SVM reference choices, with values 0, 1 and 2 and voltages 5.00, 4.096 and
 * 2.048 V; SVMBoardHelpers uses the Voltage as full scale for 12-bit codes.
 */
using Ardalis.SmartEnum;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.NorveLin.SVM
{
    public class SVMVoltageReference : SmartEnum<SVMVoltageReference>
    {
        public static readonly SVMVoltageReference Ref5V = new(nameof(Ref5V), 0, 5.00);
        public static readonly SVMVoltageReference Ref4V = new(nameof(Ref4V), 1, 4.096);
        public static readonly SVMVoltageReference Ref2V = new(nameof(Ref2V), 2, 2.048);

        public SVMVoltageReference(string name, int value, double voltage) : base(name, value)
        {
            Voltage = new Voltage(voltage);
        }

        public Voltage Voltage { get; }
    }
}
