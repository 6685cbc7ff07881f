/*
 * Exercises the measurement parameter model: how a parameter formats, converts and localizes the
 * value written to it, when it raises high and low alarms, and how scale and units revert. It also
 * covers how the parameter list and the type list find, replace, format and reject repeated
 * entries. Each test builds its own parameters, mostly through Flow, so the tests share no
 * objects. The one shared setting is the thread culture, which the first test switches and then
 * restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using GalnoNex.Infrastructure.Interface.Measurement;
using Xunit;

namespace GalnoNex.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Builds a mass-flow parameter with format "0.00", units SCCM, the given value, a scale of
        /// 500 and a last argument of 2. The revert test expects 500 and SCCM to come back as the
        /// construction values.
        /// </summary>
        private static MeasurementParameter Flow(double value) =>
            new MeasurementParameter(ParameterType.MassFlow, "Mass Flow", "0.00", "SCCM", value, 500, 2);

        [Fact]
        public void CurrentValueIsFormattedAndTranslatedThroughItsExpression()
        {
            // The value 1.236 is shown through the "0.00" format, so it rounds to "1.24".
            MeasurementParameter flow = Flow(1.236);
            Assert.Equal("1.24", flow.CurrentValue);

            flow.CurrentValue = "0.5";
            // Once the expression is set, the stored 0.5 reads back as 0.5*1000 = 500, formatted
            // as "500.00". The scale of 500 goes through the same expression to 500000.
            flow.Expression = "value*1000";
            Assert.Equal("500.00", flow.CurrentValue);
            Assert.Equal(500000, flow.Scale);

            // Text that does not parse as a number is kept and returned as written, with no format
            // or expression applied.
            flow.CurrentValue = "n/a";
            Assert.Equal("n/a", flow.CurrentValue);

            // The culture is saved and restored in finally, so a failing assertion cannot leave
            // de-DE on the thread for later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Under de-DE the comma is the decimal separator, both for parsing "0,5" and for
                // formatting 500 as "500,00".
                flow.CurrentValue = "0,5";
                Assert.Equal("500,00", flow.CurrentValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AlarmsFireBeyondTheirThresholdsAndLowWins()
        {
            MeasurementParameter flow = Flow(0);
            List<double> raised = new List<double>();
            // The handler records the threshold of the alarm that fired, not the reading, which is
            // why the expected list holds 10 and 2.
            flow.Alarm += (sender, e) => raised.Add(e.Data.value);
            flow.HighAlarmValue = new Alarm { value = 10 };
            flow.LowAlarmValue = new Alarm { value = 2 };

            // A reading equal to the high threshold of 10 is not an alarm. Only 11, strictly above
            // it, is, and 1 falls below the low threshold of 2.
            flow.CurrentValue = "10";
            Assert.Equal(AlarmType.None, flow.AlarmType);
            flow.CurrentValue = "11";
            Assert.Equal(AlarmType.High, flow.AlarmType);
            flow.CurrentValue = "1";
            Assert.Equal(AlarmType.Low, flow.AlarmType);
            // Two alarms are recorded, the high one at 11 and the low one at 1. The reading of 10
            // raised none.
            Assert.Equal(new List<double> { 10, 2 }, raised);

            // A Gas parameter with a high threshold of 1 reports no alarm and raises none even at
            // 5, so the recorded count stays at 2.
            MeasurementParameter gas = new MeasurementParameter(ParameterType.Gas, "Gas", "", "", 0, 0) { HighAlarmValue = new Alarm { value = 1 } };
            Assert.Equal(AlarmType.None, gas.AlarmType);
            gas.Alarm += (sender, e) => raised.Add(-1);
            gas.CurrentValue = "5";
            Assert.Equal(2, raised.Count);
            Assert.Equal(AlarmType.None, gas.AlarmType);
        }

        [Fact]
        public void RevertRestoresScaleAndUnitsFromConstruction()
        {
            // Scale and units are changed after construction, and the two revert calls bring back
            // the constructor's 500 and SCCM. ScaleUnits follows the reverted Units.
            MeasurementParameter flow = Flow(1);
            flow.Scale = 1000;
            flow.Units = "SLPM";
            flow.RevertScale();
            flow.RevertUnits();
            Assert.Equal(500, flow.Scale);
            Assert.Equal("SCCM", flow.Units);
            Assert.Equal("SCCM", flow.ScaleUnits);
        }

        [Fact]
        public void ParameterListFindsSetsListsAndSigns()
        {
            MeasurementParameterList list = new MeasurementParameterList
            {
                new MeasurementParameter(ParameterType.Pressure, "Pressure", "0.0", "PSIA", -1.5, 160, 1),
                Flow(2),
                new MeasurementParameter(ParameterType.Gas, "Gas", "", "", 0, 0) { CurrentValue = "Air" }
            };
            // ToString joins the formatted values with spaces and puts a plus sign in front of a
            // positive number, as in "+2.00". The negative pressure keeps its minus, and the gas
            // text gets no sign.
            Assert.Equal("-1.5 +2.00 Air", list.ToString());
            Assert.Null(list.FindByType(ParameterType.Temperature));

            MeasurementParameter replacement = Flow(3);
            // SetByType replaces the entry of the same type in place, so FindByType returns the
            // new object.
            list.SetByType(replacement);
            Assert.Same(replacement, list.FindByType(ParameterType.MassFlow));
            // A type not yet in the list, Total here, is not added by SetByType, so the count
            // stays at 3.
            list.SetByType(new MeasurementParameter(ParameterType.Total, "Total", "0", "SCC", 1, 1, 0));
            Assert.Equal(3, list.Count);
            // GetTypeList returns the types in list order.
            Assert.Equal(new List<ParameterType> { ParameterType.Pressure, ParameterType.MassFlow, ParameterType.Gas }, list.GetTypeList());

            // Add itself accepts a second mass-flow parameter. The duplicate is only reported when
            // GetTypeList runs, with the message "Parameter exists".
            list.Add(Flow(4));
            Assert.Equal("Parameter exists", Assert.Throws<Exception>(() => list.GetTypeList()).Message);
        }

        [Fact]
        public void TypeListKeepsEachTypeOnceAndFindsByAttributes()
        {
            // ParameterTypeList throws when asked to add a type it already holds.
            ParameterTypeList types = new ParameterTypeList { ParameterType.Gas };
            Assert.Throws<Exception>(() => types.Add(ParameterType.Gas));

            // After LoadAllAvailable the list has one entry per ParameterType value, even though
            // Gas was already present.
            types.LoadAllAvailable();
            Assert.Equal(Enum.GetValues(typeof(ParameterType)).Length, types.Count);
            // Of all types, only Gas is not quantitative. Only Pressure, MassFlow and
            // VolumetricFlow, in that order, are controllable.
            Assert.Equal(new List<ParameterType> { ParameterType.Gas }, types.FindAllByQuantitative(false));
            Assert.Equal(new List<ParameterType> { ParameterType.Pressure, ParameterType.MassFlow, ParameterType.VolumetricFlow }, types.FindAllByControllable(true));

            // FindByDescription matches the description text case-sensitively: the lowercase
            // spelling throws "Couldn't find parameter".
            Assert.Equal(ParameterType.VolumetricFlow, ParameterTypeList.FindByDescription("Volumetric Flow"));
            Assert.Equal("Couldn't find parameter", Assert.Throws<Exception>(() => ParameterTypeList.FindByDescription("volumetric flow")).Message);
        }
    }
}
