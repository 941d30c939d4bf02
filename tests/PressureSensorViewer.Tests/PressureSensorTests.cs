using DeviceStandIns;
using ObveZa.PressureMeterDevices.PS145;
using ObveZa.PressureMeterDevices.PS200;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.UnitModels.PressureModels;

namespace PressureSensorViewer.Tests;

public sealed class PressureSensorTests : IDisposable
{
    private readonly CalbedorDongleStandIn _standIn = new($"/tmp/ttyCALBEDOR-{Guid.NewGuid():N}");
    private readonly PS200StandIn _ps200 = new(0x28, 200001);
    /// <summary>
    /// The last argument packs 7 at bit 16, 3 at bit 10 and 42 at bit 0; these appear as 00007, 03
    /// and 0042 in the internal serial number expected in the PS145 test.
    /// </summary>
    private readonly PS145StandIn _ps145 = new(0x29, "PS145-0001", (7 << 16) | (3 << 10) | 42);
    private readonly CALBEDORDongle _dongle;

    public PressureSensorTests()
    {
        _standIn.Bus.AddRange([_ps200, _ps145]);
        _dongle = new CALBEDORDongle(_standIn.PortPath);
    }

    public void Dispose()
    {
        _dongle.Close();
        _standIn.Dispose();
    }

    [Fact]
    public void PS200_ConnectsAndReadsPressureAndSerialNumbers()
    {
        var sensor = new PS200PressureSensor("Sensor 1", _dongle, 0x28);
        Assert.True(sensor.Connect().Success);
        Assert.Equal("200001", sensor.SerialNumber);
        Assert.Equal(_ps200.Pressure, sensor.GetPressure().Data.InMillibar(), 0.1);
        Assert.Equal(PressureUnits.mbar, sensor.GetPressure().Data.Units);
        Assert.Equal("200001", sensor.GetSerialNumber().Data);
        Assert.Equal("F00003E03P0321", sensor.GetInternalSerialNumber().Data);
        Assert.True(new PS200PressureSensor("Nothing", _dongle, 0x30).Connect().Failure);
    }

    [Fact]
    public void PS145_ConnectsAndReadsPressureAndSerialNumbers()
    {
        var sensor = new PS145PressureSensor("Sensor 2", _dongle, 0x29);
        Assert.True(sensor.Connect().Success);
        Assert.Equal("PS145-0001", sensor.SerialNumber);
        Assert.Equal(_ps145.Pressure, sensor.GetPressure().Data.InMillibar(), 0.1);
        Assert.Equal("PS145-0001", sensor.GetSerialNumber().Data);
        Assert.Equal("F00007E03P0042", sensor.GetInternalSerialNumber().Data);
        Assert.True(new PS145PressureSensor("Nothing", _dongle, 0x30).Connect().Failure);
    }

    [Fact]
    public void PS145_ReportsPressureInTheUnitsItIsSetTo()
    {
        // Setting device parameter 4 to 1 makes GetPressure report PSI, as the next assert checks.
        _ps145.DeviceParameters[4] = 1;
        _ps145.BasePressure = 30;
        var sensor = new PS145PressureSensor("Sensor 2", _dongle, 0x29);
        sensor.Connect();
        Assert.Equal(PressureUnits.PSI, sensor.GetPressure().Data.Units);
        // With this status block, a fresh Connect fails with a message that names ErrorSensor.
        _ps145.DeviceStatus = [1, 0, 0, 0, 13];
        Assert.Contains("ErrorSensor", sensor.Connect().Exception!.Message);
    }

    [Fact]
    public void Sensors_MoveToANewAddressWithinTheirRange()
    {
        var ps200 = new PS200PressureSensor("Sensor 1", _dongle, 0x28);
        ps200.Connect();
        Assert.True(ps200.SetDeviceAddress(0x40).Success);
        Assert.Equal(0x40, _ps200.Address);
        // Pressure still reads after the move, so the driver now addresses the sensor at 0x40.
        Assert.True(ps200.GetPressure().Success);
        // 128 is refused for the PS200; for the PS145 below, 3 and 124 are refused while 0x41 is
        // accepted.
        Assert.True(ps200.SetDeviceAddress(128).Failure);

        var ps145 = new PS145PressureSensor("Sensor 2", _dongle, 0x29);
        ps145.Connect();
        Assert.True(ps145.SetDeviceAddress(0x41).Success);
        Assert.Equal(0x41, _ps145.Address);
        Assert.Equal(0x41, ps145.DeviceAddress.Address);
        Assert.True(ps145.GetPressure().Success);
        Assert.True(ps145.SetDeviceAddress(3).Failure);
        Assert.True(ps145.SetDeviceAddress(124).Failure);
    }
}
