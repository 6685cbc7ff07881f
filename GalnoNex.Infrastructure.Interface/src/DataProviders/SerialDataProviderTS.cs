using System;
using System.Collections.Generic;
using System.IO.Ports;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Utility;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalnoNex.Infrastructure.Interface.DataProviders
{
    /// <summary>
    /// Provides Serial IO to an Instrument
    /// </summary>
    /// <summary>
    /// Provides Serial IO to an Instrument
    /// </summary>
    [Serializable]
    public class SerialDataProviderTS : WorkItem, IDataProvider
    {
        [DllImport("kernel32.dll")]
        public static extern uint GetTickCount();

        public event EventHandler<DataEventArgs<string>> DataReceived;
        public event EventHandler<DataEventArgs<string>> ResetEvent;

        private SerialPort _port;

        private bool _throwTransactionErrors;

        /// <summary>
        /// Gets the list of Subscribers to this Data Provider.
        /// </summary>
        /// <value>The list of subscribers.</value>
        public List<object> Subscribers
        {
            get { return subscribers; }
        }

       /// <summary>
        /// Gets the name of the port
        /// </summary>
        /// <returns></returns>
        public string Name
        {
            get
            {
                return _port.PortName;
            }
        }

        /// <summary>
        /// Returns the Com Port Number
        /// </summary>
        public int ComPort
        {
            get
            {
                // The number is taken by removing "COM". A name without that pattern, such as one
                // given to the string constructor, makes int.Parse throw.
                return int.Parse(_port.PortName.Replace("COM", ""));
            }
        }

        /// <summary>
        /// Gets or sets whether transaction errors should be thrown.
        /// </summary>
        public bool ThrowTransactionErrors
        {
            get { return _throwTransactionErrors; }
            set { _throwTransactionErrors = value; }
        }

        /// <summary>
        /// Defines the last error that the data provide encountered
        /// </summary>
        public SerialDataStatus ErrorStatus = SerialDataStatus.NoError;

        private List<object> subscribers = new List<object>();



        /// <summary>
        /// Provides an interface to a Serial Port with a default set of port settings
        /// </summary>
        /// <param name="COM_Port">Selected Com Port.</param>
        public SerialDataProviderTS(int COM_Port)
        {
            // Fixed defaults: 19200 baud, 8 data bits, no parity, 1 stop bit, no handshake,
            // carriage return as line end, 250 ms read timeout.
            Trace.WriteLine("Creating port object on COM" + COM_Port);
            
            ErrorStatus = SerialDataStatus.NoError;

            this._port = new SerialPort();
            this._port.PortName = "COM" + COM_Port;
            this._port.BaudRate = 19200;
            this._port.DataBits = 8;
            this._port.Parity = Parity.None;
            this._port.StopBits = StopBits.One;
            this._port.Handshake = Handshake.None;
            this._port.NewLine = "\r";
            this._port.ReadTimeout = 250;

            // The handler is attached before Open, so data that arrives as soon as the port opens
            // is still raised.
            this._port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);

            this._port.DtrEnable = true;
            this._port.RtsEnable = true;
            
            try
            {
                // The port is opened at once and four carriage returns are written. If any step
                // fails, the port is closed and the exception is thrown again, so no half-built
                // object is ever returned with an open handle.
                this._port.Open();
                this._port.Write("\r");
                this._port.Write("\r");
                this._port.Write("\r");
                this._port.Write("\r");
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception@SerialDataProvider(int COM_Port):" + e.ToString());
                this._port.Close();
                throw e;
            }
        }

        /// <summary>
        /// Provides an interface to a Serial Port
        /// </summary>
        /// <param name="PortName">Name of the port like "COM1"</param>
        /// <param name="BaudRate"></param>
        /// <param name="DataBits"></param>
        /// <param name="Parity"></param>
        /// <param name="StopBits"></param>
        /// <param name="Handshake"></param>
        public SerialDataProviderTS(string PortName, int BaudRate, int DataBits, Parity Parity, StopBits StopBits, Handshake Handshake)
        {
            Trace.WriteLine("Creating port object on " + PortName);

            ErrorStatus = SerialDataStatus.NoError;

            this._port = new SerialPort();
            this._port.PortName = PortName;
            this._port.BaudRate = BaudRate;
            this._port.DataBits = DataBits;
            this._port.Parity = Parity;
            this._port.StopBits = StopBits;
            this._port.Handshake = Handshake;
            this._port.NewLine = "\r";
            // This overload sets no ReadTimeout, so the SerialPort default applies here, unlike
            // the COM-number constructor.

            this._port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);

            this._port.DtrEnable = true;
            this._port.RtsEnable = true;

            try
            {
                this._port.Open();
                this._port.Write("\r");
                this._port.Write("\r");
                this._port.Write("\r");
                this._port.Write("\r");
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception@SerialDataProvider(string PortName, int BaudRate, int DataBits, Parity Parity, StopBits StopBits, Handshake Handshake):" + e.ToString());
                this._port.Close();
                throw e;
            }
        }

        /// <summary>
        /// Checks if a port exists on the machine.
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <returns>True if Port exists.</returns>
        public static bool CheckPort(int port)
        { 
            return CheckPort("COM"+port);
        }

        /// <summary>
        /// Checks if a port exists on the machine.
        /// </summary>
        /// <param name="portName">Port string</param>
        /// <returns>True if Port exists.</returns>
        public static bool CheckPort(string portName)
        {
            // The match is exact and case sensitive against the names the system reports. An int
            // argument is turned into "COMn" first.
            string[] portNames = SerialPort.GetPortNames();

            foreach (string s in portNames)
            {
                if (portName == s) return true;
            }
            return false;
        }

        /// <summary>
        /// Validates a port connection
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            try
            {
                // Validate opens the port, writes and closes it again. A port that the constructor
                // left open is used as it is and stays open.
                lock(_port)
                {
                    if (this._port == null) return false;
                    bool wasOpen = this._port.IsOpen;
                    if (!wasOpen) this._port.Open();
                    this._port.Write("\r");
                    if (!wasOpen) this._port.Close();
                }
                return true;
            }
            catch
            {
                // If _port were null, lock(_port) would already have thrown before the null check.
                // Here the trace line would throw again.
                Trace.WriteLine("Unable to validate " + this._port.PortName);
                return false;
            }
        }

        /// <summary>
        /// Validates a port connection
        /// </summary>
        /// <returns></returns>
        public bool Validate(string toValidate, int wait)
        {
            // True once a character comes back within wait milliseconds.
            try
            {
                if (this._port == null) return false;
                bool wasOpen = this._port.IsOpen;
                if (!wasOpen) this._port.Open();
                this._port.Write(toValidate);
                char[] chars = new char[1];
                this._port.ReadTimeout = wait;
                this._port.Read(chars, 0, 1);
                if (!wasOpen) this._port.Close();
                return true;
            }
            catch
            {
                Trace.WriteLine("Unable to validate " + this._port.PortName);
                return false;
            }
        }

        /// <summary>
        /// Sends Data through the serial port.  This should be used if you need to caonfirm that 
        /// the byte was sent through the port.
        /// </summary>
        /// <param name="_toWrite">The data to be written to the port.</param>
        public void SendData(string _toWrite)
        {
            try
            {
                lock (_port)
                {
                    // The open check is inside the lock here, while the byte overload checks it
                    // before taking the lock.
                    if (!this._port.IsOpen) { this._port.Open(); }

                    // Only bytes not yet sent are dropped. Input is left alone, so replies still
                    // reach DataReceived.
                    this._port.DiscardOutBuffer();
                    this._port.Write(_toWrite);
                    ErrorStatus = SerialDataStatus.NoError;
                }
            }
            catch (Exception e)
            {
                // Errors are not thrown. Callers must read ErrorStatus, which a success resets to
                // NoError.
                ErrorStatus = SerialDataStatus.IOError;
                Trace.WriteLine("Exception@SendData(string _toWrite): " + e.ToString());
            }
        }

        /// <summary>
        /// Sends Data through the serial port.  This should be used if you need to caonfirm that 
        /// the byte was sent through the port.
        /// </summary>
        /// <param name="_toWrite">The data to be written to the port.</param>
        public void SendData(byte _toWrite)
        {
            try
            {
                if (!this._port.IsOpen) { this._port.Open(); }

                lock (_port)
                {
                    this._port.DiscardOutBuffer();
                    byte[] temp = new byte[1];
                    temp[0] = _toWrite;
                    this._port.Write(temp, 0, 1);
                    ErrorStatus = SerialDataStatus.NoError;
                }
            }
            catch (Exception e)
            {
                ErrorStatus = SerialDataStatus.IOError;
                Trace.WriteLine("Exception@SendData(byte _toWrite): " + e.ToString());
            }
        }

        /// <summary>
        /// Writes data to the port and waits for a response
        /// </summary>
        /// <param name="_toWrite">Data to be written to the port</param>
        /// <param name="_timeOut">Time the funciton should wait for a response</param>
        /// <returns></returns>
        public string TransactData(string _toWrite, int _timeOut)
        {
            return TransactData(_toWrite, _timeOut, false);
        }

        /// <summary>
        /// Writes data to the port and waits for a response
        /// </summary>
        /// <param name="_toWrite">Data to be written to the port</param>
        /// <param name="_timeOut">Time the funciton should wait for a response</param>
        /// <param name="corruptionCheck">This option will cause the function to try to detect if there were any streaming devices on the port and
        /// determine if the return data is corrupt.</param>
        /// <returns></returns>
        public string TransactData(string _toWrite, int _timeOut, bool corruptionCheck)
        {
            return TransactData(_toWrite, _timeOut, corruptionCheck, 8);
        }

        /// <summary>
        /// Writes data to the port and waits for a response
        /// </summary>
        /// <param name="_toWrite">Data to be written to the port</param>
        /// <param name="_timeOut">Time the funciton should wait for a response</param>
        /// <param name="corruptionCheck">This option will cause the function to try to detect if there were any streaming devices on the port and
        /// determine if the return data is corrupt.</param>
        /// <returns></returns>
        public string TransactData(string _toWrite, int _timeOut, bool corruptionCheck, int dataCount)
        {
            bool locked = false;
            try
            {
                string sPortResponse = "";
                
                // The port object doubles as the lock. Callers that cannot get it within 100 ms
                // get null rather than an exception, so a null return means "port busy", not "no
                // reply".
                if (!Monitor.TryEnter(_port, 100)) { return null; }
                locked = true;

                // The event handler is detached while the transaction runs, so the reply is
                // collected here and not drained by ReadExisting in the listener callback. Every
                // exit path re-attaches it before the port is unlocked.
                _port.DataReceived -= new SerialDataReceivedEventHandler(_port_DataReceived);

                if (!this._port.IsOpen ) { this._port.Open(); }
                this._port.DiscardInBuffer();

                // The input buffer was just cleared, so any byte that arrives in this 20 ms window
                // was not asked for. With corruptionCheck on, that is taken to mean a device is
                // streaming.
                Thread.Sleep(20);
                if (this._port.BytesToRead > 0 && corruptionCheck == true)
                {
                    ErrorStatus = SerialDataStatus.Streaming;
                    throw new Exception("A device is streaming on the port.");
                }

                this._port.DiscardInBuffer();
                this._port.Write(_toWrite);

                sPortResponse = "";

                int count = 0;
                int start = Environment.TickCount;

                // The loop ends after dataCount polls that read nothing, each about 10 ms apart,
                // and polls that do bring data don't count. With the default of 8 it returns about
                // 80 ms after the port goes quiet. A steady stream ends it _timeOut ms after the
                // write.
                do
                    {
                        Thread.Sleep(10);
                        string temp = _port.BytesToRead > 0 ? _port.ReadExisting() : "";
                        sPortResponse = sPortResponse + temp;
                        
                        if (string.IsNullOrEmpty(temp)) count++;
                        
                    } while (count < dataCount && Environment.TickCount - start < _timeOut);

                    _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);

                    // Unlocks the port
                    Monitor.Exit(_port);
                    locked = false;
                    if (corruptionCheck == true)
                     {
                        // This runs only after the full response has been gathered. A failure
                        // marks ErrorStatus Corrupt and throws, and the partial data is never
                        // returned.
                        if (CoruptionCheck(sPortResponse) == false)
                        {
                            ErrorStatus = SerialDataStatus.Corrupt;
                            throw new Exception("Data is corrupted.");
                        }
                    }
                   
                ErrorStatus = SerialDataStatus.NoError;
                return sPortResponse;
            }
           
            catch (Exception e)
            {
                if (locked)
                {
                    _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
                    Monitor.Exit(_port);
                }
                Trace.WriteLine("Exception@TransactData(string _toWrite,int _timeOut,bool corruptionCheck): " + e.ToString());
                // "throw e" restarts the stack trace at this line, so the trace written just above
                // is the only record of where the exception began.
                throw e;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The port is closed under the lock, so Dispose waits for any transaction in progress
            // to finish. The 100 ms pause then gives the driver time to release the port before
            // base disposal.
            lock(_port)
            {
                _port.Close();
            }
            Thread.Sleep(100);
            // Exceptions from base disposal are swallowed so that closing down does not fail.
            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false at the first char that is not a letter, digit, punctuation, separator,
        /// symbol or whitespace, mostly control characters other than the whitespace ones. An empty
        /// string passes.
        /// </summary>
        private bool CoruptionCheck(string toCheck)
        {
            bool rval = true;

            for (int i = 0; i < toCheck.Length; i++)
            {
                if (
                        !Char.IsLetterOrDigit(toCheck, i) &&
                        !Char.IsPunctuation(toCheck, i) &&
                        !Char.IsSeparator(toCheck, i) &&
                        !Char.IsSymbol(toCheck, i) &&
                        !Char.IsWhiteSpace(toCheck, i)
                    )
                {
                    rval = false;
                    break;
                }
            }

            return rval;
        }

        /// <summary>
        /// Fires when any data is received on the serial line.
        /// </summary>
        /// <param name="sender">The sender of the com event.</param>
        /// <param name="e">Serial Data Received Event Arguemtym</param>
        private void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (DataReceived != null)
            {
                try
                {
                    // This runs on the SerialPort event thread, not the UI thread. Subscribers
                    // that touch Windows Forms controls must marshal the call themselves.
                    DataReceived(this, new DataEventArgs<string>(_port.ReadExisting()));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Exception@_port_DataReceived(object sender, SerialDataReceivedEventArgs e): " + ex.ToString());
                }
            }
            else
            {
                Trace.WriteLine("Data received but there are no subscribers on " + _port.PortName);
            }
        }

        /// <summary>
        /// The port is closed and disposed, then the same object is given its own settings again
        /// and reopened. The handler stays attached once. DtrEnable and RtsEnable are not set
        /// again.
        /// </summary>
        public void Reset()
        {
            lock (_port)
            {
                _port.Close();
                // The name and settings are kept before Dispose so the port is reopened on the same
                // COM port as it was.
                string PortName = _port.PortName;
                int BaudRate = _port.BaudRate;
                int DataBits = _port.DataBits;
                Parity Parity = _port.Parity;
                StopBits StopBits = _port.StopBits;
                Handshake Handshake = _port.Handshake;

                _port.Dispose();

                // This pause gives the driver time to release the handle before Open is called
                // again.
                Thread.Sleep(100);

                _port.PortName = PortName;
                _port.BaudRate = BaudRate;
                _port.DataBits = DataBits;
                _port.Parity = Parity;
                _port.StopBits = StopBits;
                _port.Handshake = Handshake;
                _port.NewLine = "\r";
                _port.ReadTimeout = 250;

                _port.DataReceived -= new SerialDataReceivedEventHandler(_port_DataReceived);
                _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
               
                try
                {
                    _port.Open();
                    _port.Write("\r");
                    _port.Write("\r");
                    _port.Write("\r");
                    _port.Write("\r");
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Exception@Reset:" + e.ToString());
                    _port.Close();
                    throw e;
                }
            }
        }

        public void Close()
        {
            lock (_port)
            {
                _port.Close();
            }
        }
    }
}
