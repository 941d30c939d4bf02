using DeviceStandIns;
using ObveZa.NorveLin.DGUDegassers;
using ObveZa.NorveLin.DGUDegassers.Helpers;
using ObveZa.NorveLin.DGUDegassers.Models;
using ObveZa.SharedDevices.Degassers;

namespace PressureSensorViewer.Tests;

public sealed class DGUDegasserTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance gives each test its own port path, so tests that run at the same
    /// time never share a port.
    /// </summary>
    private readonly DGUDegasserStandIn _standIn = new($"/tmp/ttyDGU-{Guid.NewGuid():N}");
    private readonly DGUDegasserBoard _board;

    public DGUDegasserTests()
    {
        // The 300 ms receive timeout lets the silence and closed-port cases fail quickly instead
        // of waiting on a longer default.
        _board = new DGUDegasserBoard("DGU", _standIn.PortPath) { ReceiveTimeout = TimeSpan.FromMilliseconds(300) };
        _board.Connect();
    }

    public void Dispose()
    {
        _board.Close();
        _standIn.Dispose();
    }

    [Fact]
    public void Degasser_ReportsItsIdentity()
    {
        Assert.Equal("PCB-12345", _board.GetPCBPartNumber().Data);
        Assert.Equal("A", _board.GetPCBPartNumberRevision().Data);
        Assert.Equal("SN42", _board.GetPCBSerialNumber().Data);
        Assert.Equal("FW-678901", _board.GetFirmwarePartNumber().Data);
        Assert.Equal("B", _board.GetFirmwareRevision().Data);
    }

    [Fact]
    public void Degasser_PumpsDownToItsSetpointAndStops()
    {
        _standIn.PumpDownTime = TimeSpan.FromSeconds(3);
        Assert.Equal(DegasserSystemState.Off, _board.GetSystemState().Data);
        Assert.Equal(100, _board.GetSetPoint().Data.InMillimetersOfMercury(), 3);
        Assert.Equal(760, _board.GetActualVacuum().Data.InMillimetersOfMercury(), 3);
        Assert.True(_board.StartPump().Success);
        // The board keeps its own DGUDegasserState beside the shared DegasserSystemState; as these
        // asserts show, Pumpdown reads as PumpDown and AtSetpoint reads as VacuumOK.
        Assert.Equal(DGUDegasserState.Pumpdown, _board.GetDegasserSystemState().Data);
        Assert.Equal(DegasserSystemState.PumpDown, _board.GetSystemState().Data);
        Assert.Equal(1500, _board.GetActualMotorSpeed().Data, 3);
        Assert.True(SpinWait.SpinUntil(() => _board.GetDegasserSystemState().Data == DGUDegasserState.AtSetpoint, 10000));
        Assert.Equal(DegasserSystemState.VacuumOK, _board.GetSystemState().Data);
        Assert.InRange(_board.GetActualVacuum().Data.InMillimetersOfMercury(), 99, 101);
        Assert.Equal(3000, _board.GetMaximumRpm().Data, 3);
        Assert.Equal(200, _board.GetVacuumReadyThreshold().Data.InMillimetersOfMercury(), 3);
        Assert.True(_board.StopPump().Success);
        Assert.Equal(DegasserSystemState.Off, _board.GetSystemState().Data);
    }

    [Fact]
    public void Degasser_KeepsTimeoutsAndForceOptions()
    {
        Assert.True(_board.SetPumpDownTimeout(TimeSpan.FromSeconds(200)).Success);
        Assert.Equal(TimeSpan.FromSeconds(200), _board.GetPumpDownTimeout().Data);
        Assert.True(_board.SetErrorTimeout(TimeSpan.FromSeconds(30)).Success);
        Assert.Equal(TimeSpan.FromSeconds(30), _board.GetErrorTimeout().Data);
        Assert.True(_board.Force100RPM().Success);
        Assert.Equal(100, _board.GetActualMotorSpeed().Data, 3);
        Assert.True(_board.ForceErrorOutput().Success);
        Assert.Equal(DegasserSystemState.Error, _board.GetSystemState().Data);
        Assert.True(_board.ForceOff().Success);
        Assert.Equal(ForceControlOption.Off, _standIn.ForceControl);
    }

    [Fact]
    public void Degasser_RefusesExceptionRepliesBadCrcAndSilence()
    {
        // Reading EEPROM address 60 returns empty data, and writing to it reports Failure.
        Assert.Empty(_board.QueryEEPROM(60).Data);
        Assert.True(_board.WriteEEPROM(60, 1).Failure);
        // A Modbus read reply from device 1, function 3, carrying two data bytes 0x00 0x05; it
        // parses with its computed CRC appended and raises CrcCalculationException with two zero
        // bytes in the CRC's place.
        byte[] frame = [1, 3, 2, 0, 5];
        Assert.True(DGUModbusResponseHelpers.ProcessReadResponse([.. frame, .. ModbusCRCHelpers.CalculateModbusCRC(frame)]).Success);
        Assert.IsType<ObveZa.SerialDeviceModels.Exceptions.CrcCalculationException>(DGUModbusResponseHelpers.ProcessReadResponse([.. frame, 0, 0]).Exception);
        // Three bytes are too few to yield response words, so this returns Failure.
        Assert.True(DGUModbusResponseHelpers.GetResponseWords([1, 2, 3]).Failure);

        byte[] badCrc = [1, 4, 0, 0, 0, 5, 0, 0];
        // For this eight-byte request the assert expects a packet-length exception rather than a
        // CRC one.
        Assert.IsType<ObveZa.SerialDeviceModels.Exceptions.ResponsePacketLengthException>(_board.QueryData(badCrc).Exception);
        // Once the board is closed, a query returns a failed Result rather than throwing.
        _board.Close();
        Assert.True(_board.GetSystemState().Failure);
    }
}
