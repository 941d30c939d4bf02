/*
 * Checks the unit value types. For pressure, temperature, voltage and angular speed it tests
 * conversion, comparison and equality across units; it also tests flow rate tolerance and range,
 * the Result and ErrorList carriers, and the time and count limits of a sample collection. The
 * HashSet asserts show that equal values in different units also hash alike, and the null asserts
 * show that a null value compares unequal to a real one.
 */
using ObveZa.UnitModels;
using ObveZa.UnitModels.DataSampleModels;
using ObveZa.UnitModels.ElectricalModels;
using ObveZa.UnitModels.FlowModels;
using ObveZa.UnitModels.Helpers;
using ObveZa.UnitModels.MovementModels;
using ObveZa.UnitModels.PressureModels;
using ObveZa.UnitModels.ResultModels;
using ObveZa.UnitModels.TemperatureModels;

namespace PressureSensorViewer.Tests;

public class UnitModelsTests
{
    [Fact]
    public void Pressure_ConvertsAndComparesAcrossUnits()
    {
        var oneBar = new Pressure(1, PressureUnits.bar);
        Assert.Equal(1000, oneBar.InMillibar(), 6);
        // 1 bar is 1000 mbar, 100 kPa and about 14.504 psi.
        Assert.Equal(14.504, oneBar.InPSI(), 3);
        Assert.Equal("100.000 kPa", oneBar.ToString(PressureUnits.kPa));
        Assert.True(oneBar == new Pressure(100, PressureUnits.kPa));
        Assert.True(oneBar > new Pressure(14, PressureUnits.PSI));
        Assert.True(oneBar <= new Pressure(1000, PressureUnits.mbar));
        // 1 bar + 500 mbar gives a Value of 1.5, so the sum is expressed in bar here, not 1500.
        Assert.Equal(1.5, (oneBar + new Pressure(500, PressureUnits.mbar)).Value, 6);
        var samples = new[] { new Pressure(1, PressureUnits.bar), new Pressure(3000, PressureUnits.mbar) };
        // (1000 + 3000) / 2 = 2000 once both are in mbar.
        Assert.Equal(2000, samples.Average(PressureUnits.mbar).Value, 6);
        // 1 bar and 1000 mbar are equal and share a hash code, so the set keeps one element.
        Assert.Single(new HashSet<Pressure> { oneBar, new Pressure(1000, PressureUnits.mbar) });
        Pressure? none = null;
        Assert.True(none == null);
        Assert.True(none != oneBar);
    }

    [Fact]
    public void Temperature_ConvertsWithScaleAndOffset()
    {
        var boiling = new Temperature(100, TemperatureUnits.Celsius);
        Assert.Equal(212, boiling.InFahrenheit(), 6);
        // 100 °C is 212 °F (×9/5 + 32) and 373.15 K (+273.15).
        Assert.Equal(373.15, boiling.InKelvin(), 6);
        Assert.Equal(100, new Temperature(212, TemperatureUnits.Fahrenheit).InCelsius(), 6);
        // 200 °F is about 93.3 °C, which is below 100 °C.
        Assert.True(boiling > new Temperature(200, TemperatureUnits.Fahrenheit));
        Assert.Single(new HashSet<Temperature> { boiling, new Temperature(212, TemperatureUnits.Fahrenheit) });
        Temperature? none = null;
        Assert.True(none != boiling);
    }

    [Fact]
    public void VoltageAndAngularSpeed_ConvertAndCompare()
    {
        Assert.Equal(1500, new Voltage(1.5).InMilliVolts(), 6);
        Assert.True(new Voltage(1500, VoltageUnits.mV) == new Voltage(1.5, VoltageUnits.V));
        Assert.True(new Voltage(1, VoltageUnits.V) > new Voltage(999, VoltageUnits.mV));
        Voltage? noVoltage = null;
        Assert.True(noVoltage != new Voltage(1.5));

        var speed = new AngularSpeed(60, AngularSpeedUnits.RPM);
        // 60 RPM is one revolution per second, or 1 Hz; dividing by 2 gives 30 RPM.
        Assert.Equal(1, speed.GetValueForUnits(AngularSpeedUnits.Hz), 6);
        Assert.True(speed == new AngularSpeed(1, AngularSpeedUnits.Hz));
        Assert.Equal(30, (speed / 2).GetValueForUnits(AngularSpeedUnits.RPM), 6);
    }

