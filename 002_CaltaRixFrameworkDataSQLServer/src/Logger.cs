/*
 * Logs an exception to a text file or to the Windows Application event log, then throws. All of
 * this happens inside the constructors. Two constructors read their settings from the app settings
 * and fall back to built-in defaults: AllowLogging, GenericMessage, WriteLogIn, SourceName and
 * LoggerPath. The other two take the same settings as arguments. Every constructor ends by
 * throwing. When logging is on, WriteLogger records the exception and a new exception is then
 * thrown. When it is off, the original exception or its message is thrown. Creating a Logger
 * therefore never yields an object; the call works as a log-and-throw statement.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// Custom Logger Class Which Can Be Customized as The User Needs
    /// </summary>
    public class Logger
    {
        #region Public Enumerator
        /// <summary>
        /// Custom Enumerator For Letting The User Determine Location Of the Logging.COnfigurable
        /// </summary>
        public enum WriterType
        {
            /// <summary>
            /// Text is 0, so the writer type is Text until a constructor sets something else. A
            /// non-empty WriteLogIn app setting is turned into one of these two values by
            /// SharedMethod.Parse.
            /// </summary>
            Text = 0,
            WindowsEvent = 1,
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// These backing fields start at their defaults: Text, null and false. Only the
        /// constructors fill them, so WriteLogger sees whatever the chosen constructor stored.
        /// </summary>
        private WriterType writeLogIn;
        private string loggerPath;
        private bool allowLogging;
        private string sourceName;
        private string genericMessage;
        #endregion
        #region Public Properties
        /// <summary>
        /// Writer Type Gets or Sets The Value Of Location Of The Logging
        /// </summary>
        public WriterType WriteLogIn
        {
            get
            {
                return writeLogIn;
            }

            set
            {
                writeLogIn = value;
            }
        }

        /// <summary>
        /// If The User Determined The Wrinting Method To .Txt Format
        /// This Will Get The Path Of The Log File
        /// </summary>
        public string LoggerPath
        {
            get
            {
                return loggerPath;
            }

            set
            {
                loggerPath = value;
            }
        }

        /// <summary>
        /// Gets Or Sets the Value of whether to Allow Logging Or Not
        /// </summary>
        public bool AllowLogging
        {
            get
            {
                return allowLogging;
            }

            set
            {
                allowLogging = value;
            }
        }

        /// <summary>
        /// Main Source Name For Windows Event Log Source
        /// </summary>
        public string SourceName
        {
            get
            {
                return sourceName;
            }

            set
            {
                sourceName = value;
            }
        }

        /// <summary>
        /// The Message That Would Be Throwned As An Exception Instead of the Original Exception Message
        /// </summary>
        public string GenericMessage
        {
            get
            {
                return genericMessage;
            }

            set
            {
                genericMessage = value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Logger Constructor
        /// </summary>
        /// <param name="exception"></param>
        public Logger(CaltaRixException exception)
        {
            // A new instance starts with AllowLogging false, so this block always runs and the
            // AllowLogging app setting alone decides. A missing, empty or unparsable value leaves
            // allow false. bool.TryParse ignores case, so "True" and "true" both turn logging on,
            // while "yes" leaves it off.
            if (!AllowLogging)
            {
                bool allow = false;
                if (ConfigurationManager.AppSettings["AllowLogging"] != null)
                {
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AllowLogging"].ToString()))
                    {
                        bool.TryParse(ConfigurationManager.AppSettings["AllowLogging"].ToString(), out allow);
                    }
                }
                AllowLogging = allow;
            }
            // The remaining settings are read only when logging is on. With logging off, the
            // constructor just rethrows and never touches the file or the event log.
            if (AllowLogging)
            {
                // A missing key and an empty value fall back to the same built-in text, so
                // GenericMessage is never null or empty on this path.
                if (ConfigurationManager.AppSettings["GenericMessage"] != null)
                {
                    if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["GenericMessage"].ToString()))
                    {
                        GenericMessage = ConfigurationManager.AppSettings["GenericMessage"].ToString();
                    }
                    else
                    {
                        GenericMessage = "Error Through the last request";
                    }
                }
                else
                {
                    GenericMessage = "Error Through the last request";
                }
                // A missing or empty WriteLogIn falls back to Text. A non-empty value is handed to
                // SharedMethod.Parse exactly as written in the config.
                if (ConfigurationManager.AppSettings["WriteLogIn"] != null)
                {
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["WriteLogIn"].ToString()))
                    {
                        WriteLogIn = SharedMethod.Parse<WriterType>(ConfigurationManager.AppSettings["WriteLogIn"].ToString());
                    }
                    else
                    {
                        WriteLogIn = WriterType.Text;
                    }
                }
                else
                {
                    WriteLogIn = WriterType.Text;
                }
                // SourceName and LoggerPath are still null on a new instance, so these checks
                // always pass and the app settings or the defaults are used.
                if (string.IsNullOrEmpty(SourceName))
                {
                    if (ConfigurationManager.AppSettings["SourceName"] != null)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["SourceName"])))
                        {
                            SourceName = ConfigurationManager.AppSettings["SourceName"].ToString();
                        }
                        else
                        {
                            SourceName = "CaltaRix.Framework.Data.SQLServer";
                        }
                    }
                    else
                    {
                        SourceName = "CaltaRix.Framework.Data.SQLServer";
                    }
                }
                if (string.IsNullOrEmpty(LoggerPath))
                {
                    if (ConfigurationManager.AppSettings["LoggerPath"] != null)
                    {
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["LoggerPath"].ToString()))
                        {
                            LoggerPath = ConfigurationManager.AppSettings["LoggerPath"].ToString();
                        }
                        else
                        {
                            // With an empty or missing LoggerPath setting, the log goes to a file
                            // named Logger.log, joined with a backslash onto
                            // SharedMethod.AssemblyDirectory.
                            LoggerPath = SharedMethod.AssemblyDirectory + "\\Logger.log";
                        }
                    }
                    else
                    {
                        LoggerPath = SharedMethod.AssemblyDirectory + "\\Logger.log";
                    }
                }
            }

            // Both branches throw, so construction never finishes. With logging on, the caller
            // receives a plain Exception holding only GenericMessage and no inner exception. The
            // original message reaches the log but not the caller.
            if (AllowLogging)
            {
                WriteLogger(exception);
                throw new Exception(GenericMessage);
            }
            else
            {
                // With logging off, the same exception object is rethrown. Because it is thrown
                // with throw exception, its stack trace restarts at this constructor.
                throw exception;
            }
        }

        /// <summary>
        /// Takes any exception and follows the same config-driven path. A CaltaRixException
        /// argument on its own binds to the earlier overload instead, because C# prefers the more
        /// specific parameter type.
        /// </summary>
        public Logger(Exception exception)
        {
            // This follows the same rules as the CaltaRixException overload. On a new instance
            // AllowLogging is always false, so the config file decides.
            if (!AllowLogging)
            {
                bool allow = false;
                if (ConfigurationManager.AppSettings["AllowLogging"] != null)
                {
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AllowLogging"].ToString()))
                    {
                        bool.TryParse(ConfigurationManager.AppSettings["AllowLogging"].ToString(), out allow);
                    }
                }
                AllowLogging = allow;
            }
            if (AllowLogging)
            {
                if (ConfigurationManager.AppSettings["GenericMessage"] != null)
                {
                    if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["GenericMessage"].ToString()))
                    {
                        GenericMessage = ConfigurationManager.AppSettings["GenericMessage"].ToString();
                    }
                    else
                    {
                        GenericMessage = "Error Through the last request";
                    }
                }
                else
                {
                    GenericMessage = "Error Through the last request";
                }
                if (ConfigurationManager.AppSettings["WriteLogIn"] != null)
                {
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["WriteLogIn"].ToString()))
                    {
                        WriteLogIn = SharedMethod.Parse<WriterType>(ConfigurationManager.AppSettings["WriteLogIn"].ToString());
                    }
                    else
                    {
                        WriteLogIn = WriterType.Text;
                    }
                }
                else
                {
                    WriteLogIn = WriterType.Text;
                }
                if (string.IsNullOrEmpty(SourceName))
                {
                    if (ConfigurationManager.AppSettings["SourceName"] != null)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["SourceName"])))
                        {
                            SourceName = ConfigurationManager.AppSettings["SourceName"].ToString();
                        }
                        else
                        {
                            SourceName = "CaltaRix.Framework.Data.SQLServer";
                        }
                    }
                    else
                    {
                        SourceName = "CaltaRix.Framework.Data.SQLServer";
                    }
                }
                if (string.IsNullOrEmpty(LoggerPath))
                {
                    if (ConfigurationManager.AppSettings["LoggerPath"] != null)
                    {
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["LoggerPath"].ToString()))
                        {
                            LoggerPath = ConfigurationManager.AppSettings["LoggerPath"].ToString();
                        }
                        else
                        {
                            LoggerPath = SharedMethod.AssemblyDirectory + "\\Logger.log";
                        }
                    }
                    else
                    {
                        LoggerPath = SharedMethod.AssemblyDirectory + "\\Logger.log";
                    }
                }
            }

            if (AllowLogging)
            {
                // The message logged here passes through WriteLogger(Exception), which keeps only
                // exception.Message.
                WriteLogger(exception);
                throw new Exception(GenericMessage);
            }
            else
            {
                throw exception;
            }
        }

        /// <summary>
        /// Logs with the settings given as arguments instead of the app settings.
        /// </summary>
        public Logger(Exception exception, bool allowLogging = false, string loggerPath = "", string sourceName = "CaltaRix.Framework.Data.SQLServer", WriterType writeLogIn = WriterType.Text)
        {
            // These overloads skip the app settings entirely; every value comes from the
            // arguments. When only an exception is passed, C# picks the one-parameter constructor
            // instead, because it prefers a candidate with no omitted optional arguments. The
            // defaults here therefore apply only when at least one more argument is given.
            SourceName = sourceName;
            AllowLogging = allowLogging;
            WriteLogIn = writeLogIn;
            // With the default empty loggerPath, the Text writer has no file to append to.
            // File.AppendAllText throws, the catch in WriteLogger tries the same empty path again,
            // and that second exception leaves WriteLogger before the throw below is reached.
            LoggerPath = loggerPath;
            if (AllowLogging)
            {
                WriteLogger(exception);
                throw new Exception(GenericMessage);
            }
            else
            {
                // With logging off, only the message survives. A new plain Exception is thrown, so
                // the original type and stack trace are dropped.
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Logs with the settings given as arguments instead of the app settings.
        /// </summary>
        public Logger(CaltaRixException exception, bool allowLogging = false, string loggerPath = "", string sourceName = "CaltaRix.Framework.Data.SQLServer", WriterType writeLogIn = WriterType.Text)
        {
            SourceName = sourceName;
            AllowLogging = allowLogging;
            WriteLogIn = writeLogIn;
            LoggerPath = loggerPath;
            if (AllowLogging)
            {
                WriteLogger(exception);
                // Unlike the Exception overload, this one throws a CaltaRixException in both
                // branches, so callers catching CaltaRixException still catch what comes out.
                throw new CaltaRixException(GenericMessage);
            }
            else
            {
                throw new CaltaRixException(exception.Message);
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Writes Log Base On The Provided Information
        /// </summary>
        /// <param name="exception"></param>
        public void WriteLogger(CaltaRixException exception)
        {
            try
            {
                // A null exception writes nothing and returns without error.
                if (exception != null)
                {
                    // A WriteLogIn value other than Text or WindowsEvent matches no case, and
                    // nothing is written.
                    switch (WriteLogIn)
                    {
                        case WriterType.Text:
                            // Each entry starts on a new line with a separator. Then come the
                            // error text, the source name and the local time, for example "Error :
                            // Timeout", "Source Name : CaltaRix.Framework.Data.SQLServer", "Time
                            // and Date : " followed by DateTime.Now in the current culture's
                            // format.
                            File.AppendAllText(LoggerPath, Environment.NewLine + " ===================================== " + Environment.NewLine + "Error : " + exception.Message + Environment.NewLine + "Source Name : " + SourceName + Environment.NewLine + "Time and Date : " + DateTime.Now);
                            break;
                        case WriterType.WindowsEvent:
                            EventLog eventLog = new EventLog();

                            // If checking or creating the source, or writing the entry, throws,
                            // the catch below records that failure in the text file instead.
                            if (!EventLog.SourceExists(SourceName))
                            {
                                // New sources are registered under the Application log, and the
                                // entry is then written under SourceName.
                                EventLog.CreateEventSource(SourceName, "Application");
                            }
                            eventLog.Source = SourceName;
                            eventLog.EnableRaisingEvents = true;
                            eventLog.WriteEntry(exception.Message, EventLogEntryType.Error);
                            // Disposed here: Mono's event log crashes the process when its finalizer closes it.
                            eventLog.Dispose();
                            break;
                    }
                }
            }
            catch (Exception writeException)
            {
                // This fallback always writes to the text file, whatever WriteLogIn is. It records
                // the message of the write failure, not the original exception. If this append
                // also fails, its exception leaves WriteLogger.
                File.AppendAllText(LoggerPath, Environment.NewLine + " ===================================== " + Environment.NewLine + "Error : " + writeException.Message + Environment.NewLine + "Source Name : " + SourceName + Environment.NewLine + "Time and Date : " + DateTime.Now);
            }
        }
        /// <summary>
        /// Overloaded Version Of The Write Logger Method
        /// </summary>
        /// <param name="exception"></param>
        public void WriteLogger(Exception exception)
        {
            // Only the message is carried into the new CaltaRixException, so the original type,
            // stack trace and inner exceptions are not logged.
            WriteLogger(new CaltaRixException(exception.Message));
        }
        #endregion
    }
}
