/*
 * Checks DeviceWrapper, which exposes a simulated device to the view layer, and ChartSeries, which
 * turns the wrapper's polls into chart points. Each Refresh polls the device and raises
 * OnPollCompleted with the frame, after any measurement overrides are applied. A ChartSeries built
 * on a wrapper adds one point per such event, so every chart test is driven through Refresh. Sim
 * creates a device on port 3 at 9600 baud, and Poll captures the frame produced by a single
 * Refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cyvira.Devices;
using Cyvira.Devices.Common;
using GalnoNex.Infrastructure.Interface.ViewItems;
using Xunit;

namespace GalnoNex.Tests
{
    public class ViewItemTests
    {
        private static SimulatedDevice Sim(string id = "A", bool controller = true) =>
            new SimulatedDevice(id, 3) { IsController = controller, Baud = 9600 };

        private static DeviceWrapper Wrap(SimulatedDevice device) => new DeviceWrapper { InternalDevice = device };

        /// <summary>
        /// The handler is attached for one Refresh only, so the returned frame is the one that call
        /// produced. It stays null if that call raises no event.
        /// </summary>
        private static DataFrame Poll(DeviceWrapper wrapper)
        {
            DataFrame frame = null;
            EventHandler<Cyvira.Devices.Common.Events.EventArgs<DataFrame>> handler = (o, e) => frame = e.Data;
            wrapper.OnPollCompleted += handler;
            wrapper.Refresh();
            wrapper.OnPollCompleted -= handler;
            return frame;
        }

        [Fact]
        public void WrapperTakesIdentityNameAndIconFromTheDevice()
        {
            SimulatedDevice device = Sim();
            DeviceWrapper wrapper = Wrap(device);
            // Identifier, port and baud come from the device, and the work item identifier joins
            // identifier and port as "A@3".
            Assert.Equal(("A", 3, 9600), (wrapper.DeviceIdentifier, wrapper.COMPort, wrapper.BaudRate));
            Assert.Equal("A@3", wrapper.WorkItemIdentifier);
            // Name is the device label followed by the identifier in parentheses. Setting Name
            // writes the label on the device.
            Assert.Equal("Simulated (A)", wrapper.Name);

            wrapper.Name = "Bench";
            Assert.Equal("Bench", device.Label);
            Assert.Equal("Bench (A)", wrapper.Name);

            // Without an icon of its own the wrapper still returns an Image, and an icon that is
            // set is returned as the same object.
            Assert.IsAssignableFrom<Image>(wrapper.Icon);
            Image icon = new Bitmap(1, 1);
            wrapper.Icon = icon;
            Assert.Same(icon, wrapper.Icon);
        }

        [Fact]
        public void OnlineStateAndItsChangesFollowTheDevice()
        {
            SimulatedDevice device = Sim();
            DeviceWrapper wrapper = Wrap(device);
            List<(object, bool)> changes = new List<(object, bool)>();
            wrapper.OnOnlineChanged += (o, e) => changes.Add((o, e.Data));

            // Each change of the device's online state is relayed with the wrapper, not the
            // device, as sender.
            device.IsOnline = false;
            Assert.False(wrapper.IsOnline);
            device.IsOnline = true;
            Assert.True(wrapper.IsOnline);
            Assert.Equal(new List<(object, bool)> { (wrapper, false), (wrapper, true) }, changes);
        }

        [Fact]
        public void SetPointTareAndTotalizerReachTheDevice()
        {
            DeviceWrapper meter = Wrap(Sim("M", false));
            // On a device that is not a controller, ChangeSetPoint leaves LastSetPoint null.
            meter.ChangeSetPoint(50);
            Assert.Null(meter.LastSetPoint);

            DeviceWrapper controller = Wrap(Sim());
            // On a controller the next poll reads 120 for both mass flow and set point, with a
            // total of 2.
            controller.ChangeSetPoint(120);
            Assert.Equal(120m, controller.LastSetPoint);
            DataFrame frame = Poll(controller);
            Assert.Equal((120m, 120m, 2m), (frame.MassFlow.Reading, frame.SetPoint.Reading, frame.Total.Reading));

            // Tare brings the flow reading to 0 but leaves the total at 2; ResetTotalizer then
            // zeroes the total.
            controller.Tare();
            frame = Poll(controller);
            Assert.Equal((0m, 2m), (frame.MassFlow.Reading, frame.Total.Reading));

            controller.ResetTotalizer();
            Assert.Equal(0m, Poll(controller).Total.Reading);
        }

        [Fact]
        public void RefreshRelaysEachPollThroughTheOverrides()
        {
            SimulatedDevice device = Sim();
            DeviceWrapper wrapper = Wrap(device);
            // Setting the same device again must not subscribe twice, as the single frame after
            // one Refresh shows.
            wrapper.InternalDevice = device;
            List<(object, DataFrame)> frames = new List<(object, DataFrame)>();
            wrapper.OnPollCompleted += (o, e) => frames.Add((o, e.Data));
            // The override replaces the pressure reading with 99, while other readings, such as
            // temperature at 25, keep the device's values.
            wrapper.MeasurementOverrideList.Add(new MeasurementOverride { Type = MeasurementType.Pressure, Reading = 99 });

            wrapper.Refresh();
            Assert.Same(wrapper, Assert.Single(frames).Item1);
            Assert.Equal(99m, frames[0].Item2.Pressure.Reading);
            Assert.Equal(25m, frames[0].Item2.Temperature.Reading);

            // After the wrapper moves to another device, polls of the old one no longer reach its
            // subscribers.
            wrapper.InternalDevice = Sim("B");
            device.Poll();
            Assert.Single(frames);
        }

        [Fact]
        public void CloseLoopParametersAndInfoListOnlyWhatTheDeviceMeasures()
        {
            SimulatedDevice device = Sim();
            device.HasPressure = false;
            device.ControlType = MeasurementType.MassFlow;
            DeviceWrapper wrapper = Wrap(device);

            // With pressure turned off, only the two flow types are offered for closed-loop
            // control, volumetric before mass.
            Assert.Equal(new List<MeasurementType> { MeasurementType.VolumetricFlow, MeasurementType.MassFlow }, wrapper.CloseLoopParameters);
            // Each scale entry is a value and its units, such as "500 SCCM", and the pressure
            // entry is missing for a device without pressure.
            Dictionary<string, string> info = wrapper.GetInfo();
            Assert.False(info.ContainsKey("Pressure Scale"));
            Assert.Equal("500 SCCM", info["Mass Scale"]);
            Assert.Equal("60 C", info["Temperature Scale"]);
            Assert.Equal("Mass Flow", info["Controlling"]);
            Assert.Equal("Air", info["Gas"]);
        }

        [Fact]
        public void DataContractRoundTripKeepsTheIdentity()
        {
            // After the round trip only the identity is checked: identifier, port, baud and the
            // work item identifier built from them.
            DataContractSerializer serializer = new DataContractSerializer(typeof(DeviceWrapper));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, Wrap(Sim()));
                stream.Position = 0;
                DeviceWrapper copy = (DeviceWrapper)serializer.ReadObject(stream);
                Assert.Equal(("A", 3, 9600, "A@3"), (copy.DeviceIdentifier, copy.COMPort, copy.BaudRate, copy.WorkItemIdentifier));
            }
        }

        [Fact]
        public void ChartSeriesAddsAPointPerPollAndKeepsTheLast301()
        {
            DeviceWrapper wrapper = Wrap(Sim());
            wrapper.ChangeSetPoint(12.5m);
            // Each Refresh adds a point whose X is a running count from 1 and whose Y is the
            // mass-flow reading as text, here the 12.5 set point.
            ChartSeries series = new ChartSeries(wrapper, MeasurementType.MassFlow);
            int raised = 0;
            series.OnPointsUpdated += (o, e) => raised++;

            for (int i = 0; i < 3; i++) wrapper.Refresh();
            List<ChartPoint> points = series.Series.ChartPoints;
            Assert.Equal(new float[] { 1, 2, 3 }, points.Select(p => p.XValue));
            Assert.All(points, p => Assert.Equal(12.5m.ToString(), p.YArray));
            // The caption is the wrapper name, the quantity, two spaces and the units in
            // parentheses.
            Assert.Equal("Simulated (A) Mass Flow  (SCCM)", series.Caption);

            // After 3 + 302 = 305 polls the series keeps only the last 301, with X values 5
            // through 305, while OnPointsUpdated fired on every poll.
            for (int i = 0; i < 302; i++) wrapper.Refresh();
            Assert.Equal(305, raised);
            Assert.Equal(301, points.Count);
            Assert.Equal((5f, 305f), (points[0].XValue, points[300].XValue));
        }

        [Fact]
        public void ChartSeriesReportsAQuantityTheDeviceDoesNotMeasure()
        {
            SimulatedDevice device = Sim();
            device.HasPressure = false;
            DeviceWrapper wrapper = Wrap(device);
            // Charting pressure on a device without it writes an error through Trace instead of
            // throwing, and adds no point.
            ChartSeries series = new ChartSeries(wrapper, MeasurementType.Pressure);
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            // The listener is removed in finally so that later tests do not write into this log.
            Trace.Listeners.Add(listener);
            try
            {
                wrapper.Refresh();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Error: Unable to display pressure on the chart. The device is not measuring pressure.", log.ToString());
            Assert.Empty(series.Series.ChartPoints);
        }

        [Fact]
        public void FPChartSeriesChartsFramesAndQueuesMeasurements()
        {
            // Frames from an FP device also add one point per Refresh, here a temperature of 25.
            DeviceWrapper wrapper = Wrap(new SimulatedDevice("F", 4) { IsFP = true });
            ChartSeries series = new ChartSeries(wrapper, MeasurementType.Temperature);
            int raised = 0;
            series.OnPointsUpdated += (o, e) => raised++;

            wrapper.Refresh();
            wrapper.Refresh();
            Assert.Equal(2, raised);
            Assert.Equal(new[] { (1f, "25"), (2f, "25") }, series.Series.ChartPoints.Select(p => (p.XValue, p.YArray)));
            Assert.Equal("Simulated (F) Temperature  (C)", series.Caption);

            // Each queued entry carries the value and two counts. Within an entry the second count
            // never exceeds the third, and the first entry's third item equals the second entry's
            // second item.
            Tuple<double, int, int>[] queued = series.MeasurementsAmountAndDuration.ToArray();
            Assert.Equal(2, queued.Length);
            Assert.All(queued, m => Assert.True(m.Item1 == 25 && m.Item2 <= m.Item3));
            Assert.Equal(queued[0].Item3, queued[1].Item2);
        }
    }
}
