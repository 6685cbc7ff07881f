/*
 * Models measured quantities: each MeasurementParameter holds a raw value string with its format,
 * units and scale, and raises Alarm when a quantitative value set through CurrentValue passes its
 * high or low limit. When an expression is set, reads of CurrentValue and Scale pass the number
 * through it, substituting it for the word "value" and evaluating with EvaluationService. Per-type
 * metadata comes from a ParameterTypeDescription attribute on each ParameterType member, read by
 * reflection in ParameterTypeList's static helpers. MeasurementParameterList keeps parameters by
 * type and renders them as one signed, space-separated line, while ParameterTypeList's own Add
 * rejects duplicate types.
 */
using System;
using Microsoft.Practices.CompositeUI.Utility;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;

namespace GalnoNex.Infrastructure.Interface.Measurement
{
    [Serializable]
    public class MeasurementParameter
    {
        #region events
        /// <summary>
        /// Raised inside the CurrentValue setter, at most once per limit per assignment, with the
        /// crossed limit object as data.
        /// </summary>
        public event EventHandler<DataEventArgs<Alarm>> Alarm;
        #endregion
        #region attributes
        ParameterType _type;
        ParameterType _subType;
        string _name;
        string _format;
        /// <summary>
        /// Raw text as last assigned; number formatting and expression translation happen only on
        /// read.
        /// </summary>
        string _currentValue;
        Alarm _highAlarmValue;
        Alarm _lowAlarmValue;
        string _units;
        /// <summary>
        /// Units and scale given at construction, kept so RevertUnits and RevertScale can restore
        /// them.
        /// </summary>
        string _originalUnits;
        double _scale;
        double _originalScale;
        /// <summary>
        /// Empty means values and scale are read back untranslated.
        /// </summary>
        string _expression = string.Empty;
        int _decimals;
        /// <summary>
        /// Result of the last alarm check; stays None until a quantitative value is assigned.
        /// </summary>
        AlarmType _atype = AlarmType.None;
        #endregion
        #region properties

        public AlarmType AlarmType
        {
            get { return _atype; }
        }

        public int Decimals
        {
            get { return _decimals; }
        }

        public double Scale
        {
            get
            {
                // The stored scale goes through the expression as well, so "value*1000" turns a
                // stored 0.002 into 2.
                if (_expression != string.Empty)
                    return TranslateValue(_scale);
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }

        public ParameterType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }


