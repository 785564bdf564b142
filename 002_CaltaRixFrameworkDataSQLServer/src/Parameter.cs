/*
 * Describes one named value passed to a database command, with a direction of input or output. The
 * constructors that take arguments set the name, value and direction. The parameterless
 * constructor leaves the name and value null and the direction at Input.
 */
using System;

namespace CaltaRix.Framework.Data.SQLServer
{
    public class Parameter
    {
        String _Name;
        Object _Value = null;
        Direction _Direction = Direction.Input;

        /// <summary>
        /// Backed by int, so Input is 0 and Output is 1. Casting any other int to this type still
        /// compiles and does not fail.
        /// </summary>
        public enum Direction :int
        {
            Input = 0, Output = 1
        }

        public Parameter() { }

        public Parameter(string name, object value)
        {
            this.Name = name;
            this.Value = value;
            this.ParameterDirection = Parameter.Direction.Input; //default
        }

        public Parameter(string name, object value, Parameter.Direction parameterDirection)
        {
            this.Name = name;
            this.Value = value;
            this.ParameterDirection = parameterDirection;
        }

        public string Name 
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// Typed as object, so a value of any type, or null, is stored as given with no conversion
        /// here.
        /// </summary>
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        public Parameter.Direction ParameterDirection
        {
            get
            {
                return _Direction; 
            }
            set
            {
                _Direction = value;
            }
        }
    }
}
