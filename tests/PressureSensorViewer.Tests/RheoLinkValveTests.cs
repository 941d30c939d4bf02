using DeviceStandIns;
using ObveZa.NorveLin.HTRS;
using ObveZa.NorveLin.RheoLink.Helpers;
using ObveZa.NorveLin.Titan;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SharedDevices.ValveControls;

namespace PressureSensorViewer.Tests;

public sealed class RheoLinkValveTests : IDisposable
{
    /// <summary>
    /// In the tests below, each valve refuses a position one above its second constructor argument:
    /// 7 for 6 and 11 for 10.
    /// </summary>
    private readonly RheoLinkUartStandIn _uart = new($"/tmp/ttyVALVE-{Guid.NewGuid():N}", new RheoLinkValveStandIn(0x20, 6));
    private readonly CalbedorDongleStandIn _dongle = new($"/tmp/ttyCALBEDOR-{Guid.NewGuid():N}");
    private readonly RheoLinkValveStandIn _i2cValve = new(0x21, 10);
    private readonly CALBEDORDongle _dongleInterface;

    public RheoLinkValveTests()
    {
        _dongle.Bus.Add(_i2cValve);
        _dongleInterface = new CALBEDORDongle(_dongle.PortPath);
    }

    public void Dispose()
    {
        _dongleInterface.Close();
        _uart.Dispose();
        _dongle.Dispose();
    }

    /// <summary>
    /// Two controls share the UART valve and two share the I2C valve at 0x21, so the positions
    /// checked after the loop are whatever the last control of each pair left.
    /// </summary>
    private IEnumerable<IValveControl> Valves() =>
    [
        new TitanEXValveControl("Titan EX", _uart.PortPath),
        new TitanHPValveControl("Titan HP", _dongleInterface, 0x21),
        new HTRSValveControl("HTRS", _dongleInterface, 0x21),
        new HTRSValveControl("HTRS", _uart.PortPath),
    ];

    [Fact]
    public void Valves_MoveToAPositionAndHomeOverUartAndOverTheDongle()
    {
        foreach (var valve in Valves())
        {
            // Connect and Close are reached through the RheoLink base class, hence the cast; each
            // board is closed before the next control opens the same port.
            var board = (ObveZa.NorveLin.RheoLink.BaseRheoLinkBoard)valve;
            Assert.True(board.Connect().Success);
            Assert.Equal(4, valve.SetValvePosition(4).Data);
            Assert.Equal(4, valve.GetValvePosition().Data);
            Assert.True(valve.HomeValve().Success);
            // After homing, the valve reports position 1.
            Assert.Equal(1, valve.GetValvePosition().Data);
            board.Close();
        }

        Assert.Equal(1, _uart.Valve.Position);
        Assert.Equal(1, _i2cValve.Position);
    }

    [Fact]
    public void Valves_ReportAPositionTheyRefuseAsAnError()
    {
        var overUart = new TitanEXValveControl("Titan EX", _uart.PortPath);
        overUart.Connect();
        Assert.Contains("ValvePositionError", overUart.SetValvePosition(7).Exception!.Message);
        var overDongle = new HTRSValveControl("HTRS", _dongleInterface, 0x21);
        overDongle.Connect();
        Assert.Contains("ValvePositionError", overDongle.SetValvePosition(11).Exception!.Message);
        // After refusing 11, the same connection still accepts position 3.
        Assert.Equal(3, overDongle.SetValvePosition(3).Data);
        overUart.Close();
    }

    [Fact]
    public void Valves_RefuseBadRepliesAndSilence()
    {
        // The third byte is a checksum: 0x00 fails, while 0x21 XOR 0x05 passes and yields only the
        // data byte 0x05.
        Assert.Contains("checksums do not match", RheoLinkResponseHelpers.DecodeI2CResponse([0x43, 0x05, 0x00]).Exception!.Message);
        Assert.Equal(new byte[] { 0x05 }, RheoLinkResponseHelpers.DecodeI2CResponse([0x43, 0x05, 0x21 ^ 0x05]).Data);
        Assert.True(RheoLinkResponseHelpers.GetSingleStatusByte([1, 2]).Failure);
        // A two-character ASCII reply is refused by the UART response parser.
        Assert.True(RheoLinkUartInterfaceHelpers.ProcessResponse([(byte)'0', (byte)'5']).Failure);

        using var silent = new CalbedorUartStandIn($"/tmp/ttySILENT-{Guid.NewGuid():N}");
        var unanswered = new TitanHPValveControl("Titan HP", silent.PortPath);
        unanswered.Connect();
        Assert.IsType<TimeoutException>(unanswered.GetValvePosition().Exception);
        unanswered.Close();
        _dongleInterface.Connect();
        // No valve sits at 0x30, so the connected dongle reports the missing acknowledge.
        Assert.Contains("did not acknowledge", new TitanHPValveControl("Titan HP", _dongleInterface, 0x30).GetValvePosition().Exception!.Message);
    }
}
