/*
 * Plots one measurement of one device as a rolling chart line. Assigning Device subscribes the
 * matching poll handlers. Each poll frame then becomes a ChartPoint at the next X position, and
 * OnPointsUpdated announces the new point. FP devices feed two handlers: one plots poll frames,
 * the other queues measurement values with their start and end times in
 * MeasurementsAmountAndDuration. Other devices feed a single handler that plots DataFrame
 * readings. Caption, Parameter, LineColor and DeviceIdentifier are the serialized state; the live
 * Series and Device are not serialized, and DeviceIdentifier is kept to find the device again.
 */
using Cyvira.Infrastructure.Exceptions;
using System;
using System.Collections.Immutable;
using System.Linq;
using Cyvira.Devices;
using Cyvira.Devices.Common.Events;
using System.Runtime.Serialization;

namespace GalnoNex.Infrastructure.Interface.ViewItems
{
    [DataContract]
    public class ChartSeries
    {
        /// <summary>
        /// DataContract deserialization creates the object without running constructors or field
        /// initializers, which is why the Series and queue getters replace a null field with a new
        /// value.
        /// </summary>
        private Series _Series = new Series();
        /// <summary>
        /// Each entry is (value, startTime, endTime) from one FP measurement. The queue is
        /// immutable, so every enqueue swaps in a new instance, and a reader that took the queue
        /// earlier keeps an unchanged snapshot.
        /// </summary>
        private ImmutableQueue<Tuple<double, int, int>> _MeasurementsAmountAndDuration;
        private System.Drawing.Color _LineColor = System.Drawing.Color.Black;
        // How far along the X axis we are plotting
        private float CurrentX = 1;

        [DataMember]
        public string Caption { get; private set; }

        /// <summary>
        /// Raised synchronously inside the device handler that added the point, with that point as
        /// data.
        /// </summary>
        public event EventHandler<Cyvira.Devices.Common.Events.EventArgs<ChartPoint>> OnPointsUpdated;

        [IgnoreDataMember]
        public Series Series
        {
            get
            {
                if (_Series == null)
                    _Series = new Series();
                return _Series;
            }
            set { _Series = value; }
        }

        [DataMember]
        public MeasurementType Parameter { get; private set; }

        /// <summary>
        /// The colour is also pushed into the live Series so a change shows at once. During
        /// deserialization this setter goes through the Series getter, which creates the Series if
        /// it is still null.
        /// </summary>
        [DataMember]
        public System.Drawing.Color LineColor
        {
            get { return _LineColor; }
            set
            {
                _LineColor = value;
                if (Series != null)
                {
                    Series.Color = value;
                }
            }
        }

        /// <summary>
        /// When loaded from file, we can't reference the Device object directly. Instead we use the Unique ID to find it again.
        /// </summary>
        [DataMember]
        public string DeviceIdentifier { get; protected set; }

        /// <summary>
        /// Public field behind Device. It has no DataMember, so the DataContract serializer skips
        /// it, and writing it directly bypasses the event subscription done in the Device setter.
        /// </summary>
        public DeviceWrapper _Device;


        [IgnoreDataMember]
        public DeviceWrapper Device
        {
            get { return _Device; }
            set
            {
                // The wrapper assigned before, even the same one, stops feeding this series, so
                // each wrapper is subscribed once and only the current one plots here.
                if (_Device != null)
                {
                    // Removing a handler that was never added is a no-op, so all three are removed
                    // whether or not the old wrapper was FP.
                    _Device.FPPollCompleted -= DeviceFPPollCompleted;
                    _Device.OnPollCompleted -= DeviceOnPollCompleted;
                    if (_Device.InternalDevice != null)
                        _Device.InternalDevice.FPMeasurementCompleted -= DeviceFPMeasurementCompleted;
                }
                _Device = value;
                // A wrapper with no InternalDevice is stored but not subscribed, and
                // DeviceIdentifier keeps its old value. Otherwise DeviceIdentifier takes the
                // wrapper's WorkItemIdentifier: for example, identifier "A1" on COM port 3 gives
                // "A1@3".
                if (_Device?.InternalDevice != null)
                {
                    DeviceIdentifier = _Device.WorkItemIdentifier;
                    if (_Device.IsFP)
                    {
                        _Device.FPPollCompleted += DeviceFPPollCompleted;
                        _Device.InternalDevice.FPMeasurementCompleted += DeviceFPMeasurementCompleted;
                    }
                    else
                    {
                        _Device.OnPollCompleted += DeviceOnPollCompleted;
                    }
                }
            }
        }

