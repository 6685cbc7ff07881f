/*
 * Contract for a named, typed device. It polls its measured parameters and reports them through
 * the ValidPoll and Alarm events. It can be wired to a data provider and unwired again.
 * IScriptableObjects exposes the reflected methods that a device offers for scripting.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.Practices.CompositeUI.Utility;
using GalnoNex.Infrastructure.Interface.Measurement;
using GalnoNex.Infrastructure.Interface.DataProviders;

namespace GalnoNex.Infrastructure.Interface
{
    public enum DeviceType
    {
        Cyvira16series = 0, 
        Cyvira32series = 1, 
        MolBox = 2, 
        Other = 3
    }

    public interface IDevice : IScriptableObjects
    {
        DeviceType DeviceClass { get; }

        Image Icon { get; set; }

        /// <summary>
        /// Absolutely must be unqiue.
        /// </summary>
        string Name { get; set; }

        Guid id { get; }

        /// <summary>
        /// Measured parameters for this device.
        /// </summary>
        MeasurementParameterList MeasuredParameters { get; }

        /// <summary>
        /// LogDataHolder handles this event and builds one log line from each list it carries; it
        /// subscribes to Alarm only through BindAlarm.
        /// </summary>
        event EventHandler<DataEventArgs<MeasurementParameterList>> ValidPoll;
        event EventHandler<DataEventArgs<MeasurementParameter>> Alarm;

        MeasurementParameterList Poll();

        /// <summary>
        /// Return latest found MeasurementParameter of ParameterType p
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        MeasurementParameter GetCurrentMeasurement(ParameterType p);

        /// <summary>
        /// LogDataHolder copies this value when it binds, and IDeviceList.FindByWorkItemIdentifier
        /// matches on it.
        /// </summary>
        string WorkItemIdentifier {get;} 

        bool Validate();

        void Wire(IDataProvider p);

        void Unwire();
    }

    public interface IScriptableObjects
    {
        List<System.Reflection.MethodInfo> ScriptableMethods { get; }
    }
}
