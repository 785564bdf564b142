/*
 * Holds a name and a mode string as a plain pair. Neither property checks its input, so any
 * string, including null, is stored exactly as given.
 */
using System;

namespace CaltaRix.Framework.Data
{
    internal class StoredProcedureParameter
    {
        String _Name;
        String _Mode;

        public StoredProcedureParameter()
        {
        }

        /// <summary>
        /// Assigns through the properties rather than the fields. The parameterless constructor
        /// leaves both values null.
        /// </summary>
        public StoredProcedureParameter(string name, string mode)
        {
            this.Name = name;
            this.Mode = mode;
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                _Mode = value;
            }
        }
    }
}
