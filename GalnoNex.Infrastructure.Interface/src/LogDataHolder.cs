using System;
using Microsoft.Practices.CompositeUI.Utility;
using GalnoNex.Infrastructure.Interface.Measurement;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// Device is excluded from XML, so after deserialization only _deviceWorkItem is left; call
    /// Bind(IDevice) with the matching device before use.
    /// </summary>
    [Serializable()]
    public class LogDataHolder
    {
        public event EventHandler<DataEventArgs<string>> ValidPoll;
        public event EventHandler<DataEventArgs<MeasurementParameter>> Alarm;

        [System.Xml.Serialization.XmlIgnore()]
        public IDevice Device;
        public ParameterTypeList p;
        public ParameterTypeList master;
        public string _deviceWorkItem;

        public string DeviceWorkItem
        {
            get {
                return _deviceWorkItem;
            }
        }

        public LogDataHolder() { }
        public LogDataHolder(IDevice _dev, ParameterTypeList _par, ParameterTypeList _master)
        {
            Device = _dev;
            // Keep the identifier in a public field so it survives XML serialization.
            // DeviceWorkItem has no setter, so XmlSerializer skips it.
            _deviceWorkItem = _dev.WorkItemIdentifier;
            p = _par;
            master = _master;
            Bind();
        }

        /// <summary>
        /// Each call adds another handler, so calling it twice gives two lines per poll.
        /// </summary>
        public void Bind()
        {
            Device.ValidPoll += new EventHandler<DataEventArgs<MeasurementParameterList> >(d_ValidPoll);
        }

        public void Bind(IDevice _dev)
        {
            Device = _dev;
            _deviceWorkItem = _dev.WorkItemIdentifier;
            Device.ValidPoll += new EventHandler<DataEventArgs<MeasurementParameterList> >(d_ValidPoll);
        }

        private void d_Alarm(object sender, DataEventArgs<MeasurementParameter> e)
        {
            if (Alarm != null)
                Alarm(sender, e);
        }

        /// <summary>
        /// Removing a handler that was never added does nothing, so this is fine even if BindAlarm
        /// never ran.
        /// </summary>
        public void Unbind()
        {
            Device.ValidPoll -= new EventHandler<DataEventArgs<MeasurementParameterList>>(d_ValidPoll);
            Device.Alarm -= new EventHandler<DataEventArgs<MeasurementParameter>>(d_Alarm);
        }

        public void BindAlarm()
        {
            Device.Alarm += new EventHandler<DataEventArgs<MeasurementParameter>>(d_Alarm);
        }

        public void UnBindAlarm()
        {
            Device.Alarm -= new EventHandler<DataEventArgs<MeasurementParameter>>(d_Alarm);
        }

        /// <summary>
        /// Builds one line: the device name, then one field for each type in master in master's
        /// order, then the date and time. A type not in p, or missing from the poll, gives an empty
        /// field.
        /// </summary>
        private void d_ValidPoll(object sender, DataEventArgs<MeasurementParameterList> e)
        {
            if (ValidPoll != null)
            {
                string output = Device.Name;
                MeasurementParameter m;

                foreach (ParameterType t in master)
                {
                    if (!p.Contains(t))
                        output = output + "|";
                    else
                    {
                        m = e.Data.FindByType(t);
                        if (m != null)
                        {
                            output = output + "|" + m.CurrentValue;
                        }
                        else
                            output = output + "|";
                    }
                }

                // "d" is the current culture's short date. The time is 24-hour with hundredths.
                // For example, device A with values 1.5 and 2 and one unselected type in between
                // gives "A|1.5||2|<date>|13:05:09.42". The clock is read once, so both belong to
                // the same moment.
                DateTime now = DateTime.Now;
                output = output + "|" + now.ToString("d") + "|" + now.ToString("HH:mm:ss.ff");

                ValidPoll(this, new DataEventArgs<string>(output));
            }
        }

        public string ParamaeterListString()
        {
            string s = "";
            foreach (ParameterType t in p)
            {
                s += ", " + ParameterTypeList.GetDescription(t);
            }

            // Substring(2) drops the leading ", ", so types X and Y give "X, Y". An empty p gives "".
            return s.Length > 0 ? s.Substring(2) : s;
        }

        public override string ToString()
        {
            return "data holder for " + Device.Name;
        }
    }
}
