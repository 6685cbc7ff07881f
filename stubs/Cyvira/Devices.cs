// Stand-in for the maker's device library (Cyvira.Devices, .Common and .Common.Events), which can't
// be had. Written from this project's callers (DeviceWrapper, ChartSeries): the device interface,
// its frames, scales and events, and SimulatedDevice, a device whose polls are computed from its
// state.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cyvira.Devices.Common;
using Cyvira.Devices.Common.Events;

namespace Cyvira.Devices.Common.Events
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}

namespace Cyvira.Devices.Common
{
    public enum PIDType
    {
        PD
    }

    public class Gas
    {
        public Gas(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class Scale
    {
        public Scale(decimal fullScale, string units)
        {
            FullScale = fullScale;
            Units = units;
        }

        public decimal FullScale { get; }
        public string Units { get; set; }

        public override string ToString() => FullScale + " " + Units;
    }

    /// <summary>
    /// Puts a fixed reading in place of what the device measured.
    /// </summary>
    public class MeasurementOverride
    {
        public MeasurementType Type { get; set; }
        public decimal Reading { get; set; }
    }

    public class MeasurementOverrideList : List<MeasurementOverride>
    {
        /// <summary>
        /// Overrides a quantity only where the frame carries it.
        /// </summary>
        public DataFrame ProcessFrame(DataFrame frame)
        {
            foreach (MeasurementOverride measurementOverride in this)
            {
                MeasurementReading reading = frame[measurementOverride.Type];
                if (reading != null)
                    reading.Reading = measurementOverride.Reading;
            }
            return frame;
        }
    }
}

namespace Cyvira.Devices
{
    public enum MeasurementType
    {
        Pressure,
        AbsolutePressure,
        GaugePressure,
        BaroPressure,
        Temperature,
        VolumetricFlow,
        MassFlow,
        RelativeHumidity,
        Total,
        SetPoint
    }

    public static class MeasurementTypeExtensions
    {
        /// <summary>
        /// The member's name in words: MassFlow gives "Mass Flow".
        /// </summary>
        public static string GetDescription(this MeasurementType type) => Regex.Replace(type.ToString(), "(\\B[A-Z])", " $1");
    }

    public class MeasurementReading
    {
        public MeasurementReading(decimal reading)
        {
            Reading = reading;
        }

        public decimal Reading { get; set; }
    }

    public class DataFrame
    {
        public MeasurementReading Pressure { get; set; }
        public MeasurementReading Temperature { get; set; }
        public MeasurementReading VolumetricFlow { get; set; }
        public MeasurementReading MassFlow { get; set; }
        public MeasurementReading Total { get; set; }
        public MeasurementReading SetPoint { get; set; }

        public MeasurementReading this[MeasurementType type] =>
            type == MeasurementType.Pressure ? Pressure : type == MeasurementType.Temperature ? Temperature
            : type == MeasurementType.VolumetricFlow ? VolumetricFlow : type == MeasurementType.MassFlow ? MassFlow
            : type == MeasurementType.Total ? Total : type == MeasurementType.SetPoint ? SetPoint : null;
    }

    public class FPDataFrame
    {
        public double AbsolutePressure { get; set; }
        public double GaugePressure { get; set; }
        public double BaroPressure { get; set; }
        public double Temperature { get; set; }
        public double VolumetricFlow { get; set; }
        public double MassFlow { get; set; }
        public double RelativeHumidity { get; set; }
    }

    public interface IDeviceExtended
    {
        event EventHandler<EventArgs<DataFrame>> OnPollCompleted;
        event Action<FPDataFrame> FPPollCompleted;
        event Action<FPDataFrame, int, int> FPMeasurementCompleted;
        event EventHandler<EventArgs<bool>> OnDeviceOnlineChanged;

        string DeviceIdentifier { get; }
        int COMPort { get; }
        int Baud { get; }
        string Label { get; set; }
        string Model { get; }
        string Manufacturer { get; }
        string MfgDate { get; }
        string SerialNumber { get; }
        string CalibratedBy { get; }
        string SalesOrderNumber { get; }
        bool IsOnline { get; }
        bool IsController { get; }
        bool IsFP { get; }
        bool HasPressure { get; }
        bool HasTemperature { get; }
        bool HasVolumetricFlow { get; }
        bool HasMassFlow { get; }
        bool HasTotal { get; }
        bool HasGas { get; }
        bool InvertedControlOption { get; }
        Scale PressureScale { get; }
        Scale TemperatureScale { get; }
        Scale VolumetricScale { get; }
        Scale MassScale { get; }
        Scale TotalizerScale { get; }
        Scale SetPointScale { get; }
        string PressureUnits { get; }
        string TemperatureUnits { get; }
        string VolumetricUnits { get; }
        string MassUnits { get; }
        List<Gas> AvailableGasses { get; }
        Gas SelectedGas { get; set; }
        int? ProportionalControlVariable { get; set; }
        int? DifferentialControlVariable { get; set; }
        int? AccelerationControlVariable { get; set; }
        PIDType PIDType { get; set; }
        int ValveOffset { get; set; }
        int FlowAveraging { get; set; }
        int PressureAveraging { get; set; }
        decimal? LastSetPoint { get; }
        MeasurementType? ControlType { get; set; }

        void Poll();
        void ChangeSetPointUnits(decimal setPoint);
        void Tare();
        void FPTare();
        void ResetTotalizer();
        void LockScreen();
        void UnlockScreen();
    }

