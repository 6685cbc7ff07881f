using System;

namespace GalnoNex.Infrastructure.Interface.Measurement
{
    #region Enums

    /// <summary>
    /// The types of parameters currently supporeted by the manger.
    /// </summary>
    [Serializable]
    public enum ParameterType 
    {
        /// <summary>
        /// Members are serialized by their underlying value, so inserting or reordering members
        /// changes what already-stored values mean. New types go at the end.
        /// </summary>
        [ParameterTypeDescription("Pressure", true, true)]
        Pressure, 
        [ParameterTypeDescription("Temperature", true, false)]
        Temperature, 
        [ParameterTypeDescription("Mass Flow", true, true)]
        MassFlow, 
        [ParameterTypeDescription("Volumetric Flow", true, true)]
        VolumetricFlow, 
        [ParameterTypeDescription("Total ", true, false)]
        Total,
        [ParameterTypeDescription("Set Point", true, false)]
        SetPoint,
        [ParameterTypeDescription("Gas", false, false)]
        Gas
    };

    public enum AlarmType
    {
        /// <summary>
        /// None is last, so default(AlarmType) reads as High; a field that means no alarm starts at None.
        /// </summary>
        High,
        Low,
         None
    }
    #endregion
}
