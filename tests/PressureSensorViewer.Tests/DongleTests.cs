using DeviceStandIns;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;

namespace PressureSensorViewer.Tests;

public sealed class DongleTests : IDisposable
{
    private readonly CalbedorDongleStandIn _standIn = new($"/tmp/ttyCALBEDOR-{Guid.NewGuid():N}");
    private readonly PS200StandIn _sensor = new(0x28, 123456);
    private readonly CALBEDORDongle _dongle;

    public DongleTests()
    {
        _standIn.Bus.Add(_sensor);
        _dongle = new CALBEDORDongle(_standIn.PortPath);
    }

    public void Dispose()
    {
        _dongle.Close();
        _standIn.Dispose();
    }

    [Fact]
    public void Dongle_ConnectsAndReportsItsFirmware()
    {
        Assert.True(_dongle.Connect().Success);
        Assert.True(_dongle.IsConnected);
        Assert.Equal("CAL-USBI2C-100", _dongle.QueryFirmwarePartNumber().Data);
        Assert.Equal("2.4", _dongle.QueryFirmwareRevision().Data);
    }

    [Fact]
    public void Dongle_WritesAndReadsADeviceOnItsBus()
    {
        _dongle.Connect();
        Assert.True(_dongle.Send(0x28, [1]).Success);
        var serial = _dongle.Query(0x28, [1], 4);
        // 123456 is 0x0001E240, so the four bytes are the serial number, high byte first.
        Assert.Equal(new byte[] { 0x00, 0x01, 0xE2, 0x40 }, serial.Data);
    }

    [Fact]
    public void Dongle_RefusesBadReadsAndMissingDevices()
    {
        _dongle.Connect();
        // Query without a read count is rejected with ArgumentNullException.
        Assert.IsType<ArgumentNullException>(_dongle.Query(0x28, [1]).Exception);
        // Read lengths of 0 and 97 are both rejected with ArgumentException.
        Assert.IsType<ArgumentException>(_dongle.MasterRead(0x28, 0).Exception);
        Assert.IsType<ArgumentException>(_dongle.MasterRead(0x28, 97).Exception);
        // Nothing sits at 0x30, so both the write and the read fail with a no-acknowledge message.
        Assert.Contains("did not acknowledge", _dongle.Send(0x30, [1]).Exception!.Message);
        Assert.Contains("did not acknowledge", _dongle.MasterRead(0x30, 4).Exception!.Message);
    }

    [Fact]
    public void Dongle_DropsALateReplyBeforeTheNextCommand()
    {
        _dongle.Connect();
        _standIn.Bus.Add(new LateDevice());
        // LateDevice replies 1000 ms after the read, so the 100 ms timeout expires first; the 1100
        // ms sleep lets the stale reply arrive, and the firmware query must still return its own
        // answer, not those leftover bytes.
        Assert.IsType<TimeoutException>(_dongle.MasterRead(0x40, 4, TimeSpan.FromMilliseconds(100)).Exception);
        Thread.Sleep(1100);
        Assert.Equal("CAL-USBI2C-100", _dongle.QueryFirmwarePartNumber().Data);
    }

    /// <summary>A device that answers a read long after the 100 ms timeout the test gives.</summary>
    private sealed class LateDevice : II2CDevice
    {
        public int Address => 0x40;
        public void Write(byte[] data) { }
        public byte[] Read(int count)
        {
            Thread.Sleep(1000);
            return new byte[count];
        }
    }

    [Fact]
    public void Dongle_FailsToConnectToAPortThatDoesNotExist()
    {
        var missing = new CALBEDORDongle("/tmp/ttyCALBEDOR-missing");
        Assert.True(missing.Connect().Failure);
        Assert.False(missing.IsConnected);
    }
}
