using DeviceStandIns;
using ObveZa.NorveLin.Atom;
using ObveZa.NorveLin.Calbedor;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.SVM;
using ObveZa.SerialDeviceModels.Exceptions;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Degassers;
using ObveZa.SharedDevices.DigitalIO;
using ObveZa.SharedDevices.HostedDevices;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels.ElectricalModels;
using ObveZa.UnitModels.PressureModels;

namespace PressureSensorViewer.Tests;

public sealed class CalbedorBoardTests : IDisposable
{
    private readonly CalbedorUartStandIn _uart = new($"/tmp/ttyBOARD-{Guid.NewGuid():N}");
    private readonly CalbedorDongleStandIn _dongle = new($"/tmp/ttyCALBEDOR-{Guid.NewGuid():N}");
    /// <summary>
    /// A board model created without an address reaches this board. One given 0x21, further down,
    /// does not.
    /// </summary>
    private readonly CalbedorBoardStandIn _board = new(0x20);
    private readonly CALBEDORDongle _dongleInterface;

    public CalbedorBoardTests()
    {
        // The same instance goes on both routes, so the two passes of the first test talk to one
        // board.
        _uart.Boards.Add(_board);
        _dongle.Bus.Add(_board);
        // This one interface carries every dongle-side board model in a test, including the Atom
        // boards added to the bus later.
        _dongleInterface = new CALBEDORDongle(_dongle.PortPath);
    }

    public void Dispose()
    {
        _dongleInterface.Close();
        _uart.Dispose();
        _dongle.Dispose();
    }

    [Fact]
    public void Board_OverUartAndOverTheDongle_ReportsIdentityAndKeepsParameters()
    {
        var overUart = new SVMBoard("SVM", _uart.PortPath);
        var overDongle = new SVMBoard("SVM", _dongleInterface);
        // Both passes must give identical answers. The second pass sets SolenoidSlamTime and the
        // baud rate to the same values the first pass left.
        foreach (var board in new[] { overUart, overDongle })
        {
            Assert.True(board.Connect().Success);
            Assert.Equal("CALB", board.GetVendorName().Data);
            Assert.Equal("FW-5000", board.GetFirmwarePartNumber().Data);
            Assert.Equal("B2", board.GetFirmwareRevision().Data);
            Assert.Equal("SN00042", board.GetSerialNumber().Data);
            Assert.Equal(new DateTime(2024, 5, 17), board.GetManufacturingDate().Data);
            Assert.True(board.SetParameter(CalbedorParameter.SolenoidSlamTime, 321).Success);
            Assert.Equal(321, board.GetParameter(CalbedorParameter.SolenoidSlamTime).Data);
            Assert.True(board.SetBaudRate(CalbedorBaud.Baud57600).Success);
            Assert.Equal(CalbedorBaud.Baud57600, board.GetBaudRate().Data);
        }

        overUart.Close();
        Assert.False(overUart.IsConnected);

        // The reply to an earlier query that nobody read, as after a timeout, is dropped before the next command.
        var uartInterface = new CALBEDORUartInterface(_uart.PortPath);
        var lateBoard = new SVMBoard("SVM", uartInterface);
        Assert.True(lateBoard.Connect().Success);
        // This raw GetSerialNumber query to 0x20 bypasses lateBoard, so its reply of "SN00042" is
        // left unread in the port. The next call must still return "FW-5000" rather than that
        // reply.
        uartInterface.SerialPort.Write(CALBEDORUartInterfaceHelpers.BuildEncodedQueryPacket(0x20, new CALBEDORProtocolMessage(0x20, CalbedorCommand.GetSerialNumber, 0).DataPacket));
        Thread.Sleep(100);
        Assert.Equal("FW-5000", lateBoard.GetFirmwarePartNumber().Data);
        lateBoard.Close();
        // A packet of two bytes plus their CRC from CalculateCRC is refused with a
        // ResponsePacketLengthException.
        Assert.True(CALBEDORProtocolHelpers.ProcessResponseData([0x00, 0x10, .. new byte[] { 0x00, 0x10 }.CalculateCRC()]).Exception is ResponsePacketLengthException);
    }

    [Fact]
    public void Board_ChangesAddressThenAnswersAtTheNewOne()
    {
        var board = new SVMBoard("SVM", _dongleInterface);
        board.Connect();
        Assert.True(board.SetDeviceAddress(0x30, 4, 123).Success);
        Assert.Equal(0x30, _board.Address);
        Assert.Equal(0x30, board.DeviceAddress.Address);
        Assert.True(board.GetSerialNumber().Success);
        // An address of 124 is refused, while the call below with address 2 and other arguments is
        // accepted.
        Assert.True(board.SetDeviceAddress(124, 4, 123).Failure);
        Assert.True(board.SetDeviceAddress(2, 1, 127).Success);
        Assert.Equal(2, _board.Address);
        Assert.True(board.GetSerialNumber().Success);
    }