        [IgnoreDataMember]
        public ImmutableQueue<Tuple<double, int, int>> MeasurementsAmountAndDuration
        {
            get
            {
                if (_MeasurementsAmountAndDuration == null)
                    _MeasurementsAmountAndDuration = ImmutableQueue<Tuple<double, int, int>>.Empty;
                return _MeasurementsAmountAndDuration;
            }
            // A null assignment becomes an empty queue, so readers never see null.
            set => _MeasurementsAmountAndDuration = value ?? ImmutableQueue<Tuple<double, int, int>>.Empty;
        }

        /// <summary>
        /// Picks the frame field that matches Parameter and queues it with the measurement's start
        /// and end times. Parameters with no FP field here, such as Total or SetPoint, return
        /// without queueing. It neither checks IsOnline nor plots.
        /// </summary>
        private void DeviceFPMeasurementCompleted(FPDataFrame frame, int startTime, int endTime)
        {
            double value = 0;
            if (Parameter == MeasurementType.AbsolutePressure)
            {
                value = frame.AbsolutePressure;
            }
            else if (Parameter == MeasurementType.GaugePressure)
            {
                value = frame.GaugePressure;
            }
            else if (Parameter == MeasurementType.BaroPressure)
            {
                value = frame.BaroPressure;
            }
            else if (Parameter == MeasurementType.Temperature)
            {
                value = frame.Temperature;
            }
            else if (Parameter == MeasurementType.VolumetricFlow)
            {
                value = frame.VolumetricFlow;
            }
            else if (Parameter == MeasurementType.MassFlow)
            {
                value = frame.MassFlow;
            }
            else if (Parameter == MeasurementType.RelativeHumidity)
            {
                value = frame.RelativeHumidity;
            }
            else
            {
                return;
            }
            MeasurementsAmountAndDuration = MeasurementsAmountAndDuration.Enqueue(Tuple.Create(value, startTime, endTime));
        }

        /// <summary>
        /// Rebuilds Caption from the device name, the parameter description and the unit for that
        /// parameter, then plots the matching frame field at CurrentX. CurrentX advances once per
        /// frame even when Parameter matches no branch, so such a series gains no points while its
        /// X position still moves. An offline device or an exception leaves CurrentX unchanged.
        /// </summary>
        private void DeviceFPPollCompleted(FPDataFrame frame)
        {
            try
            {
                if (Device == null || !Device.IsOnline) return;

                Caption = Device.Name + " " + Parameter.GetDescription() + " ";
                if (Parameter == MeasurementType.AbsolutePressure)
                {
                    Caption += " (" + Device.PressureUnits + ")";
                    UpdatePoints(CurrentX, frame.AbsolutePressure);
                }
                else if (Parameter == MeasurementType.GaugePressure)
                {
                    Caption += " (" + Device.PressureUnits + ")";
                    UpdatePoints(CurrentX, frame.GaugePressure);
                }
                else if (Parameter == MeasurementType.BaroPressure)
                {
                    Caption += " (" + Device.PressureUnits + ")";
                    UpdatePoints(CurrentX, frame.BaroPressure);
                }
                else if (Parameter == MeasurementType.Temperature)
                {
                    Caption += " (" + Device.TemperatureUnits + ")";
                    UpdatePoints(CurrentX, frame.Temperature);
                }
                else if (Parameter == MeasurementType.VolumetricFlow)
                {
                    Caption += " (" + Device.VolumetricUnits + ")";
                    UpdatePoints(CurrentX, frame.VolumetricFlow);
                }
                else if (Parameter == MeasurementType.MassFlow)
                {
                    Caption += " (" + Device.MassUnits + ")";
                    UpdatePoints(CurrentX, frame.MassFlow);
                }
                else if (Parameter == MeasurementType.RelativeHumidity)
                {
                    Caption += " (%)";
                    UpdatePoints(CurrentX, frame.RelativeHumidity);
                }
                CurrentX += 1;
            }
            catch (Exception ex)
            {
                // A reading that fits no decimal, such as NaN, is shown and logged as in
                // DeviceOnPollCompleted, and the frame is skipped.
                ExceptionViewer.GlobalExceptionViewer.Show(ex);
                Cyvira.Infrastructure.DebugLogger.Log("Failed to update chart series", ex);
            }
        }

        /// <summary>
        /// Used for deserialization.
        /// </summary>
        public ChartSeries()
        {
            Series = new Series();
        }

        /// <summary>
        /// Parameter and Series are set before Device because assigning Device subscribes the
        /// handlers, which read Parameter and write into Series. The line starts with LineColor's
        /// default of black.
        /// </summary>
        public ChartSeries(DeviceWrapper device, MeasurementType parameter)
        {
            Parameter = parameter;
            // device is dereferenced here first, so a null device throws before anything is
            // subscribed.
            Caption = device.Name;
            Series = new Series()
            {
                Caption = Caption,
                Color = LineColor
            };
            Device = device;
        }

