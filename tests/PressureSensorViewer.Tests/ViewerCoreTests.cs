using System.Collections.Concurrent;
using DeviceStandIns;
using ObveZa.PressureMeterDevices.PS145;
using ObveZa.PressureMeterDevices.PS200;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SharedServices.Messenger.Messages;
using ObveZa.UnitModels.DataSampleModels;
using ObveZa.UnitModels.PressureModels;
using PressureSensorViewer.Core.Helpers;
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.DataCollection;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.Mock;
using PressureSensorViewer.Core.Models.PressureSensorData;
using PressureSensorViewer.Core.Models.SerialPortLatency;
using PressureSensorViewer.Core.Models.UserMessages;
using PressureSensorViewer.Core.Services;

namespace PressureSensorViewer.Tests;

/// <summary>
/// The core services joined as the desktop program's RootViewModel joins them, against the dongle stand-in.
/// </summary>
public sealed class ViewerCoreTests : IDisposable
{
    private readonly CalbedorDongleStandIn _standIn = new($"/tmp/ttyCALBEDOR-{Guid.NewGuid():N}");
    private readonly PS200StandIn _ps200 = new(0x28, 200001);
    private readonly PS145StandIn _ps145 = new(0x29, "PS145-0001", 12345);
    /// <summary>
    /// The single message bus the services publish on; the records below are filled only from it.
    /// </summary>
    private readonly ApplicationMessengerService _messenger = new();
    private readonly ApplicationSettings _settings = new();
    private readonly DeviceManager _deviceManager;
    private readonly TraceFileWriter _traceFileWriter = new();
    private readonly DataCollectionService _collection;
    private readonly PlotHelperService _plotHelper = new();
    /// <summary>
    /// Concurrent queues and Interlocked counts, because the asserts read these records while
    /// collection may still be publishing.
    /// </summary>
    private readonly ConcurrentQueue<string> _statuses = new();
    private readonly ConcurrentQueue<UserNotificationMessage> _notifications = new();
    private readonly ConcurrentQueue<bool> _collecting = new();
    private int _hardwareUpdates;
    private int _viewUpdates;

    public ViewerCoreTests()
    {
        _standIn.Bus.AddRange([_ps200, _ps145]);
        // The device manager is built first, because DataCollectionService takes it in its
        // constructor.
        _deviceManager = new DeviceManager(_messenger);
        _collection = new DataCollectionService(_messenger, _settings, _deviceManager, _traceFileWriter);
        _messenger.Register<ApplicationStatusMessage>(this, m => _statuses.Enqueue(m.Message));
        _messenger.Register<UserNotificationMessage>(this, _notifications.Enqueue);
        _messenger.Register<HardwareUpdatedMessage>(this, _ => Interlocked.Increment(ref _hardwareUpdates));
        _messenger.Register<DataCollectingMessage>(this, m => _collecting.Enqueue(m.CollectData));
        _messenger.Register<UpdateSensorViewMessage>(this, _ => Interlocked.Increment(ref _viewUpdates));
    }

    public void Dispose()
    {
        _collection.StopCollection();
        _deviceManager.Clear();
        _standIn.Dispose();
    }

    private async Task ScanAsync()
    {
        var dongle = new CALBEDORDongle(_standIn.PortPath);
        Assert.True((await dongle.ConnectAsync()).Success);
        _deviceManager.SerialInterfaces[dongle.PortName] = dongle;
        await _deviceManager.ScanSerialPortsForDevicesAsync();
    }

