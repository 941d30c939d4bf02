/*
 * Keeps raw pressure samples and, for each added sample, a moving-average sample in a second
 * collection. AddSample stores the raw sample through the base class first, then ProcessSample
 * averages the newest FilterSampleSize non-NaN raw values in PressureUnits. The average is stamped
 * with the new sample's time. Clear and the span-setting overload apply to both collections so
 * that they stay in step.
 */
using ObveZa.UnitModels.DataSampleModels;
using ObveZa.UnitModels.PressureModels;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PressureSensorViewer.Core.Models.DataCollection
{
    public class SensorDataCollection : DataSampleCollection<PressureSample>
    {
        /// <summary>
        /// Fixed when the object is built, so all averages use the same units.
        /// </summary>
        public PressureUnits PressureUnits { get; } = ApplicationSettings.DefaultPressureUnits;
        public int FilterSampleSize { get; set; }

        public IEnumerable<PressureSample> ProcessedSamples => _processedSamples;

        private readonly DataSampleCollection<PressureSample> _processedSamples= new DataSampleCollection<PressureSample>();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public SensorDataCollection(int filterSampleSize)
        {
            FilterSampleSize = filterSampleSize;
        }

        public override void Clear()
        {
            base.Clear();
            _processedSamples.Clear();
        }

        private void ProcessSample(PressureSample pressureSample)
        {
            var time = pressureSample.Timestamp;

            // With no raw samples stored, the sample is copied through without averaging.
            if (_samples.Count == 0)
            {
                _processedSamples.AddSample(pressureSample);
                return;
            }

            try
            {
                double value;

                // A NaN reading passes through as NaN, so gaps stay visible in the processed data.
                if (double.IsNaN(pressureSample.Data))
                {
                    value = pressureSample.Data;
                }
                else if (_samples.Count < FilterSampleSize)
                {
                    // The window already includes the new sample, because the base add runs first.
                    // For example, with raw values 10, 20 and 30 and FilterSampleSize 5, the
                    // result is 20.
                    value = _samples.Values.Where(v => !double.IsNaN(v.Data)).Average(x => x.Pressure.GetValueForUnits(PressureUnits));
                }
                else
                {
                    // The window holds the last FilterSampleSize samples; with 8 stored and a size
                    // of 5, it skips 3. NaN entries in the window are dropped, so fewer values may
                    // be averaged. A size of 0 leaves the window empty, and Average then throws.
                    value = _samples.Values.Skip(_samples.Count - FilterSampleSize).Where(v => !double.IsNaN(v.Data)).Select(x => x.Pressure.GetValueForUnits(PressureUnits)).Average();
                }

                var averagedSample = new PressureSample(new Pressure(value,PressureUnits),time);
                
                _processedSamples.AddSample(averagedSample);
            }
            catch(Exception ex)
            {
                // The exception is logged and not rethrown, so no processed sample is added for
                // this timestamp.
                _logger.Error(ex);
            }
        }

        public override void AddSample(PressureSample sample)
        {
            base.AddSample(sample);
            ProcessSample(sample);
        }

        public void AddSample(PressureSample sample, TimeSpan maxSampleSpan)
        {
            // The span is set on both collections together, and only when it changes.
            if(MaxSampleSpan != maxSampleSpan)
            {
                MaxSampleSpan = maxSampleSpan;
                _processedSamples.MaxSampleSpan = maxSampleSpan;
            }
            AddSample(sample);
        }


    }

}
