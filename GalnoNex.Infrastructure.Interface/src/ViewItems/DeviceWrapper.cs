/*
 * Wraps one IDeviceExtended for display and saving. It re-raises the device's poll, FP poll and
 * online-change events with itself as the source, passing ordinary poll frames through
 * MeasurementOverrideList first. Assigning InternalDevice copies the identifier, COM port and baud
 * rate into serialized properties, so a loaded wrapper still records which device it stood for.
 * The other members forward reads and writes to the device. With no device attached they return
 * false, zero, empty text or null, and ignore writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvira.Devices;
using Cyvira.Devices.Common;
using System.Runtime.Serialization;
using Cyvira.Infrastructure;
using Cyvira.Devices.Common.Events;
using GalnoNex.Infrastructure.Interface.Properties;

namespace GalnoNex.Infrastructure.Interface.ViewItems
{
    [DataContract]
    public class DeviceWrapper : ListBoxItem
    {
        private IDeviceExtended _InternalDevice;
        /// <summary>
        /// ChartSeries subscribes here for non-FP devices and to FPPollCompleted for FP devices.
        /// </summary>
        public event EventHandler<Cyvira.Devices.Common.Events.EventArgs<DataFrame>> OnPollCompleted;
        public event Action<FPDataFrame> FPPollCompleted;
        public event EventHandler<Cyvira.Devices.Common.Events.EventArgs<bool>> OnOnlineChanged;

        [IgnoreDataMember]
        public IDeviceExtended InternalDevice
        {
            get { return _InternalDevice; }
            set
            {
                // The handlers are taken off the device assigned before, so each event is raised
                // once and only for the current device.
                if (_InternalDevice != null)
                {
                    _InternalDevice.OnPollCompleted -= InternalDevicePollCompleted;
                    _InternalDevice.FPPollCompleted -= InternalDeviceFPPollCompleted;
                    _InternalDevice.OnDeviceOnlineChanged -= InternalDeviceOnlineChanged;
                }
                _InternalDevice = value;
                // Identifier, port and baud rate are copied on each assignment. Assigning null
                // keeps the values copied last.
                if (_InternalDevice != null)
                {
                    DeviceIdentifier = value.DeviceIdentifier;
                    COMPort = value.COMPort;
                    BaudRate = value.Baud;
                    InternalDevice.OnPollCompleted += InternalDevicePollCompleted;
                    InternalDevice.FPPollCompleted += InternalDeviceFPPollCompleted;
                    InternalDevice.OnDeviceOnlineChanged += InternalDeviceOnlineChanged;
                }
            }
        }

        // Poll frames go through MeasurementOverrideList when one is set, so listeners see the
        // adjusted readings rather than the raw frame.
        private void InternalDevicePollCompleted(object o, Cyvira.Devices.Common.Events.EventArgs<DataFrame> ex) => OnPollCompleted?.Invoke(this,
            new Cyvira.Devices.Common.Events.EventArgs<DataFrame>(MeasurementOverrideList != null ? MeasurementOverrideList.ProcessFrame(ex.Data) : ex.Data));

        /// <summary>
        /// FP frames are passed on unchanged, with no override processing and no sender.
        /// </summary>
        private void InternalDeviceFPPollCompleted(FPDataFrame frame) => FPPollCompleted?.Invoke(frame);

        /// <summary>
        /// The flag is re-raised with the wrapper as sender, so listeners can tell which wrapper
        /// changed.
        /// </summary>
        private void InternalDeviceOnlineChanged(object o, Cyvira.Devices.Common.Events.EventArgs<bool> ex) => OnOnlineChanged?.Invoke(this, new Cyvira.Devices.Common.Events.EventArgs<bool>(ex.Data));

        /// <summary>
        /// Copied from the device so it survives serialization, while InternalDevice does not.
        /// </summary>
        [DataMember]
        public string DeviceIdentifier { get; protected set; }

        [DataMember]
        public int COMPort { get; protected set; }

        [DataMember]
        public int BaudRate { get; protected set; }

        [DataMember]
        public override string Name
        {
            get
            {
                return InternalDevice?.Label + " (" + InternalDevice?.DeviceIdentifier + ")";
            }
            // Only the label is written, so after setting "X" the getter returns "X (identifier)".
            // With no device attached, including during deserialization, the value is dropped.
            set
            {
                if (InternalDevice != null)
                {
                    InternalDevice.Label = value;
                }
            }
        }

        [IgnoreDataMember]
        public override Image Icon {
            get
            {
                // The default device image is filled in on first read when no icon was set.
                if (base.Icon == null)
                {
                    base.Icon = Resources.device;
                }
                return base.Icon;
            }
            set => base.Icon = value;
        }


        [DataMember]
        public override string WorkItemIdentifier {
            // Always recomputed from DeviceIdentifier and COMPort and stored in the base, so a
            // value given to the setter lasts only until the next read. Identifier "A1" on port 3
            // reads as "A1@3", which ChartSeries keeps to find this wrapper again.
            get
            {
                base.WorkItemIdentifier = DeviceIdentifier + "@" + COMPort;
                return base.WorkItemIdentifier;
            }
            set
            {
                base.WorkItemIdentifier = value;
            }
        }

        [DataMember]
        public MeasurementOverrideList MeasurementOverrideList { get; set; }


        public DeviceWrapper()
        {
            // DataContract deserialization skips this constructor, so a loaded wrapper holds only
            // the serialized list, which can be null. The poll forwarding checks for null before
            // using it.
            MeasurementOverrideList = new MeasurementOverrideList();
        }

        [IgnoreDataMember]
        public override bool IsOnline => InternalDevice?.IsOnline ?? false;

        public bool IsController => InternalDevice?.IsController ?? false;

        public bool IsFP => InternalDevice?.IsFP ?? false;

        /// <summary>
        /// Builds a new list on each read holding Pressure, VolumetricFlow and MassFlow, in that
        /// order, each only if the device measures it. A device with pressure and mass flow gives
        /// [Pressure, MassFlow]; no device gives an empty list.
        /// </summary>
        public List<MeasurementType> CloseLoopParameters => new List<MeasurementType>(InternalDevice == null ? new MeasurementType[] { } : new[]
        {
            InternalDevice.HasPressure ? MeasurementType.Pressure : (MeasurementType?)null,
            InternalDevice.HasVolumetricFlow ? MeasurementType.VolumetricFlow : (MeasurementType?)null,
            InternalDevice.HasMassFlow ? MeasurementType.MassFlow : (MeasurementType?)null
        }.Where(x => x.HasValue).Select(x => x.Value));
        public bool HasGas => InternalDevice?.HasGas ?? false;
        public List<Gas> GasTable => InternalDevice == null ? new List<Gas>() : InternalDevice.AvailableGasses;
        public bool HasInverseControl => InternalDevice?.InvertedControlOption ?? false;

        /// <summary>
        /// The PID terms come straight from the device and read as null when none is attached;
        /// writes without a device are ignored.
        /// </summary>
        public int? ProportionalControlVariable {
            get => InternalDevice?.ProportionalControlVariable;
            set
            {
                if (InternalDevice != null) InternalDevice.ProportionalControlVariable = value;
            }
        }

        public int? DifferentialControlVariable
        {
            get => InternalDevice?.DifferentialControlVariable;
            set
            {
                if (InternalDevice != null) InternalDevice.DifferentialControlVariable = value;
            }
        }

        public int? AccelerationControlVariable
        {
            get => InternalDevice?.AccelerationControlVariable;
            set
            {
                if (InternalDevice != null) InternalDevice.AccelerationControlVariable = value;
            }
        }

        /// <summary>
        /// Without a device this reads as the enum's default value.
        /// </summary>
        public PIDType PIDType
        {
            get => InternalDevice?.PIDType ?? default(PIDType);
            set
            {
                if (InternalDevice != null)
                {
                    InternalDevice.PIDType = value;
                }
            }
        }
        
        public int ValveOffset
        {
            get => InternalDevice?.ValveOffset ?? 0;
            set
            {
                if (InternalDevice != null)
                {
                    InternalDevice.ValveOffset = value;
                }
            }
        }

        public decimal? LastSetPoint => InternalDevice?.LastSetPoint;

        public MeasurementType? ClosedLoop {
            get
            {
                return InternalDevice?.ControlType;
            }
            // Only Pressure, VolumetricFlow and MassFlow are passed to the device, the same three
            // CloseLoopParameters can offer. Null and any other measurement leave ControlType as
            // it was.
            set
            {
                if (InternalDevice == null) return;
                switch (value)
                {
                    case MeasurementType.Pressure:
                        InternalDevice.ControlType = MeasurementType.Pressure;
                        break;
                    case MeasurementType.VolumetricFlow:
                        InternalDevice.ControlType = MeasurementType.VolumetricFlow;
                        break;
                    case MeasurementType.MassFlow:
                        InternalDevice.ControlType = MeasurementType.MassFlow;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets a new reading from the device
        /// </summary>
        public void Refresh()
        {
            // Does nothing when no device is attached.
            InternalDevice?.Poll();
        }

        public Gas SelectedGas
        {
            get => InternalDevice?.SelectedGas;
            set
            {
                if (InternalDevice != null)
                {
                    InternalDevice.SelectedGas = value;
                }
            }
        }

        /// <summary>
        /// Write-only: true locks the device's screen and false unlocks it. With no device, nothing
        /// is sent.
        /// </summary>
        public bool IsScreenLocked
        {
            set
            {
                if (InternalDevice != null)
                {
                    if (value)
                        InternalDevice.LockScreen();
                    else
                        InternalDevice.UnlockScreen();
                }
            }
        }

        public int FlowAveraging
        {
            get => InternalDevice?.FlowAveraging ?? 0;
            set
            {
                if (InternalDevice != null)
                {
                    InternalDevice.FlowAveraging = value;
                }
            }
        }

        public int PressureAveraging
        {
            get => InternalDevice?.PressureAveraging ?? 0;
            set
            {
                if (InternalDevice != null)
                {
                    InternalDevice.PressureAveraging = value;
                }
            }
        }

        /// <summary>
        /// With no device, each unit property returns empty text. TotalUnits and SetPointUnits take
        /// the unit from the device's totalizer and set-point scales.
        /// </summary>
        public bool HasPressure => InternalDevice?.HasPressure ?? false;
        public string PressureUnits => InternalDevice == null ? "" : InternalDevice.PressureUnits;
        public bool HasTemperature => InternalDevice?.HasTemperature ?? false;
        public string TemperatureUnits => InternalDevice == null ? "" : InternalDevice.TemperatureUnits;
        public bool HasVolumetricFlow => InternalDevice?.HasVolumetricFlow ?? false;
        public string VolumetricUnits => InternalDevice == null ? "" : InternalDevice.VolumetricUnits;
        public bool HasMassFlow => InternalDevice?.HasMassFlow ?? false;
        public string MassUnits => InternalDevice == null ? "" : InternalDevice.MassUnits;
        public bool HasTotalizer => InternalDevice?.HasTotal ?? false;
        public string TotalUnits => InternalDevice == null ? "" : InternalDevice.TotalizerScale.Units;
        public string SetPointUnits => InternalDevice?.SetPointScale?.Units ?? "";

        /// <summary>
        /// Set-point changes go only to controllers. For any other device, or none, the call
        /// silently does nothing.
        /// </summary>
        public void ChangeSetPoint(decimal newSetpoint)
        {
            if (InternalDevice != null && InternalDevice.IsController)
            {
                InternalDevice.ChangeSetPointUnits(newSetpoint);
            }
        }
        /// <summary>
        /// Unlike Tare and FPTare, which let device exceptions reach the caller, failures here are
        /// logged and swallowed. Devices without a totalizer are skipped.
        /// </summary>
        public void ResetTotalizer()
        {
            try
            {
                if (InternalDevice != null && InternalDevice.HasTotal)
                    InternalDevice.ResetTotalizer();
            }
            catch (Exception ex)
            {
                Cyvira.Infrastructure.DebugLogger.Log("Failed to reset totalizer:", ex);
            }
        }

        public void Tare()
        {
            if (InternalDevice != null)
                InternalDevice.Tare();
        }

        public void FPTare()
        {
            if (InternalDevice != null)
                InternalDevice.FPTare();
        }

        /// <summary>
        /// Returns an empty dictionary when no device is attached. Otherwise the six identity
        /// entries come first, then one entry per capability the device reports, so the key set
        /// varies by device. Each key is a distinct constant, so Add never meets a duplicate.
        /// Values can be null, such as Controlling when the device has no control type.
        /// </summary>
        public Dictionary<string, string> GetInfo()
        {
            var info = new Dictionary<string, string>();
            if (InternalDevice != null)
            {
                info.Add("Model", InternalDevice?.Model);
                info.Add("Manufacturer", InternalDevice?.Manufacturer);
                info.Add("Manufacture Date", InternalDevice?.MfgDate);
                info.Add("Serial Number", InternalDevice?.SerialNumber.ToString());
                info.Add("Calibrated By", InternalDevice?.CalibratedBy);
                info.Add("Sales Order Number", InternalDevice?.SalesOrderNumber.ToString());

                if (InternalDevice.HasPressure)
                {
                    info.Add("Pressure Scale", InternalDevice?.PressureScale.ToString());
                }
                if (InternalDevice.HasTemperature)
                {
                    info.Add("Temperature Scale", InternalDevice?.TemperatureScale.ToString());
                }
                if (InternalDevice.HasVolumetricFlow)
                {
                    info.Add("Volumetric Scale", InternalDevice?.VolumetricScale.ToString());
                }
                if (InternalDevice.HasMassFlow)
                {
                    info.Add("Mass Scale", InternalDevice?.MassScale.ToString());
                }
                if (InternalDevice.IsController)
                {
                    info.Add("Controlling", InternalDevice?.ControlType?.GetDescription());
                }
                if (InternalDevice.HasTotal)
                {
                    info.Add("Totalizer", InternalDevice?.TotalizerScale.ToString());
                }
                if (InternalDevice.HasGas)
                {
                    info.Add("Gas", InternalDevice?.SelectedGas.ToString());
                }
            }
            return info;
        }

        /// <summary>
        /// Text displays such as list boxes show the label with its identifier, as built by Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
