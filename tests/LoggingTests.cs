/*
 * Exercises the logging types against SimulatedInstrument devices, whose polls compute readings
 * from the set point. LogDataHolder is checked for turning polls into pipe-separated lines,
 * relaying alarms and surviving an XML round trip. LogSchedule is checked for its timers and its
 * repeat arithmetic, and the device lists for their lookups. Each holder test collects the strings
 * raised by the holder's ValidPoll into a list, so polls are counted by counting lines. A holder
 * constructed with a device writes lines with no Bind call, while a deserialized holder has no
 * device until Bind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using GalnoNex.Devices.Simulated;
using GalnoNex.Infrastructure.Interface;
using GalnoNex.Infrastructure.Interface.Measurement;
using Xunit;

namespace GalnoNex.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// The default identifier "A@3" is what the XML test expects back as DeviceWorkItem;
        /// DeviceClass gives FindByDeviceType something to match.
        /// </summary>
        private static SimulatedInstrument Device(string name = "Dev", string id = "A@3", DeviceType type = DeviceType.Other) =>
            new SimulatedInstrument(name, id) { DeviceClass = type };

        /// <summary>
        /// The second list (Pressure, Temperature, MassFlow) fixes the column order of each line
        /// and the first picks which columns get values, so Temperature's column stays empty;
        /// ParamaeterListString lists the picks in their own order.
        /// </summary>
        private static LogDataHolder Holder(SimulatedInstrument dev, List<string> lines) =>
            Holder(new LogDataHolder(dev, new ParameterTypeList { ParameterType.MassFlow, ParameterType.Pressure },
                new ParameterTypeList { ParameterType.Pressure, ParameterType.Temperature, ParameterType.MassFlow }), lines);

        /// <summary>
        /// Accepts a holder built any way, including one just deserialized, and adds each line its
        /// ValidPoll raises to lines.
        /// </summary>
        private static LogDataHolder Holder(LogDataHolder holder, List<string> lines)
        {
            holder.ValidPoll += (sender, e) => lines.Add(e.Data);
            return holder;
        }

        [Fact]
        public void BoundHolderWritesLinesInMasterOrderAndRelaysAlarmsUntilUnbound()
        {
            SimulatedInstrument dev = Device();
            List<string> lines = new List<string>();
            List<MeasurementParameter> alarms = new List<MeasurementParameter>();
            LogDataHolder holder = Holder(dev, lines);
            holder.Alarm += (sender, e) => alarms.Add(e.Data);
            MeasurementParameter pressure = dev.GetCurrentMeasurement(ParameterType.Pressure);
            // With set point 100 the simulated pressure is 14.7 + 100 / 100 = 15.70, above this
            // high alarm of 15, so every poll from here on alarms.
            pressure.HighAlarmValue = new Alarm { value = 15 };
            dev.Set_SetPoint(100);

            dev.Poll();
            // Mass flow is 100 × 15.7 / 14.696 × 298.15 / 298.15 ≈ 106.83; the line is device
            // name, pressure, empty temperature, mass flow, then one more field and a time to
            // hundredths of a second.
            string fields = "Dev|" + pressure.CurrentValue + "||" + dev.GetCurrentMeasurement(ParameterType.MassFlow).CurrentValue + "|";
            Assert.StartsWith(fields, Assert.Single(lines));
            Assert.Matches(@"^[^|]+\|\d\d:\d\d:\d\d\.\d\d$", lines[0].Substring(fields.Length));
            // The pressure parameter alarmed, but the holder relays nothing before BindAlarm.
            Assert.Empty(alarms);
            Assert.Equal("Mass Flow, Pressure", holder.ParamaeterListString());

            holder.BindAlarm();
            dev.Poll();
            Assert.Same(pressure, Assert.Single(alarms));
            holder.UnBindAlarm();
            dev.Poll();
            Assert.Single(alarms);
            // Binding and unbinding alarms leaves line logging alone: three polls so far, three
            // lines.
            Assert.Equal(3, lines.Count);

            // After Unbind the holder ignores the device, so a fourth poll adds no line.
            holder.Unbind();
            dev.Poll();
            Assert.Equal(3, lines.Count);

            // A selected type that the poll lacks still gives its empty field.
            List<string> gasless = new List<string>();
            dev.MeasuredParameters.Remove(dev.GetCurrentMeasurement(ParameterType.Gas));
            ParameterTypeList types = new ParameterTypeList { ParameterType.Gas, ParameterType.MassFlow };
            // With Gas removed from the device, the selected Gas column is still written, empty,
            // ahead of mass flow.
            Holder(new LogDataHolder(dev, types, types), gasless);
            dev.Poll();
            Assert.StartsWith("Dev||" + dev.GetCurrentMeasurement(ParameterType.MassFlow).CurrentValue + "|", Assert.Single(gasless));
        }

        [Fact]
        public void XmlRoundTripKeepsListsAndWorkItemAndBindRejoinsTheDevice()
        {
            SimulatedInstrument dev = Device();
            LogDataHolder original = Holder(dev, new List<string>());
            XmlSerializer xml = new XmlSerializer(typeof(LogDataHolder));
            StringWriter text = new StringWriter();
            // The copy comes back with both parameter lists and the device's work item identifier,
            // but no device.
            xml.Serialize(text, original);

            List<string> lines = new List<string>();
            LogDataHolder copy = Holder((LogDataHolder)xml.Deserialize(new StringReader(text.ToString())), lines);
            Assert.Null(copy.Device);
            Assert.Equal(original.p, copy.p);
            Assert.Equal(original.master, copy.master);
            Assert.Equal("A@3", copy.DeviceWorkItem);

            // The set point is still 0, so pressure is 14.70, temperature's column is empty and
            // mass flow is 0.00; the original holder is still bound but writes to its own
            // discarded list.
            copy.Bind(dev);
            dev.Poll();
            Assert.StartsWith("Dev|14.70||0.00|", Assert.Single(lines));
        }

        [Fact]
        public void ScheduleTimerRaisesStartsAndStopsAndSkipsLateStarts()
        {
            DateTime now = DateTime.Now;
            LogSchedule once = new LogSchedule { Repeat = SchedRepeat.None, NextStart = now.AddSeconds(-1), NextStop = now.AddSeconds(1.5) };
            LogSchedule skipped = new LogSchedule { Repeat = SchedRepeat.Daily, NextStart = now.AddSeconds(-60), NextStop = now.AddHours(1) };
            LogSchedule late = new LogSchedule { Repeat = SchedRepeat.Daily, RunLate = true, NextStart = now.AddSeconds(-60), NextStop = now.AddHours(1) };
            // Slots are once's start, once's stop, skipped's start and late's start; Interlocked
            // and Volatile make increments from any thread visible to the waiting loop.
            int[] counts = new int[4];
            once.StartLogging += (s, e) => Interlocked.Increment(ref counts[0]);
            once.StopLogging += (s, e) => Interlocked.Increment(ref counts[1]);
            skipped.StartLogging += (s, e) => Interlocked.Increment(ref counts[2]);
            late.StartLogging += (s, e) => Interlocked.Increment(ref counts[3]);
            LogSchedule[] all = { once, skipped, late };
            try
            {
                foreach (LogSchedule schedule in all)
                    schedule.StartTimer();
                // Waits until once stops, about 1.5 s in, or 10 s at most; the further 1.3 s
                // leaves room for any second event that must not come.
                DateTime deadline = DateTime.Now.AddSeconds(10);
                while (Volatile.Read(ref counts[1]) == 0 && DateTime.Now < deadline)
                    Thread.Sleep(50);
                Thread.Sleep(1300);
            }
            finally
            {
                // Stopping in finally keeps the timers from firing after the test if the wait
                // throws.
                foreach (LogSchedule schedule in all)
                    schedule.StopTimer();
            }

            // A start one second past fires, a start 60 s past fires only with RunLate, and once
            // stops exactly once.
            Assert.Equal(new[] { 1, 1, 0, 1 }, counts);
            // A schedule with no repeat ends with NextStart at least 10 minutes before its old
            // value.
            Assert.True(once.NextStart <= now.AddSeconds(-1).AddMinutes(-10));
            // Both daily schedules advance NextStart by exactly one day, whether their late start
            // ran or was skipped.
            Assert.Equal(now.AddSeconds(-60).AddDays(1), skipped.NextStart);
            Assert.Equal(now.AddSeconds(-60).AddDays(1), late.NextStart);
        }

        /// <summary>
        /// January 31 plus one month is expected to give February 29, the last day of leap-year
        /// February, and the stop keeps its one-hour gap after the start.
        /// </summary>
        [Theory]
        [InlineData(SchedRepeat.Daily, "2024-01-31 08:00", "2024-02-01 08:00")]
        [InlineData(SchedRepeat.Weekly, "2024-01-31 08:00", "2024-02-07 08:00")]
        [InlineData(SchedRepeat.Monthly, "2024-01-31 08:00", "2024-02-29 08:00")]
        public void UpdateStartAndStopMoveByTheRepeat(SchedRepeat repeat, string from, string to)
        {
            DateTime time = DateTime.Parse(from);
            LogSchedule schedule = new LogSchedule { Repeat = repeat, NextStart = time, NextStop = time.AddHours(1) };
            schedule.UpdateStart();
            schedule.UpdateStop();
            Assert.Equal(DateTime.Parse(to), schedule.NextStart);
            Assert.Equal(DateTime.Parse(to).AddHours(1), schedule.NextStop);
        }

        [Fact]
        public void DeviceListsFindByTypeNameAndWorkItemOrGiveNothing()
        {
            SimulatedInstrument a = Device("A", "A@1", DeviceType.Cyvira16series);
            SimulatedInstrument b = Device("B", "B@2", DeviceType.MolBox);
            SimulatedInstrument c = Device("C", "C@3", DeviceType.Cyvira16series);
            IDeviceList list = new IDeviceList { a, b, c };

            // Matches come back in list order; a type no device has gives an empty result, and an
            // unknown name or identifier gives null.
            Assert.Equal(new IDevice[] { a, c }, DeviceList.FindByDeviceType(list, DeviceType.Cyvira16series));
            Assert.Empty(DeviceList.FindByDeviceType(list, DeviceType.Other));
            Assert.Same(b, list.FindByName("B"));
            Assert.Null(list.FindByName("D"));
            Assert.Same(c, list.FindByWorkItemIdentifier("C@3"));
            Assert.Null(list.FindByWorkItemIdentifier("D@4"));
        }
    }
}
