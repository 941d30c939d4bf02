/*
 * Drives the main window. It owns an OxyPlot pressure chart shown through a Windows Forms host,
 * the list of per-sensor view models, the user notifications and the hardware refresh command.
 * Most behaviour is started by the messages registered in the constructor. Hardware update
 * messages rebuild the sensor list, sensor activation messages create or toggle plot series, and
 * data collection messages start or stop a loop that redraws the chart every 60 ms from the
 * collected data. Chart series are matched to the plot helper's series info by index, so the two
 * numberings must stay aligned.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.UserMessages;
using PressureSensorViewer.Core.Services;
using PressureSensorViewer.DesktopApp.Helpers;
using PressureSensorViewer.DesktopApp.Messages;
using PressureSensorViewer.DesktopApp.ViewModels.ControlTabs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace PressureSensorViewer.DesktopApp.ViewModels
{
    public class MainViewModel : MvxViewModel
    {
        /// <summary>
        /// Interval between chart redraws while collecting; 60 ms gives roughly 16 redraws a
        /// second. Each redraw rebuilds every series from the full processed data, not just the new
        /// samples.
        /// </summary>
        private static readonly TimeSpan PlotUpdatePeriod = TimeSpan.FromMilliseconds(60);
        private static readonly TimeSpan StartupDelay = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// True while the redraw loop runs. It is the loop's stop flag, it stops a second loop from
        /// starting, and it disables the refresh command.
        /// </summary>
        private bool _isPlotting;
        private PlotModel _pressurePlotModel;
        private WindowsFormsHost? _plotContainer;

        private readonly ApplicationMessengerService _messenger;
        private readonly ApplicationSettings _applicationSettings;
        private readonly DeviceManager _deviceManager;
        private readonly DataCollectionService _dataCollectionService;
        private readonly PlotHelperService _plotHelperService;
        private readonly TraceFileWriter _traceFileWriter;

        public ObservableCollection<UserNotificationViewModel> UserMessages { get; } = new ObservableCollection<UserNotificationViewModel>();
        public ObservableCollection<PressureSensorControlViewModel> SensorSelectionViewModels { get; set; } = new ObservableCollection<PressureSensorControlViewModel>();

        /// <summary>
        /// Sensor view models saved when a hardware update starts, so UpdateSensorViewModels can
        /// restore each sensor's active state by name once the new sensor list arrives.
        /// </summary>
        private List<PressureSensorControlViewModel> _cachedSensorsViewModels = new List<PressureSensorControlViewModel>();

        public bool HasPressureSensors
        {
            get { return SensorSelectionViewModels.Any(); }
        }

        public Visibility ShowPressureSensorList
        {
            get
            {
                // Hidden rather than Collapsed keeps the list's layout space while it is empty.
                return HasPressureSensors ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility ShowPressureSensorMessage
        {
            get
            {
                return HasPressureSensors ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public bool IsHardwareUpdating
        {
            get
            {
                // Reads straight through to the device manager; the hardware message handlers
                // raise the NoDevicesMessage change themselves so the view rereads this.
                return _deviceManager.IsHardwareUpdating;
            }
        }

        public string NoDevicesMessage
        {
            get
            {
                return IsHardwareUpdating ? "Updating hardware..." : "No devices found.";
            }
        }

        public WindowsFormsHost? PlotContainer
        {
            get => _plotContainer;
            set
            {
                if (_plotContainer != value)
                {
                    _plotContainer = value;
                    RaisePropertyChanged();
                }
            }
        }

        public PlotControlViewModel PlotControlViewModel { get; }
        public TraceFileSettingsViewModel TraceFileSettingsViewModel { get; }
        public SetI2CAddressViewModel SetI2CAddressViewModel { get; }

        public IMvxCommand RefreshHardwareCommand { get; private set; }

        /// <summary>
        /// Current y axis, replaced whenever the plotting units change. This first instance is
        /// never added to the plot model; it only gives UpdatePlottingUnits something to remove on
        /// its first call.
        /// </summary>
        LinearAxis _yAxis = new LinearAxis();

        public MainViewModel(
            ApplicationMessengerService messenger,
            ApplicationSettings applicationSettings,
            DeviceManager deviceManager,
            TraceFileWriter traceFileWriter,
            DataCollectionService dataCollectionService,
            PlotHelperService plotHelperService
        )
        {
            _messenger = messenger;
            _applicationSettings = applicationSettings;
            _deviceManager = deviceManager;
            _traceFileWriter = traceFileWriter;
            _dataCollectionService = dataCollectionService;
            _plotHelperService = plotHelperService;

            PlotControlViewModel = new PlotControlViewModel(_messenger, _applicationSettings, _deviceManager, _traceFileWriter, _dataCollectionService);
            TraceFileSettingsViewModel = new TraceFileSettingsViewModel(_messenger, _applicationSettings, _traceFileWriter);
            SetI2CAddressViewModel = new SetI2CAddressViewModel(_messenger, _deviceManager, _dataCollectionService);

            // Must run before any handler is registered, since handlers such as
            // UpdatePlottingUnits and SetAxisGridLines use _pressurePlotModel.
            SetupPlots();

            // UpdateCommandCanExecutes is called after each state change that CanRefreshHardware
            // reads.
            RefreshHardwareCommand = new MvxCommand(OnRefreshHardware, CanRefreshHardware);

            // Some of these messages come from view models in this document:
            // PressureSensorControlViewModel sends UpdateSensorActiveMessage and
            // UserNotificationViewModel sends DismissNotificationMessage.
            _messenger.Register<UpdateSensorActiveMessage>(this, UpdateActiveSensors);
            _messenger.Register<DataCollectingMessage>(this, OnDataCollectingMessage);
            _messenger.Register<UpdatingHardwareMessage>(this, m => OnUpdatingHardwareMessage());
            _messenger.Register<HardwareUpdatedMessage>(this, m => OnHardwareUpdatedMessage());
            _messenger.Register<UserNotificationMessage>(this, NotifyUser);
            _messenger.Register<DismissNotificationMessage>(this, DismissNotification);
            _messenger.Register<PlottingUnitsChangedMessage>(this, m => UpdatePlottingUnits());
            _messenger.Register<SetAxisGridLinesMessage>(this, SetAxisGridLines);
        }

        /// <summary>
        /// Builds a white plot model with the shared x axis, wraps it in a Windows Forms PlotView
        /// inside a WindowsFormsHost that the view binds through PlotContainer, then lets
        /// UpdatePlottingUnits add the y axis for the current units. No series exist yet, so that
        /// first redraw draws an empty chart.
        /// </summary>
        [MemberNotNull(nameof(_pressurePlotModel))]
        private void SetupPlots()
        {
            _pressurePlotModel = new PlotModel
            {
                Title = "Pressure Plot",
                Background = OxyColors.White
            };
            // The x axis is added once and this class never removes it; only the y axis is
            // swapped.
            _pressurePlotModel.Axes.Add(PlottingHelpers.PressureXAxis);
            var plotView = new OxyPlot.WindowsForms.PlotView { Model = _pressurePlotModel };
            var plotContainer = new WindowsFormsHost { Child = plotView };
            PlotContainer = plotContainer;
            UpdatePlottingUnits();
        }

        /// <summary>
        /// Pauses briefly, then starts the hardware load without awaiting it. StartupComplete is
        /// set afterwards and the refresh command is re-evaluated, so the command can enable once
        /// no update is running.
        /// </summary>
        public async Task StartupAsync()
        {
            await Task.Delay(StartupDelay);
            OnRefreshHardware();
            _applicationSettings.StartupComplete = true;
            UpdateCommandCanExecutes();
        }

        /// <summary>
        /// Started without awaiting from OnDataCollectingMessage. A second start while running
        /// returns at once because _isPlotting is already true. Clearing _isPlotting ends the loop
        /// after its current wait, and the final CanExecute update lets the refresh command enable
        /// again.
        /// </summary>
        private async Task UpdatePlotOnLoopAsync()
        {
            if (_isPlotting)
            {
                return;
            }
            _isPlotting = true;
            while (_isPlotting)
            {
                UpdatePressurePlotPoints();
                await Task.Delay(PlotUpdatePeriod);
            }
            UpdateCommandCanExecutes();
        }

        /// <summary>
        /// Empties every line series; series of other types are left alone.
        /// </summary>
        private void ClearPlotData()
        {
            for (int pointSeriesNumber = 0; pointSeriesNumber < _pressurePlotModel.Series.Count; pointSeriesNumber++)
            {
                var pointSeries = _pressurePlotModel.Series[pointSeriesNumber];
                if (pointSeries is LineSeries lineSeries)
                {
                    lineSeries.Points.Clear();
                }
            }
        }

        /// <summary>
        /// Full rebuild: the chart series at index i is filled from the plot helper's series info
        /// numbered i. Series with no info, or with disabled info, stay empty, which is how
        /// deactivated sensors disappear from the chart. The plot is invalidated at the end so it
        /// redraws.
        /// </summary>
        private void UpdatePressurePlotPoints()
        {
            ClearPlotData();
            for (int pointSeriesNumber = 0; pointSeriesNumber < _pressurePlotModel.Series.Count; pointSeriesNumber++)
            {
                var pointSeries = _pressurePlotModel.Series[pointSeriesNumber];
                if (pointSeries is LineSeries lineSeries)
                {
                    _plotHelperService.SeriesInfoBySeriesNumber.TryGetValue(pointSeriesNumber, out Core.Models.Plotting.SeriesInfo? seriesInfo);
                    if (seriesInfo is not null)
                    {
                        PopulatePressureSeries(seriesInfo, lineSeries);
                    }
                }
            }
            RefreshPressurePlot();
        }

        /// <summary>
        /// Samples are looked up by series name. x is seconds since collection start, so a sample
        /// taken 2.5 s after CollectionStartTime plots at x = 2.5. y is the pressure converted to
        /// the current plotting units, so a units change only needs a rebuild.
        /// </summary>
        private void PopulatePressureSeries(Core.Models.Plotting.SeriesInfo seriesInfo, LineSeries lineSeries)
        {
            if (!seriesInfo.Enabled)
            {
                return;
            }
            string pressureSeriesName = seriesInfo.SeriesName;
            var processedData = _dataCollectionService.GetProcessedData(pressureSeriesName);
            if (!processedData.Any())
            {
                return;
            }
            foreach (var pressureSample in processedData)
            {
                double xValue = (pressureSample.Timestamp - _dataCollectionService.CollectionStartTime).TotalSeconds;
                double yValue = pressureSample.Pressure.GetValueForUnits(_applicationSettings.PlottingPressureUnits);
                lineSeries.Points.Add(new DataPoint(xValue, yValue));
            }
        }

        /// <summary>
        /// Swaps in a y axis built for the new units, then rebuilds all points, because stored
        /// samples are converted only at plotting time.
        /// </summary>
        private void UpdatePlottingUnits()
        {
            _pressurePlotModel.Axes.Remove(_yAxis);
            _yAxis = PlottingHelpers.BuildPressureYAxis(_applicationSettings.PlottingPressureUnits);
            _pressurePlotModel.Axes.Add(_yAxis);

            UpdatePressurePlotPoints();
        }

        private void RefreshPressurePlot()
        {
            // Passing true makes OxyPlot re-read the series data, which the rebuilt points need.
            _pressurePlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Appends a line series and registers it with the plot helper under the next index,
        /// Series.Count, so with three existing series the new one is number 3 in both places. The
        /// helper picks the trace colour, which is copied channel by channel into an OxyColor.
        /// </summary>
        private void CreateNewPlotSeries(string sensorName)
        {
            int seriesIndex = _pressurePlotModel.Series.Count;

            var color = _plotHelperService.CreateNewPlotSeries(seriesIndex, sensorName).TraceColor;
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;

            var newSeries = new LineSeries
            {
                LineStyle = OxyPlot.LineStyle.Solid,
                Color = OxyColor.FromRgb(r, g, b),
            };

            _pressurePlotModel.Series.Add(newSeries);
        }

        /// <summary>
        /// Applies the gridline styles to the first axis at the message's position and ignores the
        /// message if no axis sits there. The rebuild then redraws the chart with the new styles.
        /// </summary>
        private void SetAxisGridLines(SetAxisGridLinesMessage gridLineMessage)
        {
            AxisPosition axisLocation = gridLineMessage.AxisPosition;
            Axis? axis = _pressurePlotModel.Axes.Where(x => x.Position == axisLocation).FirstOrDefault();
            if (axis is null)
            {
                return;
            }
            axis.MajorGridlineStyle = gridLineMessage.GridLineOption.MajorGridLineStyle;
            axis.MinorGridlineStyle = gridLineMessage.GridLineOption.MinorGridLineStyle;
            UpdatePressurePlotPoints();
        }

        /// <summary>
        /// Runs after a hardware update and expects OnUpdatingHardwareMessage to have moved the
        /// previous view models into _cachedSensorsViewModels and emptied the visible list. A
        /// sensor that was active keeps that state if it reappears under the same name. A view
        /// model created active sends its own activation message, which UpdateActiveSensors
        /// handles.
        /// </summary>
        private void UpdateSensorViewModels()
        {
            UpdateCommandCanExecutes();
            var activeSensorNames = _cachedSensorsViewModels
                .Where(vm => vm.IsActive)
                .Select(vm => vm.SensorName)
                .ToList();
            // The cache is emptied once the active names are taken, so it does not carry over to
            // the next update.
            _cachedSensorsViewModels.Clear();
            foreach (var sensorKvp in _deviceManager.AllPressureSensors)
            {
                string sensorName = sensorKvp.Key;
                var pressureSensor = sensorKvp.Value;
                bool isActiveSensor = activeSensorNames.Contains(sensorKvp.Key);
                var viewModel = new PressureSensorControlViewModel(_messenger, _applicationSettings, _plotHelperService, sensorName, pressureSensor, isActiveSensor);
                SensorSelectionViewModels.Add(viewModel);
            }
            UpdateSensorVisibility();
            UpdateCommandCanExecutes();
        }

        private void OnRefreshHardware()
        {
            // The returned task is not awaited, so the command returns at once.
            _deviceManager.LoadHardwareAsync();
        }

        private bool CanRefreshHardware()
        {
            // Disabled until StartupAsync has run, while hardware is updating and while the plot
            // loop runs.
            return _applicationSettings.StartupComplete && !IsHardwareUpdating && !_isPlotting;
        }

        /// <summary>
        /// Deactivation only disables the sensor's series, keeping its line and colour. Activation
        /// creates a series the first time the name has no series info, then enables it, so
        /// re-activating a sensor reuses its first series and colour.
        /// </summary>
        private void UpdateActiveSensors(UpdateSensorActiveMessage message)
        {
            string sensorName = message.SensorName;
            if (!message.IsActive)
            {
                _plotHelperService.DisableSensorSeries(sensorName);
            }
            else
            {
                _plotHelperService.SeriesInfoBySeriesName.TryGetValue(sensorName, out Core.Models.Plotting.SeriesInfo? seriesInfo);
                if (seriesInfo is null)
                {
                    CreateNewPlotSeries(sensorName);
                }
                _plotHelperService.EnableSensorSeries(sensorName);
            }
            UpdateCommandCanExecutes();
        }

        /// <summary>
        /// Starting launches the loop without awaiting it; stopping only clears the flag the loop
        /// checks.
        /// </summary>
        private void OnDataCollectingMessage(DataCollectingMessage message)
        {
            if (message.CollectData)
            {
                _ = UpdatePlotOnLoopAsync();
            }
            else
            {
                _isPlotting = false;
            }
            UpdateCommandCanExecutes();
        }

        /// <summary>
        /// When a hardware update starts, system hardware notifications are removed and the current
        /// sensor view models are saved for UpdateSensorViewModels. The list is then emptied, so
        /// the view shows the "Updating hardware..." text instead.
        /// </summary>
        private void OnUpdatingHardwareMessage()
        {
            RaisePropertyChanged(nameof(NoDevicesMessage));
            var systemMessages = UserMessages.Where(x => x.MessageType.SystemHardwareMessage).ToList();
            foreach (var message in systemMessages)
            {
                UserMessages.Remove(message);
            }
            _cachedSensorsViewModels = SensorSelectionViewModels.ToList();
            SensorSelectionViewModels.Clear();
            UpdateSensorVisibility();
        }

        private void OnHardwareUpdatedMessage()
        {
            RaisePropertyChanged(nameof(NoDevicesMessage));
            UpdateSensorViewModels();
        }

        private void UpdateCommandCanExecutes()
        {
            RefreshHardwareCommand.RaiseCanExecuteChanged();
        }

        private void UpdateSensorVisibility()
        {
            RaisePropertyChanged(nameof(ShowPressureSensorList));
            RaisePropertyChanged(nameof(ShowPressureSensorMessage));
        }

        /// <summary>
        /// A null messageType falls back to UserMessageType.Default.
        /// </summary>
        private void NotifyUser(
            string userMessage,
            UserMessageSeverity severity,
            UserMessageType? messageType = null)
        {
            var notificationType = messageType ?? UserMessageType.Default;
            var notification = new UserNotificationViewModel(_messenger, userMessage, severity, notificationType);
            UserMessages.Add(notification);
        }

        private void NotifyUser(UserNotificationMessage message)
        {
            NotifyUser(message.UserMessage, message.MessageSeverity, message.MessageType);
        }

        /// <summary>
        /// Removes the exact instance a UserNotificationViewModel sent about itself; an instance
        /// not in the list leaves it unchanged.
        /// </summary>
        private void DismissNotification(DismissNotificationMessage message)
        {
            UserMessages.Remove(message.UserNotification);
        }
    }
}
