/*
 * Backs one entry in the sensor list. It shows a sensor's name, serial number, port, I2C address,
 * sample period, latest pressure and plot line colour, and lets the user switch the sensor active
 * or expand its details. Setting IsActive writes through to the tracked sensor and sends
 * UpdateSensorActiveMessage so the main view model can create or toggle the plot series, then
 * refreshes the colour and the readings. Readings are pulled from the tracked sensor only when
 * IsActive changes or an UpdateSensorViewMessage arrives. The expander state drives three
 * visibility properties and the header text, which are raised together.
 */
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.PressureSensorData;
using PressureSensorViewer.Core.Models.Plotting;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using PressureSensorViewer.Core.Services;
using System.Windows;
using System.Windows.Media;
using System;
using PressureSensorViewer.Core.Models.UserMessages;
using ObveZa.UnitModels.PressureModels;

namespace PressureSensorViewer.DesktopApp.ViewModels
{
    public class PressureSensorControlViewModel : MvxViewModel
    {
        /// <summary>
        /// Hidden keeps the colour swatch's space when no colour is shown. The quick info and
        /// details panels use Collapsed instead and take no space when hidden.
        /// </summary>
        private static readonly Visibility HideLineColor = Visibility.Hidden;
        private static readonly Visibility ShowLineColor = Visibility.Visible;

        private static readonly Visibility HideDefaultInfo = Visibility.Collapsed;
        private static readonly Visibility ShowDefaultInfo = Visibility.Visible;

        private bool _isActive;
        private Brush? _lineColor;

        private bool _sensorDetailsExpanded;

        private readonly ApplicationMessengerService _messenger;
        private readonly ApplicationSettings _applicationSettings;
        private readonly PlotHelperService _plotHelperService;

        public TrackedPressureSensor PressureSensor { get; }

        private string _sensorName = string.Empty;
        public string SensorName
        {
            get
            {
                return _sensorName;
            }
            set
            {
                if (_sensorName != value)
                {
                    _sensorName = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string SerialNumber
        {
            get { return PressureSensor.SerialNumber; }
        }

        public string PortName
        {
            get
            {
                return PressureSensor.PortName;
            }
        }

        /// <summary>
        /// Setting the same value again does nothing; a real change runs
        /// OnUpdatePressureSensorActive before raising the property.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnUpdatePressureSensorActive(_isActive);
                    RaisePropertyChanged();
                }
            }
        }

        public Brush? LineColor
        {
            get { return _lineColor; }
            set
            {
                // LineColorVisibility depends on the colour, so it is raised as well.
                if (_lineColor != value)
                {
                    _lineColor = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(LineColorVisibility));
                }
            }
        }

        public bool HasCommunicationError
        {
            get
            {
                // An inactive sensor never reports an error, even if the tracked sensor still has
                // one flagged.
                return IsActive && PressureSensor.HasCommunicationError;
            }
        }

