/*
 * Enums that configure a data log: how it starts and stops, what it writes to, how output is split
 * and how a schedule repeats. IDataLog is the contract for such a log. It takes device and
 * parameter sources, starts and stops logging, and raises an event on each start and stop.
 */
using Microsoft.Practices.CompositeUI.Utility;
using System;
using System.Collections.Generic;
using GalnoNex.Infrastructure.Interface.Measurement;

namespace GalnoNex.Infrastructure.Interface
{
    public enum StartStop
    {
        Manual = 0,
        WithGalnoNex = 1,
        OnAlarm = 2,
        Schedule = 3
    }

    public enum LogType
    {
        TextFile = 0,
        CSVFile = 1,
        Access2007 = 2,
        Access = 3,
        MySQL = 4, 
        SQL = 5
    }

    public enum SplitType
    {
        None = 0,
        Size = 1,
        Time = 2,
        Schedule_Hourly = 3,
        Schedule_Daily = 4
    }

    public enum SchedRepeat
    {
        None = 0,
        Daily = 1,
        Weekly = 2,
        Monthly =3
    }

    
    public interface IDataLog : IListBoxItem, IDisposable
    {
        event EventHandler<DataEventArgs<string>> StartedLogging;
        event EventHandler<DataEventArgs<string>> StoppedLogging;

        LogType Type {get;}

        StartStop StartStop { get; set;}
        bool isLogging { get;}

        double AlarmMinutes {get; set;}
        LogSchedule StartStopSchedule {get;set;}

        /// <summary>
        /// GetDataSources returns LogDataHolder entries. Each one turns a device's valid poll into
        /// one "|"-separated line.
        /// </summary>
        void AddDataSource(IDevice d, ParameterTypeList p);

        void StartLogging();
        void StopLogging();

        void Wire();

        List<LogDataHolder> GetDataSources();
    }
}
