// Stand-in for an instrument on GalnoNex's IDevice: the program hands real devices in, and none
// is here. Each poll computes its readings from the set point: volumetric and mass flow follow
// it, pressure rises with it and the total adds one minute's worth of mass flow per poll.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using GalnoNex.Infrastructure.Interface;
using GalnoNex.Infrastructure.Interface.DataProviders;
using GalnoNex.Infrastructure.Interface.Measurement;
using Microsoft.Practices.CompositeUI.Utility;

namespace GalnoNex.Devices.Simulated
{
    public class SimulatedInstrument : IDevice
    {
        private IDataProvider _provider;
        private double _setPoint;
        private double _total;

        /// <summary>
        /// A poll at set point 100 gives pressure 14.7 + 100 / 100 = 15.7, which is above this high
        /// alarm of 15.
        /// </summary>
        public event EventHandler<DataEventArgs<MeasurementParameterList>> ValidPoll;
        public event EventHandler<DataEventArgs<MeasurementParameter>> Alarm;

        public SimulatedInstrument() : this("Simulated", "A@3")
        {
        }

        public SimulatedInstrument(string name, string workItemIdentifier)
        {
            Name = name;
            WorkItemIdentifier = workItemIdentifier;
            MeasuredParameters = new MeasurementParameterList
            {
                new MeasurementParameter(ParameterType.Pressure, "Pressure", "0.00", "PSIA", 14.7, 160, 2),
                new MeasurementParameter(ParameterType.Temperature, "Temperature", "0.00", "C", 25, 60, 2),
                new MeasurementParameter(ParameterType.VolumetricFlow, "Volumetric Flow", "0.00", "CCM", 0, 500, 2),
                new MeasurementParameter(ParameterType.MassFlow, "Mass Flow", "0.00", "SCCM", 0, 500, 2),
                new MeasurementParameter(ParameterType.SetPoint, "Set Point", "0.00", "SCCM", 0, 500, 2),
                new MeasurementParameter(ParameterType.Total, "Total", "0.00", "SCC", 0, 99999, 2),
                new MeasurementParameter(ParameterType.Gas, "Gas", "", "", 0, 0) { CurrentValue = "Air" }
            };
            foreach (MeasurementParameter parameter in MeasuredParameters)
                parameter.Alarm += (sender, e) => Alarm?.Invoke(this, new DataEventArgs<MeasurementParameter>((MeasurementParameter)sender));
        }

        public DeviceType DeviceClass { get; set; } = DeviceType.Other;
        public Image Icon { get; set; }
        public string Name { get; set; }
        public Guid id { get; } = Guid.NewGuid();
        public string WorkItemIdentifier { get; }
        public MeasurementParameterList MeasuredParameters { get; }

        public List<MethodInfo> ScriptableMethods =>
            GetType().GetMethods().Where(method => method.IsDefined(typeof(ScriptableMethodAttribute), false)).ToList();

        public MeasurementParameterList Poll()
        {
            double pressure = 14.7 + _setPoint / 100;
            double temperature = 25;
            double massFlow = _setPoint * pressure / 14.696 * 298.15 / (temperature + 273.15);
            _total += massFlow / 60;
            SetValue(ParameterType.Pressure, pressure);
            SetValue(ParameterType.Temperature, temperature);
            SetValue(ParameterType.VolumetricFlow, _setPoint);
            SetValue(ParameterType.MassFlow, massFlow);
            SetValue(ParameterType.SetPoint, _setPoint);
            SetValue(ParameterType.Total, _total);
            ValidPoll?.Invoke(this, new DataEventArgs<MeasurementParameterList>(MeasuredParameters));
            return MeasuredParameters;
        }

        public MeasurementParameter GetCurrentMeasurement(ParameterType p)
        {
            return MeasuredParameters.FindByType(p);
        }

        public bool Validate()
        {
            return _provider == null || _provider.Validate();
        }

        public void Wire(IDataProvider p)
        {
            _provider = p;
        }

        public void Unwire()
        {
            _provider = null;
        }

        /// <summary>
        /// Polls and gives one CSV line in the order of the script log's header:
        /// Identifier,Pressure,Temperature,Volume,Mass,Set Point,Total,Gas,Date,Time.
        /// </summary>
        [ScriptableMethod("Poll and Log", "")]
        public string Poll_Log()
        {
            Poll();
            DateTime now = DateTime.Now;
            return string.Join(",", WorkItemIdentifier, Value(ParameterType.Pressure), Value(ParameterType.Temperature),
                Value(ParameterType.VolumetricFlow), Value(ParameterType.MassFlow), Value(ParameterType.SetPoint),
                Value(ParameterType.Total), Value(ParameterType.Gas), now.ToString("d"), now.ToString("HH:mm:ss.ff"));
        }

        [ScriptableMethod("Set Set Point", "{0}", ParameterDesc = new[] { "Set point" })]
        public void Set_SetPoint(double setPoint)
        {
            _setPoint = setPoint;
        }

        private void SetValue(ParameterType type, double value)
        {
            MeasurementParameter parameter = MeasuredParameters.FindByType(type);
            parameter.CurrentValue = value.ToString(parameter.Format);
        }

        private string Value(ParameterType type)
        {
            return MeasuredParameters.FindByType(type).CurrentValue;
        }
    }
}