    [Fact]
    public void FlowRates_CompareAndRefuseNegative()
    {
        // Implicit conversion from double; 2.0004 compares equal to 2.0 and hashes alike, so
        // equality allows a small tolerance.
        FlowRate flow = 2.0004;
        Assert.True(flow == new FlowRate(2.0));
        Assert.Single(new HashSet<FluidicRate> { flow, new FlowRate(2.0) });
        FlowRate? noFlow = null;
        Assert.True(noFlow != flow);
        // 0.5 and 0.6 lie outside that tolerance and are unequal.
        Assert.False(new LeakRate(0.5) == new LeakRate(0.6));
        // A negative rate is refused at construction.
        Assert.Throws<ArgumentOutOfRangeException>(() => new FlowRate(-1));
    }

    [Fact]
    public void ResultAndErrorList_CarryDataOrErrors()
    {
        // A plain value converts implicitly to a successful Result.
        Result<int> ok = 5;
        Assert.True(ok.Success);
        Assert.Equal(5, ok.Data);
        var failed = new Result<int>(new Exception("broken"));
        Assert.True(failed.Failure);
        Assert.Equal("broken", failed.Exception!.Message);

        var errors = new ErrorList();
        // Result.Ok adds nothing; the failed result adds one error and the merged list adds the
        // other's one exception, for a count of 2.
        errors.AddResultIfError(Result.Ok);
        Assert.False(errors.HasErrors);
        errors.AddResultIfError(failed);
        var other = new ErrorList();
        other.AddException(new Exception("second"));
        errors.AddErrorList(other);
        Assert.Equal(2, errors.Count());
    }

    [Fact]
    public void DataSampleCollection_DropsSamplesOlderThanSpanAndOverCount()
    {
        var start = new DateTime(2026, 1, 1);
        // Only samples within 10 s of the newest are kept: after adding 0, 5, 10, 15 and 20 s, the
        // samples at 0 and 5 drop and the one at 10 stays, so the limit is inclusive.
        var collection = new DataSampleCollection<PressureSample>(maxSampleSpan: TimeSpan.FromSeconds(10));
        for (var second = 0; second <= 20; second += 5)
        {
            collection.AddSample(new PressureSample(new Pressure(second, PressureUnits.mbar), start.AddSeconds(second)));
        }
        Assert.Equal([10d, 15d, 20d], collection.Select(x => x.Data));
        Assert.Equal(20, collection.GetLatest().Data.Data);

        // A count limit of 2 drops the oldest sample: after adding 0, 1 and 2, the collection
        // holds 1 and 2.
        var counted = new DataSampleCollection<PressureSample>(maxSampleCount: 2);
        for (var second = 0; second < 3; second++)
        {
            counted.AddSample(new PressureSample(new Pressure(second, PressureUnits.mbar), start.AddSeconds(second)));
        }
        Assert.Equal([1d, 2d], counted.Select(x => x.Data));
        counted.Clear();
        // GetLatest on an empty collection returns Failure instead of throwing.
        Assert.True(counted.GetLatest().Failure);
        // A count of 1 and a 1 ms span are both rejected by the constructor.
        Assert.Throws<ArgumentException>(() => new DataSampleCollection<PressureSample>(maxSampleCount: 1));
        Assert.Throws<ArgumentException>(() => new DataSampleCollection<PressureSample>(maxSampleSpan: TimeSpan.FromMilliseconds(1)));
    }
}