        private string _sampleRateDisplay = string.Empty;
        public string SampleRateDisplay
        {
            get { return _sampleRateDisplay; }
            set
            {
                if (_sampleRateDisplay != value)
                {
                    _sampleRateDisplay = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _latestPressureDisplay = string.Empty;
        public string LatestPressureDisplay
        {
            get { return _latestPressureDisplay; }
            set
            {
                if (_latestPressureDisplay != value)
                {
                    _latestPressureDisplay = value;
                    RaisePropertyChanged();
                }
            }
        }

        // Details view

        public bool SensorDetailsExpanded
        {
            get { return _sensorDetailsExpanded; }
            set
            {
                if (_sensorDetailsExpanded != value)
                {
                    _sensorDetailsExpanded = value;
                    // Every property derived from the expander state is raised here, so the view
                    // updates them together.
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(QuickInfoVisibility));
                    RaisePropertyChanged(nameof(SensorDetailsVisibility));
                    RaisePropertyChanged(nameof(ExpanderHeader));
                    RaisePropertyChanged(nameof(LineColorVisibility));
                }
            }
        }

        public string I2CAddressDisplay
        {
            get
            {
                return $"{PressureSensor.I2CAddress}";
            }
        }

        public Visibility LineColorVisibility
        {
            get
            {
                // The swatch shows only when a colour exists and the details are collapsed.
                return (LineColor is not null && !SensorDetailsExpanded) ? ShowLineColor : HideLineColor;
            }
        }

        public Visibility QuickInfoVisibility
        {
            get
            {
                return !SensorDetailsExpanded ? ShowDefaultInfo : HideDefaultInfo;
            }
        }

        public Visibility SensorDetailsVisibility
        {
            get
            {
                // Exact complement of QuickInfoVisibility, so only one of the two panels is
                // visible at a time.
                return !SensorDetailsExpanded ? HideDefaultInfo : ShowDefaultInfo;
            }
        }

        public string ExpanderHeader
        {
            get
            {
                // The header text appears only while the details are expanded.
                return SensorDetailsExpanded ? "Details" : string.Empty;
            }
        }

        public IMvxCommand ToggleSensorDetailsCommand { get; }
        // END details

        public PressureSensorControlViewModel(
            ApplicationMessengerService messenger,
            ApplicationSettings applicationSettings,
            PlotHelperService plotHelperService,
            string sensorName,
            TrackedPressureSensor pressureSensor,
            bool isActive
            )
        {
            _messenger = messenger;
            _applicationSettings = applicationSettings;
            _plotHelperService = plotHelperService;
            // SensorName and PressureSensor are set before IsActive because the IsActive setter
            // sends the name in its message and writes to PressureSensor. The field starts false,
            // so only isActive = true triggers those side effects here.
            SensorName = sensorName;
            PressureSensor = pressureSensor;
            IsActive = isActive;

            // Every sensor entry registers, so one UpdateSensorViewMessage refreshes the readings
            // of all of them.
            _messenger.Register<UpdateSensorViewMessage>(this, m => OnUpdateSensorViewMessage());

            ToggleSensorDetailsCommand = new MvxCommand(OnToggleSensorDetails);

            // Sets the swatch from any existing series info; for an inactive sensor it stays null.
            UpdateLineColor();
        }

        private void OnToggleSensorDetails()
        {
            SensorDetailsExpanded = !SensorDetailsExpanded;
        }

        /// <summary>
        /// The message is sent before UpdateLineColor so that MainViewModel.UpdateActiveSensors can
        /// create the series info the colour lookup reads. Without that series info the colour
        /// stays null.
        /// </summary>
        public void OnUpdatePressureSensorActive(bool isActive)
        {
            PressureSensor.IsActive = isActive;
            _messenger.Send(new UpdateSensorActiveMessage(SensorName, isActive));
            UpdateLineColor();
            UpdateDataProperties();
        }

        private void UpdateDataProperties()
        {
            UpdateSampleRate();
            UpdatePressureDisplay();
            RaisePropertyChanged(nameof(HasCommunicationError));
        }

        /// <summary>
        /// Shows the sample period in milliseconds rounded to two places, so 12.3456 ms shows as
        /// "12.35 ms". The text is empty while inactive.
        /// </summary>
        private void UpdateSampleRate()
        {
            if (!IsActive)
            {
                SampleRateDisplay = string.Empty;
                return;
            }
            var sampleRateDouble = Math.Round(PressureSensor.SamplePeriod.TotalMilliseconds, 2);
            SampleRateDisplay = $"{sampleRateDouble} ms";
        }

        /// <summary>
        /// Checks in order: an inactive sensor gives empty text, a communication error gives a
        /// fixed message, and otherwise the latest pressure is shown in the current plotting units
        /// to three decimal places.
        /// </summary>
        private void UpdatePressureDisplay()
        {
            if (!IsActive)
            {
                LatestPressureDisplay = string.Empty;
                return;
            }
            if (HasCommunicationError)
            {
                LatestPressureDisplay = $"Communication error";
                return;
            }
            Pressure latestPressure = PressureSensor.LatestPressure;
            PressureUnits displayUnits = _applicationSettings.PlottingPressureUnits;
            LatestPressureDisplay = latestPressure.ToString(displayUnits, decimalPlaces: 3);
        }

        /// <summary>
        /// Turns the plot helper's trace colour for this sensor into a WPF brush, so the swatch
        /// matches the chart line. The brush is null while inactive or when no series exists for
        /// the name.
        /// </summary>
        public void UpdateLineColor()
        {
            if (!IsActive)
            {
                LineColor = null;
                return;
            }
            _plotHelperService.SeriesInfoBySeriesName.TryGetValue(SensorName, out SeriesInfo? seriesInfo);
            if (seriesInfo is null)
            {
                LineColor = null;
                return;
            }
            var color = seriesInfo.TraceColor;
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;
            Color lineColor = System.Windows.Media.Color.FromRgb(r, g, b);
            LineColor = new SolidColorBrush(lineColor);
        }

        private void OnUpdateSensorViewMessage()
        {
            UpdateDataProperties();
        }
    }
}