    [Fact]
    public void Board_TurnsABadStatusIntoAFailureWithItsText()
    {
        var board = new SVMBoard("SVM", _uart.PortPath);
        board.Connect();
        Assert.Equal("Parameter unknown.", board.GetParameter(0x01).Exception!.Message);
        // The unknown command 0xEE fails. GetPreviousCommandStatus then still reports BadCommand,
        // so the status outlives the failed call.
        Assert.Equal("Bad command.", board.Query(0xEE, 1).Exception!.Message);
        Assert.Equal(CalbedorStatusByte.BadCommand, board.GetPreviousCommandStatus().Data);
        // When the first status byte is 1, GetStatus reports the fifth byte, here CommandFailed.
        // When all five bytes are zero, it reports NotReady instead.
        _board.DeviceStatus = [1, 0, 0, 0, (byte)CalbedorStatusByte.CommandFailed];
        Assert.Equal(CalbedorStatusByte.CommandFailed, board.GetStatus().Data);
        _board.DeviceStatus = [0, 0, 0, 0, 0];
        Assert.Equal(CalbedorStatusByte.NotReady, board.GetStatus().Data);
        // No board answers at 0x21 on this UART, so the query fails.
        Assert.True(new SVMBoard("SVM", _uart.PortPath, 0x21).GetSerialNumber().Failure);
    }

    [Fact]
    public void SVM_DrivesSolenoidsAnalogSignalsAndSettings()
    {
        var svm = new SVMBoard("SVM", _dongleInterface);
        svm.Connect();
        // Solenoid 3 is switched by number and solenoid 7 through the name "Purge". Deactivating
        // "Purge" clears only 7, and DeactivateAllSolenoids then clears 3.
        Assert.True(svm.ActivateSolenoidValve(3).Success);
        Assert.True(svm.AssignSolenoid("Purge", 7).Success);
        Assert.True(svm.ActivateSolenoidValve("Purge").Success);
        Assert.True(_board.Solenoids[3] && _board.Solenoids[7]);
        Assert.True(svm.DeactivateSolenoidValve("Purge").Success);
        Assert.False(_board.Solenoids[7]);
        Assert.True(svm.DeactivateAllSolenoids().Success);
        Assert.False(_board.Solenoids[3]);

        // 2048 counts read as 2.5 V under the default reference and 1.024 V after Ref2V, which is
        // half of full scale for references of 5 V and 2.048 V.
        _board.AdcCounts[2] = 2048;
        Assert.Equal(2.5, svm.GetAnalogInput(2).Data.InVolts(), 3);
        Assert.True(svm.SetADCReferenceLevel(SVMVoltageReference.Ref2V).Success);
        Assert.Equal(1.024, svm.GetAnalogInput(2).Data.InVolts(), 3);
        // 2.5 V gives 2048 and 5 V gives 4095, the top 12-bit value. Output 0 stays at 0 until it
        // is set itself.
        Assert.True(svm.SetAnalogOutput(1, new Voltage(2.5)).Success);
        Assert.Equal(2048, _board.AnalogOutputs[1]);
        Assert.Equal(0, _board.AnalogOutputs[0]);
        Assert.True(svm.SetAnalogOutput(0, new Voltage(5)).Success);
        Assert.Equal(4095, _board.AnalogOutputs[0]);

        Assert.True(svm.SetPressureSensorRange(new Pressure(150, PressureUnits.PSI)).Success);
        Assert.Equal(150, svm.GetPressureSensorRange().Data.InPSI(), 3);
        Assert.True(svm.SetSolenoidSlamTime(250).Success);
        Assert.Equal(250, svm.GetSolenoidSlamTime().Data);
        Assert.True(svm.SetDutyCycle(30).Success);
        Assert.Equal(30, svm.GetDutyCycle().Data);
        // The DAC reference stays Ref5V even after the ADC reference was set to Ref2V above.
        Assert.Equal(SVMVoltageReference.Ref5V, svm.GetDACReferenceLevel().Data);
    }

    [Fact]
    public void SVM_RefusesChannelsAndSettingsOutOfRange()
    {
        var svm = new SVMBoard("SVM", _dongleInterface);
        svm.Connect();
        // Each value is just outside what the passing calls use: solenoid 11, an unknown name,
        // solenoid 0, input 5, output 2, 6 V, a slam time of 0 and a duty cycle of 101.
        Assert.True(svm.ActivateSolenoidValve(11).Failure);
        Assert.True(svm.ActivateSolenoidValve("Unknown").Failure);
        Assert.True(svm.AssignSolenoid("Bad", 0).Failure);
        Assert.True(svm.GetAnalogInput(5).Failure);
        Assert.True(svm.SetAnalogOutput(2, new Voltage(1)).Failure);
        Assert.True(svm.SetAnalogOutput(0, new Voltage(6)).Failure);
        Assert.True(svm.SetSolenoidSlamTime(0).Failure);
        Assert.True(svm.SetDutyCycle(101).Failure);
    }

