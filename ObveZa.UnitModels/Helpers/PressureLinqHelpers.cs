/*
 * Averages pressures, or pressure samples, by converting each one to the requested units first, so
 * mixed-unit inputs average correctly. An empty sequence throws, as Enumerable.Average does.
 */
namespace ObveZa.UnitModels.Helpers;

using PressureModels;
using DataSampleModels;

public static class PressureLinqHelpers
{
    public static Pressure Average(this IEnumerable<Pressure> pressureSamples, 
        PressureUnits pressureUnits)
    {
        var average = pressureSamples.Average(x => x.GetValueForUnits(pressureUnits));
        return new Pressure(average, pressureUnits);
    }
    
    public static Pressure Average(this IEnumerable<PressureSample> pressureSamples, 
        PressureUnits pressureUnits)
    {
        var average = pressureSamples.Average(x => x.Pressure.GetValueForUnits(pressureUnits));
        return new Pressure(average, pressureUnits);
    }
}
