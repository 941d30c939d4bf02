using System.Globalization;
using DeviceStandIns;
using ObveZa.PressureMeterDevices.Additel;
using ObveZa.PressureMeterDevices.Additel.Helpers;
using ObveZa.UnitModels.PressureModels;

namespace PressureSensorViewer.Tests;

public sealed class AdditelTests : IDisposable
{
    /// <summary>
    /// A new GUID in the path, formatted as 32 hex digits without hyphens, keeps this test's port
    /// apart from any other instance's.
    /// </summary>
    private readonly AdditelStandIn _standIn = new($"/tmp/ttyADDITEL-{Guid.NewGuid():N}");
    private readonly AdditelPressureMeter _meter;

    public AdditelTests()
    {
        // The rate of 2 samples per second given here is what the first test reads back from
        // GetMeasurementRate before it changes the rate.
        _meter = new AdditelPressureMeter("Additel", _standIn.PortPath, 1, samplesPerSecond: 2, PressureUnits.mbar);
    }

    public void Dispose()
    {
        _meter.Close();
        _standIn.Dispose();
    }

    [Fact]
    public void Meter_ConnectsWithSerialNumberRateAndUnits()
    {
        Assert.True(_meter.Connect().Success);
        Assert.Equal("ADT-680-1234", _meter.SerialNumber);
        Assert.Equal(2, _meter.GetMeasurementRate().Data);
        Assert.True(_meter.SetPressureUnits(PressureUnits.PSI).Success);
        Assert.True(_meter.SetMeasurementRate(5).Success);
        Assert.Equal(5, _meter.GetMeasurementRate().Data);
    }

    [Fact]
    public void Meter_CollectsContinuousReadingsInItsUnits()
    {
        _meter.Connect();
        Assert.True(_meter.StartDataCollection().Success);
        Assert.True(_standIn.IsStreaming);
        Assert.True(_meter.GetSerialNumber().Failure);
        // SpinUntil waits at most five seconds, and its result is not checked. The assertions
        // below depend on a reading having arrived by then.
        SpinWait.SpinUntil(() => _meter.LatestPressure is not null, TimeSpan.FromSeconds(5));
        Assert.Equal(PressureUnits.mbar, _meter.LatestPressure!.Units);
        Assert.InRange(_meter.LatestPressure.Value, _standIn.Pressure.InMillibar() - 20, _standIn.Pressure.InMillibar() + 20);
        Assert.True(_meter.StopDataCollection().Success);
        Assert.False(_standIn.IsStreaming);

        // Stopping while readings still stream in fast.
        Assert.True(_meter.SetMeasurementRate(1000).Success);
        // Each cycle starts collection, lets readings come in for about 20 ms at the rate of 1000
        // set above, and stops again. Every stop must still succeed.
        for (var i = 0; i < 10; i++)
        {
            Assert.True(_meter.StartDataCollection().Success);
            Thread.Sleep(20);
            Assert.True(_meter.StopDataCollection().Success);
        }
    }

    [Fact]
    public void Meter_RefusesAnErrorReplyAndUnsupportedUnits()
    {
        _meter.Connect();
        Assert.True(_meter.SetPressureUnits(PressureUnits.kPa).Success);
        Assert.True(_meter.SetPressureUnits(PressureUnits.atm).Failure);
        // A sample rate of 0 for device 1 gets a reply that QueryOk must report as a failure.
        var instruction = AdditelCommunicationHelpers.CreateSetSampleRateInstruction(1, 0);
        Assert.True(_meter.QueryOk(instruction).Failure);
        // A sample with no unit word and one with an unknown unit word are both refused.
        Assert.True(AdditelCommunicationHelpers.GetPressureFromSampleData("*P 1.0").Failure);
        Assert.True(AdditelCommunicationHelpers.GetPressureFromSampleData("*P 1.0 FURLONG").Failure);
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal separator, so "1.5" parsing as 1.5 shows that the
        // parse does not follow the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5, AdditelCommunicationHelpers.GetPressureFromSampleData("*P 1.5 BAR").Data.Value);
        }
        finally
        {
            // Restoring the culture in finally keeps the swap from leaking into later tests even
            // when the assertion throws.
            CultureInfo.CurrentCulture = culture;
        }
        // A meter for device 2 on the same port gets no answer, and its failed Connect carries a
        // TimeoutException.
        var absent = new AdditelPressureMeter("Absent", _standIn.PortPath, 2);
        Assert.IsType<TimeoutException>(absent.Connect().Exception);
        absent.Close();
    }
}