    private void CollectUntil(Func<bool> condition)
    {
        // Starts collection, waits up to 5 s for the condition, stops, and then waits until at
        // least two "not collecting" flags have been recorded before returning.
        _collection.StartCollection();
        Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5)));
        _collection.StopCollection();
        Assert.True(SpinWait.SpinUntil(() => _collecting.Count(x => !x) >= 2, TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task LoadHardware_WithoutTheWindowsPortRegistry_EndsWithItsOwnError()
    {
        // Without the Windows port registry, loading ends with one error notification, a final "No
        // compatible hardware found" status, exactly one hardware-updated message and the updating
        // flag cleared.
        await _deviceManager.LoadHardwareAsync();
        Assert.Contains("No COM ports are connected", _notifications.Single().UserMessage);
        Assert.Equal(UserMessageSeverity.Error, _notifications.Single().MessageSeverity);
        Assert.Equal("No compatible hardware found", _statuses.Last());
        Assert.Equal(1, _hardwareUpdates);
        Assert.False(_deviceManager.IsHardwareUpdating);
    }

    [Fact]
    public async Task Scan_FindsThePS200AndThePS145OnTheDongle()
    {
        await ScanAsync();
        var sensor1 = _deviceManager.AllPressureSensors["Sensor 1"];
        var sensor2 = _deviceManager.AllPressureSensors["Sensor 2"];
        Assert.Equal(2, _deviceManager.AllPressureSensors.Count);
        Assert.IsType<PS200PressureSensor>(sensor1.PressureSensor);
        Assert.IsType<PS145PressureSensor>(sensor2.PressureSensor);
        Assert.Equal([0x28, 0x29], new[] { sensor1.I2CAddress.Address, sensor2.I2CAddress.Address });
        Assert.Equal(_standIn.PortPath, sensor2.PortName);
        Assert.Equal(2, _deviceManager.PressureSensorsForPort[_standIn.PortPath].Count);
        Assert.Equal("Scan complete, 2 device(s) found", _statuses.Last());
        Assert.Empty(_notifications);
    }

    [Fact]
    public async Task Scan_ClosesADongleWithNoSensorsAndWarns()
    {
        // With an empty bus, the scan finds nothing, closes the dongle, adds no port entry and
        // posts one warning that gives the count.
        _standIn.Bus.Clear();
        await ScanAsync();
        Assert.Empty(_deviceManager.AllPressureSensors);
        Assert.False(_deviceManager.SerialInterfaces[_standIn.PortPath].IsConnected);
        Assert.False(_deviceManager.PressureSensorsForPort.ContainsKey(_standIn.PortPath));
        Assert.Equal(UserMessageSeverity.Warning, _notifications.Single().MessageSeverity);
        Assert.Equal("Scan complete, 0 device(s) found", _notifications.Single().UserMessage);
    }

    [Fact]
    public void PlotSeries_TakesTheColourOfItsIndexAndFollowsActivation()
    {
        // Index 1 takes green and index 9 red; a new series starts disabled, and Enable and
        // Disable find it by sensor name.
        var series = _plotHelper.CreateNewPlotSeries(1, "Sensor 2");
        Assert.Equal(System.Drawing.Color.Green, series.TraceColor);
        Assert.Equal(System.Drawing.Color.Red, _plotHelper.CreateNewPlotSeries(9, "Sensor 10").TraceColor);
        Assert.False(series.Enabled);
        _plotHelper.EnableSensorSeries("Sensor 2");
        Assert.True(_plotHelper.SeriesInfoBySeriesNumber[1].Enabled);
        _plotHelper.DisableSensorSeries("Sensor 2");
        Assert.False(series.Enabled);
    }

    [Fact]
    public async Task Collection_PollsActiveSensorsAndMarksLostOnes()
    {
        await ScanAsync();
        var sensor1 = _deviceManager.AllPressureSensors["Sensor 1"];
        var sensor2 = _deviceManager.AllPressureSensors["Sensor 2"];
        // Only Sensor 1 is activated, so Sensor 2 keeps NaN as its latest pressure.
        sensor1.IsActive = true;
        _collection.StartCollection();
        Assert.True(_collection.IsCollectingData);
        // SampleRateTracker leaves SamplePeriod at zero after the first update, so a positive
        // period means at least two passes have completed.
        Assert.True(SpinWait.SpinUntil(() => sensor1.SamplePeriod > TimeSpan.Zero, 5000));
        Assert.Equal(_ps200.Pressure, sensor1.LatestPressure.InMillibar(), 1.0);
        Assert.True(double.IsNaN(sensor2.LatestPressure.Value));

        // Taking the PS200 off the bus makes its next read fail.
        _standIn.Bus.Remove(_ps200);
        // The error flag is raised while the pass still runs; the NaN reading is stored when the pass ends.
        Assert.True(SpinWait.SpinUntil(() => sensor1.HasCommunicationError && double.IsNaN(sensor1.LatestPressure.Value), 5000));
        // The condition is already true; CollectUntil is used here for its stop-and-wait, since
        // collection has been running since the StartCollection above.
        CollectUntil(() => true);
        Assert.False(_collection.IsCollectingData);
        Assert.True(_collecting.First());
        Assert.True(_viewUpdates > 0);
        // Sensor 1's processed data holds real readings from before the removal and NaN from after
        // it.
        Assert.Contains(_collection.GetProcessedData("Sensor 1"), x => !double.IsNaN(x.Data));
        Assert.Contains(_collection.GetProcessedData("Sensor 1"), x => double.IsNaN(x.Data));
    }

    [Fact]
    public async Task Collection_HonoursTheLoopDelay()
    {
        await ScanAsync();
        var sensor1 = _deviceManager.AllPressureSensors["Sensor 1"];
        sensor1.IsActive = true;
        // With a 150 ms delay, the period between passes falls between 140 and 1000 ms.
        _collection.DataCollectionLoopDelay = TimeSpan.FromMilliseconds(150);
        CollectUntil(() => sensor1.SamplePeriod > TimeSpan.Zero);
        Assert.InRange(sensor1.SamplePeriod.TotalMilliseconds, 140, 1000);
        _collection.DataCollectionLoopDelay = TimeSpan.FromMilliseconds(-5);
        // A negative delay is clamped to zero.
        Assert.Equal(TimeSpan.Zero, _collection.DataCollectionLoopDelay);

        // The sensors change under a pass, as in a rescan: the pass ends, and collection can start again.
        _collection.StartCollection();
        Assert.True(SpinWait.SpinUntil(() =>
        {
            // Adding and then removing an entry on each spin leaves the sensor set unchanged
            // between spins but alters it while a pass reads it.
            _deviceManager.AllPressureSensors["Sensor 3"] = sensor1;
            _deviceManager.AllPressureSensors.Remove("Sensor 3");
            return !_collection.IsCollectingData;
        }, 5000));
        _collection.StartCollection();
        Assert.True(_collection.IsCollectingData);
    }

    [Fact]
    public async Task TraceFile_RecordsEachPassInTheChosenUnits()
    {
        await ScanAsync();
        _deviceManager.AllPressureSensors["Sensor 2"].IsActive = true;
        _settings.SavingToFile = true;
        _settings.TraceDataFolder = Path.GetTempPath();
        _settings.TraceFileName = FileWriterHelpers.GenerateTraceFileName();
        _traceFileWriter.PressureUnits = PressureUnits.bar;
        var path = _settings.GetFullFilePath();
        Assert.True(_traceFileWriter.StartFileTrace(path, [.. _deviceManager.AllPressureSensors.Keys]).Success);
        // Waits until the writer reports data; the short sleep comes before the file is read back.
        CollectUntil(() => _traceFileWriter.TraceHasData);
        Thread.Sleep(100);

        var lines = File.ReadAllLines(path);
        File.Delete(path);
        // There are three header lines: start time, units, then a timestamp column followed by the
        // sensors in the order passed to StartFileTrace.
        Assert.StartsWith("#Trace start time: ", lines[0]);
        Assert.Equal("#Pressure units: bar", lines[1]);
        Assert.Equal("Timestamp (s),Sensor 1,Sensor 2", lines[2]);
        var row = lines[3].Split(',');
        Assert.Equal("NaN", row[1]);
        Assert.Equal(_ps145.Pressure / 1000, double.Parse(row[2]), 1);
        // A folder that does not exist makes StartFileTrace fail.
        Assert.True(_traceFileWriter.StartFileTrace("/nonexistent/folder/trace.csv", ["Sensor 1"]).Failure);

        // A pass without a value for one sensor leaves its field empty.
        Assert.True(_traceFileWriter.StartFileTrace(path, ["Sensor 1", "Sensor 2"]).Success);
        // Writes one row directly at 1 s with a value for Sensor 2 only; 2 bar is written as 2
        // because the writer's units are bar.
        await _traceFileWriter.SaveSamplesToTraceFileAsync(TimeSpan.FromSeconds(1), new() { ["Sensor 2"] = new Pressure(2, PressureUnits.bar) });
        row = File.ReadAllLines(path)[3].Split(',');
        File.Delete(path);
        Assert.Equal("", row[1]);
        Assert.Equal(2, double.Parse(row[2]));
    }

    [Fact]
    public async Task AddressChange_MovesEachSensorAndARescanFindsIt()
    {
        await ScanAsync();
        // After both sensors change address, the manager is cleared and rescanned; the rescan
        // finds the PS200 at 0x50 still named Sensor 1 and the PS145 at 0x51 as Sensor 2.
        Assert.True(_deviceManager.AllPressureSensors["Sensor 1"].SetNewI2CAddress(0x50).Success);
        Assert.True(_deviceManager.AllPressureSensors["Sensor 2"].SetNewI2CAddress(0x51).Success);
        _deviceManager.Clear();
        await ScanAsync();
        Assert.Equal(0x50, _deviceManager.AllPressureSensors["Sensor 1"].I2CAddress.Address);
        Assert.IsType<PS200PressureSensor>(_deviceManager.AllPressureSensors["Sensor 1"].PressureSensor);
        Assert.Equal(0x51, _deviceManager.AllPressureSensors["Sensor 2"].I2CAddress.Address);

        // A tracked mock sensor cannot change address; the attempt fails and posts the only
        // notification of this test, naming an incorrect device type.
        var mock = new TrackedPressureSensor(_messenger, new MockPressureSensor("Mock", new CALBEDORDongle("/tmp/none"), 5, 0), 5, "/tmp/none");
        Assert.False(mock.CanAddressChange());
        Assert.True(mock.SetNewI2CAddress(6).Failure);
        Assert.Contains("incorrect device type", _notifications.Single().UserMessage);
        // 130 is refused for the PS145, and this time the notification has Error severity.
        Assert.True(_deviceManager.AllPressureSensors["Sensor 2"].SetNewI2CAddress(130).Failure);
        Assert.Equal(UserMessageSeverity.Error, _notifications.Last().MessageSeverity);
    }

    [Fact]
    public void SensorDataCollection_AveragesTheLastSamplesSkippingNaN()
    {
        var start = DateTime.Now;
        // Averaging window of 2: 10 gives 10, 10 and 20 give 15, the NaN sample gives NaN, and 30
        // after the NaN gives 30 because NaN is skipped within the window.
        var data = new SensorDataCollection(2);
        double[] values = [10, 20, double.NaN, 30];
        for (var i = 0; i < values.Length; i++)
        {
            data.AddSample(new PressureSample(new Pressure(values[i], PressureUnits.PSI), start.AddSeconds(i)), TimeSpan.FromSeconds(10));
        }
        Assert.Equal([10, 15, double.NaN, 30], data.ProcessedSamples.Select(x => x.Data));

        // At 12 s with a 10 s span, the samples at 0 and 1 s drop, leaving 2, 3 and 12 s: three
        // raw samples and three processed ones.
        data.AddSample(new PressureSample(new Pressure(40, PressureUnits.PSI), start.AddSeconds(12)), TimeSpan.FromSeconds(10));
        Assert.Equal(3, data.Count());
        Assert.Equal(3, data.ProcessedSamples.Count());
        data.Clear();
        Assert.Empty(data.ProcessedSamples);
    }

    [Fact]
    public void SampleRateTracker_MeasuresCommunicationAndPeriod()
    {
        var tracker = new SampleRateTracker();
        var start = DateTime.Now;
        // CommunicationTime is the first argument minus the second (5 ms); the first update has no
        // earlier one, so SamplePeriod stays zero.
        tracker.Update(start.AddMilliseconds(5), start);
        Assert.Equal(TimeSpan.FromMilliseconds(5), tracker.CommunicationTime);
        Assert.Equal(TimeSpan.Zero, tracker.SamplePeriod);
        // Both times are 20 ms after those of the first update, giving a SamplePeriod of 20 ms.
        tracker.Update(start.AddMilliseconds(25), start.AddMilliseconds(20));
        Assert.Equal(TimeSpan.FromMilliseconds(20), tracker.SamplePeriod);
    }

    [Fact]
    public void PortRegistry_AcceptsOnlyTheOneMillisecondLatency()
    {
        // Only a 1 ms latency passes; 16 ms fails with a message naming it, and a null latency or
        // a blank port name throws in the constructor.
        Assert.True(SerialPortLatencyUtility.CheckLatency(new SerialPortRegistry("COM3", 1, false)).Success);
        var wrong = SerialPortLatencyUtility.CheckLatency(new SerialPortRegistry("COM4", 16, false));
        Assert.Contains("incorrect latency of 16ms", wrong.Exception!.Message);
        Assert.Throws<ArgumentException>(() => new SerialPortRegistry("COM5", null, false));
        Assert.Throws<ArgumentException>(() => new SerialPortRegistry(" ", 1, false));
        // The generated name is SampleSensorData_, eight digits, an underscore, six digits and
        // .csv.
        Assert.Matches(@"^SampleSensorData_\d{8}_\d{6}\.csv$", FileWriterHelpers.GenerateTraceFileName());
    }
}