        public string CurrentValue
        {
            get
            {
                if (_expression != string.Empty)
                {
                    // If the raw text is not a number or translation fails, the raw text is
                    // returned unchanged.
                    try
                    {
                        return TranslateValue(Convert.ToDouble(_currentValue)).ToString(_format);
                    }
                    catch
                    {
                        return _currentValue;
                    }

                }
                   
                try
                {
                    // Parsing and formatting use the current culture: "3.14159" with format "F2"
                    // reads back as "3.14".
                    return Convert.ToDouble(_currentValue).ToString(_format);
                }
                catch
                {
                    return _currentValue;
                }
            }
            set
            {
                _currentValue = value;
                // Errors are swallowed and the text stays stored; a non-numeric quantitative value
                // ends with AlarmType None and raises no event.
                try
                {
                    if (ParameterTypeList.IsQuantatative(_type))
                    {
                        // Reset first so a value back inside the limits clears an earlier alarm.
                        _atype = AlarmType.None;

                        if (_highAlarmValue != null)
                        {
                            if (Convert.ToDouble(_currentValue) > _highAlarmValue.value)
                            {
                                _atype = AlarmType.High;

                                // Handlers run synchronously inside the setter, before the low
                                // limit is checked.
                                if (Alarm != null)
                                    Alarm(this, new DataEventArgs<Alarm>(_highAlarmValue));
                            }
                        }

                        // Low is checked after high, so with high 10, low 20 and value 15 both
                        // events fire and AlarmType ends as Low.
                        if (_lowAlarmValue != null)
                        {
                            if (Convert.ToDouble(_currentValue) < _lowAlarmValue.value)
                            {
                                _atype = AlarmType.Low;

                                if (Alarm != null)
                                    Alarm(this, new DataEventArgs<Alarm>(_lowAlarmValue));
                            }
                        }
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// do not set this property to set the alarm
        /// </summary>
        public Alarm HighAlarmValue
        {
            get
            {
                return _highAlarmValue;
            }
            set
            {
                // Takes effect at the next CurrentValue assignment; the current AlarmType is not
                // rechecked.
                _highAlarmValue = value;
            }
        }

        /// <summary>
        /// do not set this property to set the alarm
        /// </summary>
        public Alarm LowAlarmValue
        {
            get
            {
                return _lowAlarmValue;
            }
            set
            {
                _lowAlarmValue = value;
            }
        }

        public string Units
        {
            get { return _units; }
            set { _units = value; }
        }

        /// <summary>
        /// Returns the units given at construction, not the current Units.
        /// </summary>
        public string ScaleUnits
        {
            get { return _originalUnits; }
        }

        public string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        #endregion
        #region constructors
        /// <summary>
        /// No value is given, so until one is assigned CurrentValue reads back as zero in the given
        /// format, e.g. "0.00" for "F2".
        /// </summary>
        public MeasurementParameter(ParameterType type, string name, string format, string units, double scale, int decimals)
        {
            Type = type;
            Name = name;
            Units = units;
            _originalUnits = units;
            Format = format;            
            Scale = scale;
            _originalScale = scale;
            _decimals = decimals;
            
            
        }

        public MeasurementParameter(ParameterType type, string name, string format, string units, double value, double scale,int decimals)
        {
            Type = type;
            Name = name;
            Units = units;
            _originalUnits = units;
            Format = format;
            // Stored already formatted, so with "F1" a value of 2.36 is kept as "2.4"; no limits
            // exist yet, so no event can fire.
            CurrentValue = value.ToString(Format);
            Scale = scale;
            _originalScale = scale;
            _decimals = decimals;
   }
        #endregion
        #region methods

        /// <summary>
        /// Every "value" in the expression text is replaced by the number in invariant-culture form,
        /// then evaluated. For example, "value*1000" with 0.5 gives 500 under any culture.
        /// </summary>
        double TranslateValue(double value)
        {
            string translateString = _expression.Replace("value", value.ToString(CultureInfo.InvariantCulture));
            return EvaluationService.EvalToDouble(translateString);
 
        }

        public override string ToString()
        {
            // Shows the type's attribute description rather than the enum member name.
            return ParameterTypeList.GetDescription(_type);
        }

        /// <summary>
        /// Used for putting units back to their original state
        /// </summary>
        public void RevertUnits()
        {
            _units = _originalUnits;
        }

        /// <summary>
        /// Used for putting scale back to their original state
        /// </summary>
        public void RevertScale()
        {
            // Restores the raw stored scale; any expression still applies when Scale is read.
            _scale = _originalScale;
        }


        public ParameterType SubType
        {
            get
            {
                return _subType;
            }
            set
            {
                _subType = value;
            }
        }

        #endregion
    }

    [Serializable]
    public class Alarm
    {
        /// <summary>
        /// Compared strictly, so a value exactly equal to the limit raises no alarm.
        /// </summary>
        public double value;
        public Color color;
    }

    /// <summary>
    /// Expected on every ParameterType member; the reflection helpers index attributes[0], so a
    /// member without it throws.
    /// </summary>
    [Serializable]
    public class ParameterTypeDescription : Attribute
    {
        public string Description;
        public bool isQuantitive = false;
        public bool isControllable = false;
        public ParameterTypeDescription(string description, bool isQuantitive,bool conrollable)
        {
            Description = description;
            this.isQuantitive = isQuantitive;
            isControllable = conrollable;
        }
    }

    [Serializable]
    public class MeasurementParameterList : List<MeasurementParameter>
    {
        public new void Add(MeasurementParameter m)
        {
            base.Add(m);
        }

        public MeasurementParameter FindByType(ParameterType t)
        {
            // Returns the first parameter of that type, or null when none matches.
            return Find(delegate(MeasurementParameter p) { return p.Type == t; });
        }

        public ParameterTypeList GetTypeList()
        {
            ParameterTypeList list = new ParameterTypeList();

            for (int i = 0; i < Count; i++)
                list.Add(this[i].Type);

            return list;
        }

        public void SetByType(MeasurementParameter newParam)
        {
            // Replaces only the first parameter of the same type; if none matches, the list is
            // unchanged and newParam is not added.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Type == newParam.Type)
                {
                    this[i] = newParam;
                    return;
                }

            }
        }

        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < Count; i++)
            {
                if (ParameterTypeList.IsQuantatative(this[i].Type))
                {
                    
                    // Quantitative values are reparsed from their formatted text with the current
                    // culture and non-numeric text throws; values 5 and -2 with "F1" give "+5.0
                    // -2.0".
                    double value = Double.Parse(this[i].CurrentValue);
                    string sign = value >= 0 ? "+" : "";
                    s += sign + value.ToString(this[i].Format) + " ";
                    
                }
                else s+= this[i].CurrentValue + " ";
            }
            // Trim drops the trailing space; an empty list gives an empty string.
            return s.Trim();
        }
    }

