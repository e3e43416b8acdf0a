/*
 * Two exception types that carry only a message, passed unchanged to the base Exception class.
 */
using System;

namespace Solvira.PatientManager
{
    public class InvalidTypeException : Exception
    {
        public InvalidTypeException(string message) : base(message) {}
    }

    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message) {}
    }
}
