using System;

namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// Custom Exception That User As Application Level Exception Handling
    /// </summary>
    public class CaltaRixException : Exception
    {
        #region private Fields
        /// <summary>
        /// The base class never receives this text, because the constructor does not pass it to the
        /// base Exception constructor.
        /// </summary>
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
        {
            // The message lives only in this class's own field; Exception.Message keeps the
            // framework default.
            Message = message;
        }
    }
}