    [Serializable]
    public class ParameterTypeList : List<ParameterType>
    {
        
       
  
        public ParameterTypeList()
        {
        
        }
        
        /// <summary>
        /// Fills through base.Add, so duplicates in the source collection are kept.
        /// </summary>
        public ParameterTypeList(IEnumerable<ParameterType> collection)
        {
            foreach (ParameterType p in collection)
                base.Add(p);
        }

        /// <summary>
        /// Duplicates throw here; LoadAllAvailable and the copy constructor bypass this check.
        /// </summary>
        public new void Add(ParameterType m)
        {
            if (Contains(m))
                throw new Exception("Parameter exists");
            base.Add(m);
        }

        public void LoadAllAvailable()
        {
            // Replaces all contents with every ParameterType member, in the order Enum.GetValues
            // returns them.
            this.Clear();
            foreach (ParameterType t in Enum.GetValues(typeof(ParameterType)))
            {
                base.Add(t);
            }
        }

        public List<ParameterType> FindAllByQuantitative(bool isQuantitative)
        {
            return FindAll(delegate(ParameterType p)
            {
                // Finds the enum member by name to read its attribute; a value with no named
                // member, such as a cast integer, leaves memInfo empty and indexing throws.
                System.Type type = p.GetType();
                System.Reflection.MemberInfo[] memInfo = type.GetMember(p.ToString());
                object[] attributes = memInfo[0].GetCustomAttributes(typeof(ParameterTypeDescription), false);
                return isQuantitative == ((ParameterTypeDescription)attributes[0]).isQuantitive;

            });
        }

        public List<ParameterType> FindAllByControllable(bool isControllable)
        {
            return FindAll(delegate(ParameterType p)
            {
                // Same reflection lookup as the quantitative filter, testing the controllable flag
                // instead.
                System.Type type = p.GetType();
                System.Reflection.MemberInfo[] memInfo = type.GetMember(p.ToString());
                object[] attributes = memInfo[0].GetCustomAttributes(typeof(ParameterTypeDescription), false);
                return isControllable == ((ParameterTypeDescription)attributes[0]).isControllable;

            });
        }

        public static ParameterType FindByDescription(string Description)
        {
            foreach (ParameterType t in Enum.GetValues(typeof(ParameterType)))
            {
                // Scans in enum order and returns the first member whose description matches
                // exactly, case included; with no match an Exception is thrown.
                if (GetDescription(t) == Description) return t;
            }
            throw new Exception("Couldn't find parameter");

        }

        /// <summary>
        /// Gets the description from the attributes of the member
        /// </summary>

        public static string GetDescription(ParameterType p)
        {


            System.Type type = p.GetType();
            System.Reflection.MemberInfo[] memInfo = type.GetMember(p.ToString());
            object[] attributes = memInfo[0].GetCustomAttributes(typeof(ParameterTypeDescription), false);
            return ((ParameterTypeDescription)attributes[0]).Description;
        }

        /// <summary>
        /// Decides whether CurrentValue assignments run alarm checks and whether the list's
        /// ToString adds a sign.
        /// </summary>
        public static bool IsQuantatative(ParameterType p)
        {
            System.Type type = p.GetType();
            System.Reflection.MemberInfo[] memInfo = type.GetMember(p.ToString());
            object[] attributes = memInfo[0].GetCustomAttributes(typeof(ParameterTypeDescription), false);
            return ((ParameterTypeDescription)attributes[0]).isQuantitive;
        }


    }

}
