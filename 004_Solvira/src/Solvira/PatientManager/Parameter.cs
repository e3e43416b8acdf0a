using System;
using System.Collections.Generic;

using UnityEngine;

namespace Solvira.PatientManager
{
    /// <summary>
    /// This class represents an Incident parameter, such as curve duration.
    /// </summary>
    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Type of the parameter, should be listed in the GetType() function.
        /// </summary>
        public string type;


        /// <summary>
        /// The default value of the parameter, cast to the specified type.
        /// </summary>
        public object @default;


        /// <summary>
        /// Current value of the parameter.
        /// </summary>
        private object _value;


        /// <summary>
        /// The actual value that is handled by the software, set as default when not specified.
        /// </summary>
        public object value
        {
            // Setting null clears the stored value, so reads fall back to the default again; the
            // default is never overwritten by a write.
            get { return _value ?? @default; }
            set { _value = value; }
        }


        /// <summary>
        /// For numerical values, represents the smallest accepted value.
        /// </summary>
        public float min;


        /// <summary>
        /// For numerical values, represents the largest accepted value.
        /// </summary>
        public float max;


        /// <summary>
        /// Specification of the unit, Settings.Units enum is a copy of UCUM code.
        /// Settings.unit_aliases is used to link usual strings to an enum.
        /// </summary>
        public string unit;


        /// <summary>
        /// The name that will be shown on the interface.
        /// </summary>
        public string displayName;


        /// <summary>
        /// Specifies the steps of the numerical value, -1f will use whatever fits best
        /// </summary>
        public float step = -1f;


        /// <summary>
        /// List of options for the user on the interface.
        /// </summary>
        public Dictionary<string, string> options;


        /// <summary>
        /// Returns a C# type from the JSON type parameter.
        /// </summary>
        /// <returns></returns>
        public Type GetType()
        {
            // This maps the JSON type string and is the method ToString calls, so it reports the
            // declared type rather than the runtime class of the stored value.
            switch(type)
            {
                // Matching is exact and case-sensitive, so "Int" or "integer" falls through to the
                // error branch.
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
            // An unknown or null type is logged but not thrown, so callers always receive a Type
            // and treat the value as object.
            Debug.LogError("Cannot convert " + type + " to a standard C# type, please add a new option.");

            return typeof(object);
        }


        /// <summary>
        /// Returns an Units enum that represents the specified unit in the JSON.
        /// </summary>
        /// <returns></returns>
        public Settings.Units GetUnit()
        {
            // Custom is the fallback handed to the parser for a unit string it cannot match.
            return Utility.EnumParser.Parse(unit, Settings.Units.Custom);
        }


        /// <summary>
        /// Debug utility.
        /// </summary>
        public override string ToString()
        {
            // The value shown here may be the default when nothing has been set.
            return value + " as " + type + "(" + GetType() + ")";
        }
    }
}
