using System;

using UnityEngine;

namespace Solvira.PatientManager
{
    ///<summary>
    /// This class represents an Incident result.
    /// </summary>
    [Serializable]
    public class Result
    {
        /// <summary>
        /// Type of the result, should be listed in the GetType() function.
        /// </summary>
        public string type;


        /// <summary>
        /// The default value of the result, cast to the specified type.
        /// </summary>
        public object @default;


        /// <summary>
        /// Specification of the unit, Settings.Units enum is a copy of UCUM code.
        /// Settings.unit_aliases is used to link usual strings to an enum.
        /// </summary>
        public string unit;


        /// <summary>
        /// The name that will be shown to the instructor.
        /// </summary>
        public string displayName;


        /// <summary>
        /// Current value of the result.
        /// </summary>
        private object _value;


        /// <summary>
        /// Returns a C# type from the JSON type result.
        /// </summary>
        /// <returns></returns>
        public Type GetType()
        {
            switch(type)
            {
                case "int":
                    return typeof(int);
                case "float":
                    return typeof(float);
                case "bool":
                    return typeof(bool);
                case "string":
                    return typeof(string);
                case "object":
                    return typeof(object);
            }
            // Logging instead of throwing keeps loading going, with an object type as the
            // fallback.
            Debug.LogError("Cannot convert " + type + " to a standard C# type, please add a new option.");

            return typeof(object);
        }


        /// <summary>
        /// The actual value that is handled by the software, set as default when not specified.
        /// </summary>
        public object value
        {
            // A null value reads as the default, so assigning null resets the result.
            get { return _value ?? @default; }
            set { _value = value; }
        }


        /// <summary>
        /// Returns an Units enum that represents the specified unit in the JSON.
        /// </summary>
        /// <returns></returns>
        public Settings.Units GetUnit()
        {
            // Custom is the fallback handed to the parser for an unmatched unit.
            return Utility.EnumParser.Parse(unit, Settings.Units.Custom);
        }


        /// <summary>
        /// Debug utility.
        /// </summary>
        public override string ToString()
        {
            // This prints the default, not the current value.
            return @default + " as " + type + "(" + GetType() + ")";
        }
    }
}