    [Fact]
    public void HostedSignals_ActThroughTheirSVMHost()
    {
        var svm = new SVMBoard("SVM", _dongleInterface);
        svm.Connect();
        svm.AssignSolenoid("Valve", 4);
        svm.AddAnalogInput(new AnalogSignalConfig("Sensor", 1, 0, 5, 0, 1));
        svm.AddAnalogOutput(new AnalogSignalConfig("Drive", 0, 0, 5, 0, 1));
        // 1024 counts are a quarter of the 2048 that read as 2.5 V, so the hosted input below
        // reads 1.25 V.
        _board.AdcCounts[1] = 1024;

        // The hosted output switches the solenoid assigned to "Valve", number 4, through its SVM
        // host.
        var valve = new HostedDigitalOutput("Valve", svm, "Valve");
        Assert.True(valve.SetDigitalState(DigitalState.High).Success);
        Assert.True(_board.Solenoids[4]);
        Assert.True(valve.SetDigitalState(DigitalState.Low).Success);
        Assert.False(_board.Solenoids[4]);
        Assert.True(valve.SetDigitalState(DigitalState.Unknown).Failure);
        // With inverted logic, High leaves solenoid 4 off.
        Assert.True(new HostedDigitalOutput("Inverted", svm, "Valve", invertedLogic: true).SetDigitalState(DigitalState.High).Success);
        Assert.False(_board.Solenoids[4]);
        var devices = new DeviceCollection<SVMBoard>();
        Assert.True(devices.AddDevice(svm).Success);
        // A second board named "svm" on the same interface is refused once "SVM" is in the
        // collection.
        Assert.True(devices.AddDevice(new SVMBoard("svm", _dongleInterface)).Failure);
        Assert.Equal(1.25, new HostedAnalogInput("Sensor", svm, "Sensor").GetVoltage().Data.InVolts(), 3);
        var drive = new HostedAnalogOutput("Drive", svm, "Drive");
        // 1.25 V on output 0 gives 1024, a quarter of the 4095 full scale seen above.
        Assert.True(drive.SetVoltage(new Voltage(1.25)).Success);
        Assert.Equal(1024, _board.AnalogOutputs[0]);
        // A hosted input naming a signal the SVM lacks throws at construction rather than
        // returning a failure.
        Assert.Throws<ArgumentException>(() => new HostedAnalogInput("Missing", svm, "Missing"));
    }

    /// <summary>
    /// The same sequence runs once as an Atom 5063 and once as an Atom 5065.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Atom_PumpsDownToItsSetpointAndStops(bool is5065)
    {
        var atomStandIn = new AtomStandIn(9, is5065);
        _dongle.Bus.Add(atomStandIn);
        AtomBoard atom = is5065 ? new Atom5065Board("Atom", _dongleInterface) : new Atom5063Board("Atom", _dongleInterface);
        Assert.True(atom.Connect().Success);
        Assert.True(atom.SetSetpoint(100).Success);
        Assert.Equal(100, atom.GetSetPoint().Data.InMillimetersOfMercury(), 3);
        Assert.Equal(DegasserSystemState.Off, atom.GetSystemState().Data);
        Assert.True(atom.StartPump().Success);
        Assert.Equal(DegasserSystemState.PumpDown, atom.GetSystemState().Data);
        // The pump-down is polled for up to 3000 ms until the state reaches VacuumOK.
        Assert.True(SpinWait.SpinUntil(() => atom.GetSystemState().Data == DegasserSystemState.VacuumOK, 3000));
        // The vacuum must round to the 100 mmHg setpoint at zero decimal places, and the motor
        // speed must report 1200.
        Assert.Equal(100, atom.GetActualVacuum().Data.InMillimetersOfMercury(), 0);
        Assert.Equal(100, atom.GetVacuumPressure().Data, 0);
        Assert.Equal(1200, atom.GetActualMotorSpeed().Data, 3);
        Assert.True(atom.StopPump().Success);
        Assert.Equal(DegasserSystemState.Off, atom.GetSystemState().Data);
        // A control value of 2 is refused.
        Assert.True(atom.SetControl(2).Failure);
    }

    [Fact]
    public void Atom5065_RefusesStatusAndSettingsOutOfRange()
    {
        _dongle.Bus.Add(new AtomStandIn(9, true));
        var atom = new Atom5065Board("Atom", _dongleInterface);
        atom.Connect();
        // GetStatus(10, 2), an efficiency of 59 and a flow rate of 0 are refused, while an
        // efficiency of 75 is accepted and read back.
        Assert.True(atom.GetStatus(10, 2).Failure);
        Assert.True(atom.SetEfficiency(59).Failure);
        Assert.True(atom.SetFlowRate(0).Failure);
        Assert.True(atom.SetEfficiency(75).Success);
        Assert.Equal(75, atom.GetEfficiency().Data);
    }
}
