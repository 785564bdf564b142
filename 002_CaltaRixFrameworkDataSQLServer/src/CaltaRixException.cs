using System;

namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// Custom Exception That User As Application Level Exception Handling
    /// </summary>
    public class CaltaRixException : Exception
    {
        #region private Fields
        private string message;
        #endregion
        /// <summary>
        /// The Exception Message Property
        /// </summary>
        public new string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        /// <summary>
        /// CaltaRix Exception Initializer
        /// </summary>
        /// <param name="message"></param>
        public CaltaRixException(string message)
            : base(message)
        {
            Message = message;
        }
    }
}