    /// <summary>
    /// A simulated device: each poll computes its readings from the set point, the tare and the
    /// totalizer. Flow follows the set point (0 on a meter) less the tare; the total adds one
    /// minute's worth of flow per poll. As an FP device it raises FPPollCompleted and
    /// FPMeasurementCompleted instead of OnPollCompleted.
    /// </summary>
    public class SimulatedDevice : IDeviceExtended
    {
        private bool _isOnline = true;
        private decimal _tare;
        private decimal _fpTare;
        private decimal _total;
        private int _lastPollTime = Environment.TickCount;

        public event EventHandler<EventArgs<DataFrame>> OnPollCompleted;
        public event Action<FPDataFrame> FPPollCompleted;
        public event Action<FPDataFrame, int, int> FPMeasurementCompleted;
        public event EventHandler<EventArgs<bool>> OnDeviceOnlineChanged;

        public SimulatedDevice(string deviceIdentifier, int comPort)
        {
            DeviceIdentifier = deviceIdentifier;
            COMPort = comPort;
            SelectedGas = AvailableGasses[0];
        }

        public string DeviceIdentifier { get; }
        public int COMPort { get; }
        public int Baud { get; set; } = 19200;
        public string Label { get; set; } = "Simulated";
        public string Model { get; set; } = "SIM-100";
        public string Manufacturer { get; set; } = "Simulation";
        public string MfgDate { get; set; } = "2026-01-01";
        public string SerialNumber { get; set; } = "100001";
        public string CalibratedBy { get; set; } = "SIM";
        public string SalesOrderNumber { get; set; } = "1";
        public bool IsController { get; set; }
        public bool IsFP { get; set; }
        public bool HasPressure { get; set; } = true;
        public bool HasTemperature { get; set; } = true;
        public bool HasVolumetricFlow { get; set; } = true;
        public bool HasMassFlow { get; set; } = true;
        public bool HasTotal { get; set; } = true;
        public bool HasGas { get; set; } = true;
        public bool InvertedControlOption { get; set; }
        public bool IsScreenLocked { get; private set; }
        public Scale PressureScale { get; } = new Scale(160, "PSIA");
        public Scale TemperatureScale { get; } = new Scale(60, "C");
        public Scale VolumetricScale { get; } = new Scale(500, "CCM");
        public Scale MassScale { get; } = new Scale(500, "SCCM");
        public Scale TotalizerScale { get; } = new Scale(99999, "SCC");
        public Scale SetPointScale { get; } = new Scale(500, "SCCM");
        public string PressureUnits => PressureScale.Units;
        public string TemperatureUnits => TemperatureScale.Units;
        public string VolumetricUnits => VolumetricScale.Units;
        public string MassUnits => MassScale.Units;
        public List<Gas> AvailableGasses { get; } = new List<Gas> { new Gas("Air"), new Gas("N2"), new Gas("He") };
        public Gas SelectedGas { get; set; }
        public int? ProportionalControlVariable { get; set; }
        public int? DifferentialControlVariable { get; set; }
        public int? AccelerationControlVariable { get; set; }
        public PIDType PIDType { get; set; }
        public int ValveOffset { get; set; }
        public int FlowAveraging { get; set; }
        public int PressureAveraging { get; set; }
        public decimal? LastSetPoint { get; private set; }
        public MeasurementType? ControlType { get; set; }

        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                if (_isOnline == value)
                    return;
                _isOnline = value;
                OnDeviceOnlineChanged?.Invoke(this, new EventArgs<bool>(value));
            }
        }

        private decimal Flow => (IsController ? LastSetPoint ?? 0 : 0) - _tare;

        public void Poll()
        {
            if (IsFP)
            {
                int now = Environment.TickCount;
                FPDataFrame fpFrame = new FPDataFrame
                {
                    BaroPressure = 14.7,
                    AbsolutePressure = 14.7 + (double)(Flow / 100),
                    GaugePressure = (double)(Flow / 100 - _fpTare),
                    Temperature = 25,
                    VolumetricFlow = (double)Flow,
                    MassFlow = (double)Flow,
                    RelativeHumidity = 40
                };
                FPPollCompleted?.Invoke(fpFrame);
                FPMeasurementCompleted?.Invoke(fpFrame, _lastPollTime, now);
                _lastPollTime = now;
                return;
            }
            _total += Flow / 60;
            DataFrame frame = new DataFrame
            {
                Pressure = HasPressure ? new MeasurementReading(14.7m + Flow / 100) : null,
                Temperature = HasTemperature ? new MeasurementReading(25) : null,
                VolumetricFlow = HasVolumetricFlow ? new MeasurementReading(Flow) : null,
                MassFlow = HasMassFlow ? new MeasurementReading(Flow) : null,
                Total = HasTotal ? new MeasurementReading(_total) : null,
                SetPoint = IsController ? new MeasurementReading(LastSetPoint ?? 0) : null
            };
            OnPollCompleted?.Invoke(this, new EventArgs<DataFrame>(frame));
        }

        public void ChangeSetPointUnits(decimal setPoint) => LastSetPoint = setPoint;

        /// <summary>
        /// Zeroes the flow as it reads now.
        /// </summary>
        public void Tare() => _tare += Flow;

        public void FPTare() => _fpTare = Flow / 100;

        public void ResetTotalizer() => _total = 0;

        public void LockScreen() => IsScreenLocked = true;

        public void UnlockScreen() => IsScreenLocked = false;
    }
}
