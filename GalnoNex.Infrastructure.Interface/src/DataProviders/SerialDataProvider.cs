using System;
using System.Collections.Generic;
using System.IO.Ports;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Utility;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace GalnoNex.Infrastructure.Interface.DataProviders
{
    /// <summary>
    /// Provides Serial IO to an Instrument
    /// </summary>
    /// <summary>
    /// Data Retreival from the serial port is performed asynchronously upon a "data received" event by the serial port object.
    /// This information is distributed to all subscribers of this data provider.
    /// Once a subscription is created, a subscriber will receive all data from the port and will respond independently of other subscribers.
    /// 
    /// To send data out over a serial port:
    /// 1. SendData(string/enum/byte)
    /// 
    /// To send and get data back synchronously
    /// 1. Transact Data
    /// </summary>
    [Serializable]
    public class SerialDataProvider : WorkItem, IDataProvider
    {
        /// <summary>
        /// Occurs when a Data Event from the serial port takes place..
        /// </summary>
        public event EventHandler<DataEventArgs<string>> DataReceived;
        
        public event EventHandler<DataEventArgs<string>> ResetEvent;

        private SerialPort _port;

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
                return int.Parse(_port.PortName.Replace("COM", ""));
            }
        }

        /// <summary>
        /// If ThrowTransactionError is set to false, the TransactData function will return the partial response when a timeout occurres.
        /// </summary>
        public bool ThrowTransactionErrors
        {
            get
            {
                return _throwTransactionErrors;
            }
            set
            {
                _throwTransactionErrors = value;
            }

        }
        
        /// <summary>
        /// Defines the last error that the data provide encountered
        /// </summary>
        public SerialDataStatus ErrorStatus = SerialDataStatus.NoError;

        private List<object> subscribers = new List<object>();

        /// <summary>
        /// This defaults to true, so a timeout in TransactData throws unless a caller turns it off.
        /// </summary>
        private bool _throwTransactionErrors = true;

        /// <summary>
        /// Provides an interface to a Serial Port with a default set of port settings
        /// </summary>
        /// <param name="COM_Port">Selected Com Port.</param>
        public SerialDataProvider(int COM_Port)
        {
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

            this._port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);

            this._port.DtrEnable = true;
            this._port.RtsEnable = true;
            // PinChanged is wired up, but its handler does nothing.
            this._port.PinChanged += new SerialPinChangedEventHandler(_port_PinChanged);
            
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
        public SerialDataProvider(string PortName, int BaudRate, int DataBits, Parity Parity, StopBits StopBits, Handshake Handshake)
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
            
            this._port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);

            this._port.DtrEnable = true;
            this._port.RtsEnable = true;
            
            this._port.PinChanged += new SerialPinChangedEventHandler(_port_PinChanged);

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
            string[] portNames = SerialPort.GetPortNames();

            foreach (string s in portNames)
            {
                if (portName == s) return true;
            }
            return false;
        }

        private void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (DataReceived != null)
            {
                try
                {
                    this.DataReceived(this, new DataEventArgs<string>(_port.ReadExisting()));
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
        /// Validates a port connection
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            try
            {
                // This does not lock, unlike the other Validate. A port that the constructor
                // already opened is used as it is and left open.
                if (this._port == null) return false;
                bool wasOpen = this._port.IsOpen;
                if (!wasOpen) this._port.Open();
                this._port.Write("\r");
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
        /// Validates a port connection
        /// </summary>
        /// <returns></returns>
        public bool Validate(string toValidate, int wait)
        {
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
                // Errors are not thrown. They only set ErrorStatus to IOError, and success resets
                // it to NoError.
                if (!this._port.IsOpen ) { this._port.Open(); }
                
                this._port.DiscardOutBuffer();
                this._port.Write(_toWrite);
                ErrorStatus = SerialDataStatus.NoError;
            }
            catch (Exception e)
            {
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
                
                this._port.DiscardOutBuffer();
                byte[] temp = new byte[1];
                temp[0] = _toWrite;
                this._port.Write(temp,0,1);
                ErrorStatus = SerialDataStatus.NoError;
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
            try
            {
                string sPortResponse = "";
                _port.DataReceived -= new SerialDataReceivedEventHandler(_port_DataReceived);

                if (!this._port.IsOpen ) { this._port.Open(); }
                this._port.DiscardInBuffer();

                Thread.Sleep(20);
                if (this._port.BytesToRead > 0 && corruptionCheck == true)
                {
                    ErrorStatus = SerialDataStatus.Streaming;
                    throw new Exception("A device is streaming on the port.");
                }

                this._port.DiscardInBuffer();
                this._port.Write(_toWrite);

                int start = Environment.TickCount;

                // The response is read until a carriage return arrives. Each poll is passed
                // straight to DataReceived, including empty strings, so subscribers see the
                // transaction traffic too.
                while (!sPortResponse.Contains("\r"))
                {
                    string temp = this._port.BytesToRead > 0 ? this._port.ReadExisting() : "";
                    sPortResponse = sPortResponse + temp;
                    Thread.Sleep(1);
                    if (DataReceived != null) DataReceived(this,new DataEventArgs<string>(temp));
                    // The limit is _timeOut milliseconds since the command was written.
                    if (Environment.TickCount - start > _timeOut)
                    {
                        // The handler is re-attached before the throw-or-return choice, so both
                        // timeout paths leave the listener active.
                        _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
                        if (_throwTransactionErrors == true)
                        {
                            Trace.WriteLine("Timeout: " + _timeOut);
                            Trace.WriteLine("Return: " + sPortResponse);
                            throw new Exception("The device did not respond.");
                        }
                        else
                        {
                            // When ThrowTransactionErrors is false, a timeout returns whatever
                            // partial data has arrived, possibly "", and ErrorStatus is left as it
                            // was.
                            return sPortResponse;
                        }
                    }
                }

                _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);

                if (corruptionCheck == true)
                {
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
                Trace.WriteLine("Exception@TransactData(string _toWrite,int _timeOut,bool corruptionCheck): " + e.ToString());
                // Any failure closes the port. The next SendData or TransactData opens it again.
                // The handler is removed and added, so it is attached once whichever step failed.
                _port.Close();
                _port.DataReceived -= new SerialDataReceivedEventHandler(_port_DataReceived);
                _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
                throw e;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _port.Close();
            Thread.Sleep(100);
            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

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
        /// Registers other objects to this port as "subscribers"
        /// </summary>
        /// <param name="subscriber"></param>
        public void Subscribe(object subscriber)
        {
            // Duplicates are ignored, so each object appears at most once.
            if (!this.subscribers.Contains(subscriber))
            {
                this.subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// Removes the subscriber from the port.
        /// </summary>
        /// <param name="subscriber"></param>
        public void Unsubscribe(object subscriber)
        {
            if (this.subscribers.Contains(subscriber))
            {
                this.subscribers.Remove(subscriber);
            }
        }

        public void Reset()
        {
            // Unlike the constructors, this does not set DtrEnable, RtsEnable or PinChanged again.
            // The port keeps its own settings, and DataReceived stays attached once.
            _port.Close();
            string PortName = _port.PortName;
            int BaudRate = _port.BaudRate;
            int DataBits = _port.DataBits;
            Parity Parity = _port.Parity;
            StopBits StopBits = _port.StopBits;
            Handshake Handshake = _port.Handshake;

            _port.Dispose();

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
        
        System.DateTime lastPinChange = DateTime.Now;

        private void _port_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            
        } 

        public void Close()
        {
            _port.Close();
        }


        #region IDataProvider Members


        /// <summary>
        /// This overload exists only for the interface. This class does not support the dataCount
        /// polling mode.
        /// </summary>
        public string TransactData(string _toWrite, int _timeOut, bool corruptionCheck, int dataCount)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