        /// <summary>
        /// Non-FP counterpart of DeviceFPPollCompleted. The frame comes through
        /// DeviceWrapper.OnPollCompleted, so it already carries any measurement overrides. A frame
        /// without the chosen reading throws with a readable message; the catch shows and logs it,
        /// and CurrentX is not advanced. Parameters outside the switch still advance CurrentX
        /// without adding a point.
        /// </summary>
        private void DeviceOnPollCompleted(object sender, Cyvira.Devices.Common.Events.EventArgs<DataFrame> e)
        {
            try
            {
                if (Device == null) return;
                if (!Device.IsOnline) return;

                Caption = Device.Name + " " + Parameter.GetDescription() + " ";
                switch (Parameter)
                {
                    case MeasurementType.Pressure:
                        if (e.Data.Pressure == null)
                        {
                            throw new NullReferenceException("Unable to display pressure on the chart. The device is not measuring pressure.");
                        }
                        Caption += " (" + Device.PressureUnits + ")";
                        UpdatePoints(CurrentX, e.Data.Pressure.Reading);
                        break;
                    case MeasurementType.Temperature:
                        if (e.Data.Temperature == null)
                        {
                            throw new NullReferenceException("Unable to display temperature on the chart. The device is not measuring temperature.");
                        }
                        Caption += " (" + Device.TemperatureUnits + ")";
                        UpdatePoints(CurrentX, e.Data.Temperature.Reading);
                        break;
                    case MeasurementType.VolumetricFlow:
                        if (e.Data.VolumetricFlow == null)
                        {
                            throw new NullReferenceException("Unable to display volumetric flow on the chart. The device is not measuring volumetric flow.");
                        }
                        Caption += " (" + Device.VolumetricUnits + ")";
                        UpdatePoints(CurrentX, e.Data.VolumetricFlow.Reading);
                        break;
                    case MeasurementType.MassFlow:
                        if (e.Data.MassFlow == null)
                        {
                            throw new NullReferenceException("Unable to display mass flow on the chart. The device is not measuring mass flow.");
                        }
                        Caption += " (" + Device.MassUnits + ")";
                        UpdatePoints(CurrentX, e.Data.MassFlow.Reading);
                        break;
                    case MeasurementType.Total:
                        if (e.Data.Total == null)
                        {
                            throw new NullReferenceException("Unable to display total on the chart. The device is not measuring total.");
                        }
                        Caption += " (" + Device.TotalUnits + ")";
                        UpdatePoints(CurrentX, e.Data.Total.Reading);
                        break;
                    case MeasurementType.SetPoint:
                        if (e.Data.SetPoint == null)
                        {
                            throw new NullReferenceException("Unable to display set point on the chart. The device is not measuring set point.");
                        }
                        Caption += " (" + Device.SetPointUnits + ")";
                        UpdatePoints(CurrentX, e.Data.SetPoint.Reading);
                        break;
                }
                CurrentX += 1;
            }
            catch (Exception ex)
            {
                ExceptionViewer.GlobalExceptionViewer.Show(ex);
                Cyvira.Infrastructure.DebugLogger.Log("Failed to update chart series", ex);
            }
        }

        /// <summary>
        /// Keeps a rolling window. The oldest point is dropped only when more than 300 are held
        /// before the add, so the list grows to 301 and stays there: at 301, one is removed to
        /// reach 300, and the new point brings it back to 301. The lock keeps the remove and the
        /// add together against other code locking the same list. The event is raised after the
        /// lock is released, so handlers never run while holding it.
        /// </summary>
        private void UpdatePoints(float X, decimal Y)
        {
            ChartPoint newPoint = new ChartPoint();
            lock (Series.ChartPoints)
            {
                if (Series.ChartPoints.Count > 300)
                {
                    Series.ChartPoints.RemoveAt(0);
                }
                newPoint.XValue = X;
                // The reading is stored as text in the current culture's decimal format.
                newPoint.YArray = Y.ToString();
                Series.ChartPoints.Add(newPoint);
            }
            OnPointsUpdated?.Invoke(this, new Cyvira.Devices.Common.Events.EventArgs<ChartPoint>(newPoint));
        }
        /// <summary>
        /// Double readings from FP frames go through the decimal overload, so both device kinds
        /// share one point format and one window.
        /// </summary>
        private void UpdatePoints(float x, double y)
        {
            UpdatePoints(x, (decimal)y);
        }
    }
}
