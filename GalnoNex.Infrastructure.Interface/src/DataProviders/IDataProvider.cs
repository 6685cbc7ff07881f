/*
 * Defines a named provider that exchanges text: callers send strings or run timed
 * request-and-reply transactions, and receive incoming text and reset notifications through events
 * carrying DataEventArgs<string>, with Validate, Reset and Close for lifecycle.
 */
using System;

using Microsoft.Practices.CompositeUI.Utility;

namespace GalnoNex.Infrastructure.Interface.DataProviders
{
    public enum SerialDataStatus { NoError, Streaming, Corrupt, IOError}

    public interface IDataProvider
    {
        string Name { get;}
        event EventHandler<DataEventArgs<string>> DataReceived;
        event EventHandler<DataEventArgs<string>> ResetEvent;
        void SendData(string _toSend);
        string TransactData(string _toWrite, int _timeOut);        
        string TransactData(string _toWrite, int _timeOut, bool corruptionCheck, int dataCount);
        bool Validate();
        void Reset();
        void Close();
    }
}
