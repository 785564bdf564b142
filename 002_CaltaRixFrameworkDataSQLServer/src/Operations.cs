using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// a class that deal with sql database
    /// </summary>
    public partial class Operations
    {
        private bool _AutoValidat;

        /// <summary>
        /// When true, the object-mapping overloads check objectToMap against its AutoValidation
        /// attributes before any database call.
        /// </summary>
        public bool AutoValidat
        {
            get { return _AutoValidat; }
            set { _AutoValidat = value; }
        }
        private string _ConnectionStirng;

        /// <summary>
        /// The Synchronized methods do not use this; they set each command's connection from
        /// ConnectionsString.
        /// </summary>
        public string ConnectionStirng
        {
            get { return _ConnectionStirng; }
            set { _ConnectionStirng = value; }
        }
        private string[] _ConnectionsString;

        /// <summary>
        /// Targets of the Synchronized methods, run in array order; the parameterless constructor
        /// fills it from the DbConnections setting.
        /// </summary>
        public string[] ConnectionsString
        {
            get { return _ConnectionsString; }
            set { _ConnectionsString = value; }
        }

        private bool _AllowEncryption;

        /// <summary>
        /// When true, string columns and string output values read back are passed through Decrypt.
        /// </summary>
        public bool AllowEncryption
        {
            get { return _AllowEncryption; }
            set { _AllowEncryption = value; }
        }
        private string _EncryptionKey;

        /// <summary>
        /// Key used by the one-argument Encrypt and Decrypt; the parameterless constructor requires
        /// it only when AllowEncryption is true.
        /// </summary>
        public string EncryptionKey
        {
            get { return _EncryptionKey; }
            set { _EncryptionKey = value; }
        }

        /// <summary>
        /// Library-level copy of System.Data.CommandType; GetSystemCommandType maps each member to
        /// the System.Data value of the same name.
        /// </summary>
        public enum CommandType
        {
            StoredProcedure,
            Text,
            TableDirect
        }

        private System.Data.CommandType GetSystemCommandType(Operations.CommandType commandtype)
        {
            switch (commandtype)
            {
                case CommandType.StoredProcedure:
                    {
                        return System.Data.CommandType.StoredProcedure;
                    }
                case CommandType.TableDirect:
                    {
                        return System.Data.CommandType.TableDirect;
                    }
                case CommandType.Text:
                    {
                        return System.Data.CommandType.Text;
                    }
                // Not reached for defined members; an out-of-range value cast to this enum falls
                // back to Text.
                default:
                    {
                        return System.Data.CommandType.Text;
                    }
            }
        }

        /// <summary>
        /// Instantiate Default connection based on the information in the configuration file
        /// </summary>
        public Operations()
        {
            // Settings are read in this order: DbConnection, AllowEncryption, AutoValidation,
            // DbConnections, EncryptionKey. Any exception is logged and swallowed, so the instance
            // is still created, and the first failure skips the rest. For example, a missing
            // DbConnection leaves both flags false and ConnectionsString null.
            try
            {
                // Fields still hold their defaults inside this constructor, so this check and the
                // similar ones below always read from AppSettings.
                if (string.IsNullOrWhiteSpace(ConnectionStirng))
                {
                    if (ConfigurationManager.AppSettings["DbConnection"] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["DbConnection"].ToString()))
                        {
                            ConnectionStirng = ConfigurationManager.AppSettings["DbConnection"].ToString();
                        }
                        else
                        {
                            throw new CaltaRixException("dbConnection in the app setting don't have value in it");
                        }
                    }
                    else
                    {
                        throw new CaltaRixException("Your Configuration File do not have DbConnection setting in the App setting");
                    }
                }
                if (!AllowEncryption)
                {
                    bool allowEncryption = false;
                    if (ConfigurationManager.AppSettings["AllowEncryption"] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["AllowEncryption"].ToString()))
                        {
                            // TryParse accepts True or False in any letter case, with surrounding
                            // whitespace; other text such as yes or 1 leaves the flag false.
                            bool.TryParse(ConfigurationManager.AppSettings["AllowEncryption"].ToString(), out allowEncryption);
                        }
                    }
                    AllowEncryption = allowEncryption;
                }
                if (!AutoValidat)
                {
                    bool autoValidat = false;
                    if (ConfigurationManager.AppSettings["AutoValidation"] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["AutoValidation"].ToString()))
                        {
                            bool.TryParse(ConfigurationManager.AppSettings["AutoValidation"].ToString(), out autoValidat);
                        }
                    }
                    AutoValidat = autoValidat;
                }
                if (ConnectionsString == null)
                {
                    if (ConfigurationManager.AppSettings["DbConnections"] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["DbConnections"].ToString()))
                        {
                            // The separator is '@': a value of connA@connB gives two connection
                            // strings, run in that order. A missing or blank setting leaves
                            // ConnectionsString null.
                            ConnectionsString = ConfigurationManager.AppSettings["DbConnections"].ToString().Split('@');
                        }
                    }
                }
                // Must come after AllowEncryption is read, because the key is demanded only when
                // encryption is on.
                if (AllowEncryption)
                {
                    if (string.IsNullOrWhiteSpace(EncryptionKey))
                    {
                        if (ConfigurationManager.AppSettings["EncryptionKey"] != null)
                        {
                            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["EncryptionKey"].ToString()))
                            {
                                EncryptionKey = ConfigurationManager.AppSettings["EncryptionKey"].ToString();
                            }
                            else
                            {
                                throw new CaltaRixException("EncryptionKey in the app setting don't have value in it");
                            }
                        }
                        else
                        {
                            throw new CaltaRixException("Your Configuration File do not have EncryptionKey in the App setting");
                        }
                    }
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
        }
        /// <summary>
        /// Instantiate ad-hoc connection
        /// </summary>
        /// <param name="connectionString">string type should contain the connection string you want to open up your ad-hoc connection</param>
        /// <param name="encryptionKey">string type should contain the key you want to use if you have allowed encryption</param>
        /// <param name="allowEncryption">bool type allow you to let your Sql ad-hoc connection have encryption by seting true</param>
        /// <param name="allowAutoValidation">bool type allow you to validate objects before they are stored by seting true</param>
        public Operations(string connectionString, string encryptionKey = null, bool allowEncryption = false, bool allowAutoValidation = false)
        {
            // No configuration is read here. ConnectionsString stays null, so every Synchronized
            // method logs and returns false for this instance. A blank encryptionKey with
            // allowEncryption true fails only later, when Decrypt logs and returns null.
            ConnectionStirng = connectionString;
            EncryptionKey = encryptionKey;
            AllowEncryption = allowEncryption;
            AutoValidat = allowAutoValidation;
        }
        /// <summary>
        /// set the method result type to your provided type of T 
        /// <example> sample:ExecuteQuery string type result <code>var result=ExecuteQuery SelectSomethingFromSomeWhere "Select Something From SomeWhere"</code></example>
        /// </summary>
        /// <typeparam name="T">the result of this method is T type object</typeparam>
        /// <param name="command">string command is the sql stored procedure you want to execute</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql StoredProcedure or stored sql command</param>
        /// <returns>
        ///          returns T
        /// </returns>
        public T ExecuteQuery<T>(string command,
                             CommandType commandType = CommandType.Text,
                             params Parameter[] parameters)
        {

            // Every failure is logged and turned into default(T), so a null result can mean no
            // row, an error, or a T this overload does not handle.
            try
            {
                // Reference types other than DataTable and DataSet are built from the first row by
                // property name. DataTable and DataSet take the whole result. A value type such as
                // int matches neither inner branch and falls through to default(T).
                if (!typeof(T).IsValueType && typeof(T) != typeof(DataTable) && typeof(T) != typeof(DataSet))
                {
                    return ExecuteQueryToObject<T>(CommandInitialize(command, commandType, parameters));
                }
                else
                {
                    if (typeof(T) == typeof(System.Data.DataTable))
                    {
                        // ChangeType hands back the same instance because its type already equals
                        // T; a null table stays null.
                        return (T)Convert.ChangeType(ExecuteQuery(command, commandType, parameters), typeof(T));
                    }
                    else if (typeof(T) == typeof(System.Data.DataSet))
                    {
                        return (T)Convert.ChangeType(ExecuteQueryToDataSet(command, commandType, parameters), typeof(T));
                    }
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return default(T);
        }
        /// <summary>
        /// set the method result type to your provided type of T and give your method an out parama
        /// <example> sample:ExecuteQuery string type result <code>var result=ExecuteQuery SelectSomethingFromSomeWhere out outPramas "Select Something From SomeWhere"</code></example> 
        ///</summary>
        /// <typeparam name="T">
        ///          the result of this method is T type object
        /// </typeparam>
        /// <param name="command">
        ///          string command is the sql stored procedure you want to execute
        /// </param>
        /// <param name="outPramas">
        ///          a list of Parameter objects to fill with results of output from OutPut Parameters in the your query or procedure command
        /// </param>
        /// <param name="commandType">
        ///          commandType they are: StoredProcedure, Text, TableDirect
        /// </param>
        /// <param name="parameters">
        ///          a list of parameters object so you can map them as stored sql StoredProcedure or stored sql command
        /// </param>
        /// <returns>
        ///          returns T
        /// </returns>
        public T ExecuteQuery<T>(string command,
                             out List<Parameter> outPramas,
                             CommandType commandType = CommandType.Text,
                             params Parameter[] parameters)
        {
            try
            {
                outPramas = new List<Parameter>();
                // Unlike the overload without outPramas, value types reach the last branch and go
                // through ExecuteQueryToObject.
                if (!typeof(T).IsValueType && typeof(T) != typeof(DataTable) && typeof(T) != typeof(DataSet))
                {
                    return ExecuteQueryToObject<T>(CommandInitialize(command, commandType, parameters), out outPramas);
                }
                else
                {
                    if (typeof(T) == typeof(DataTable))
                    {
                        return (T)Convert.ChangeType(ExecuteQuery(command, out outPramas, commandType, parameters), typeof(T));
                    }
                    else if (typeof(T) == typeof(System.Data.DataSet))
                    {
                        return (T)Convert.ChangeType(ExecuteQueryToDataSet(command, out outPramas, commandType, parameters), typeof(T));
                    }
                    else
                    {
                        outPramas = null;
                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            // outPramas is filled only when at least one parameter is marked
                            // Output; otherwise it stays null, so callers must check for null as
                            // well as for an empty list.
                            if (parameters.Any(param => param.ParameterDirection == Parameter.Direction.Output))
                            {
                                outPramas = new List<Parameter>();
                                return ExecuteQueryToObject<T>(CommandInitialize(command, commandType, parameters), out outPramas);
                            }
                            else
                            {
                                return ExecuteQueryToObject<T>(CommandInitialize(command, commandType, parameters));
                            }
                        }
                    }
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            // Reached after a logged exception, or after a blank command in the value-type branch;
            // the out value is always null on this path.
            outPramas = null;
            return default(T);
        }
        /// <summary>
        /// returns generic List of T
        /// </summary>
        /// <typeparam name="T">the type of the items in the returned list</typeparam>
        /// <param name="command">string command is the sql stored procedure you want to execute</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param>
        /// <returns>
        ///          returns List of T
        /// </returns>
        public List<T> ExecuteQueryToList<T>(string command,
                                         CommandType commandType = CommandType.Text,
                                         params Parameter[] parameters)
        {
            // Returns null for a blank command or any failure, and an empty list when the query
            // returns no rows.
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    return ExecuteQueryToList<T>(CommandInitialize(command, commandType, parameters));
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }

            }
            catch (CaltaRixException ex)
            {
                new Logger(ex);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;

        }
        /// <summary>
        /// Same as the overload above, plus output values; outPramas stays null unless a parameter
        /// is marked Output.
        /// </summary>
        public List<T> ExecuteQueryToList<T>(string command,
                                        out List<Parameter> outPramas,
                                        CommandType commandType = CommandType.Text,
                                        params Parameter[] parameters)
        {
            outPramas = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    if (parameters.Any(param => param.ParameterDirection == Parameter.Direction.Output))
                    {
                        outPramas = new List<Parameter>();
                        return ExecuteQueryToList<T>(CommandInitialize(command, commandType, parameters), out outPramas);
                    }
                    else
                    {
                        return ExecuteQueryToList<T>(CommandInitialize(command, commandType, parameters));
                    }
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }

            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }
        /// <summary>
        /// by assigning the method to out List of Parameter outPramas this will let you also, choose to get the OutPut Results In your Query, note the list might have null or DBNull.value check for them
        /// </summary>
        /// <param name="command">a sql command</param>
        /// <param name="outPramas">a list of Parameter objects</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param>
        /// <returns>a bool, true or false</returns>
        public bool ExecuteNoneQuery(string command,
                                    out List<Parameter> outPramas,
                                    CommandType commandType = CommandType.Text,
                                    params Parameter[] parameters)
        {
            // Stays null, not empty, when no parameter is marked Output, when the command is
            // blank, or when the call fails before the inner method runs.
            outPramas = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    if (parameters.Any(param => param.ParameterDirection == Parameter.Direction.Output))
                    {
                        outPramas = new List<Parameter>();
                        return ExecuteNoneQuery(CommandInitialize(command, commandType, parameters), out outPramas);
                    }
                    else
                    {
                        return ExecuteNoneQuery(CommandInitialize(command, commandType, parameters));
                    }
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// by assigning the method to out int outParama this will let you also, choose to get the OutPut PrimaryKey Results In your Query, only return int
        /// </summary>
        /// <param name="command">a sql command</param>
        /// <param name="newObjectID">out int, the value of the first output parameter</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param> 
        /// <returns>a bool, true or false</returns>
        public bool ExecuteNoneQuery(string command,
                                    out int newObjectID,
                                    CommandType commandType = CommandType.StoredProcedure,
                                    params Parameter[] parameters)
        {
            // Defaults to StoredProcedure, unlike the Text default of the other overloads.
            // newObjectID stays 0 when the call fails, when no output value comes back, or when
            // the first output value is DBNull.
            newObjectID = 0;
            List<Parameter> outPramas = new List<Parameter>();
            bool isSuccessed = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    // Outputs are collected whether or not any parameter is marked Output; only
                    // the first one, in the command's parameter order, is used.
                    isSuccessed = ExecuteNoneQuery(CommandInitialize(command, commandType, parameters), out outPramas);
                    if (isSuccessed)
                    {
                        if (outPramas != null && outPramas.Count > 0 && outPramas[0].Value != DBNull.Value)
                        {
                            // Parsed through its string form, so an int 42 and a decimal 42 both
                            // give 42. A value above int.MaxValue or a decimal such as 42.5
                            // throws; the exception is logged and the method returns false.
                            newObjectID = int.Parse(outPramas[0].Value.ToString());
                        }
                    }
                }
                return isSuccessed;
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// executes a sql command that returns no rows
        /// </summary>
        /// <param name="command">a sql command</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param>
        /// <returns>a bool, true or false</returns>
        public bool ExecuteNoneQuery(string command,
                                     CommandType commandType = CommandType.Text,
                                     params Parameter[] parameters)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    return ExecuteNoneQuery(CommandInitialize(command, commandType, parameters));
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <param name="command">sql stored procedure name</param>
        /// <param name="objectToMap">your object, technically it can be anything</param>
        public bool ExecuteNoneQuery<T>(string command,
                                     T objectToMap,
                                     CommandType commandType = CommandType.StoredProcedure)
        {
            try
            {
                // Mapping runs before the blank-command check. With AutoValidat on, an invalid
                // object is rejected first. Any mapping failure is logged, the command never runs,
                // and the method returns false.
                List<Parameter> parameters = MapObjectToParameters(command, objectToMap, commandType);
                if (!string.IsNullOrWhiteSpace(command))
                {
                    return ExecuteNoneQuery(CommandInitialize(command, commandType, parameters.ToArray()));
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// by assigning the method to out int outParama this will let you also, choose to get the OutPut PrimaryKey Results In your Query, only return int
        /// </summary>
        /// <param name="command">sql stored procedure name</param>
        /// <param name="objectToMap">your object, technically it can be anything</param>
        /// <param name="newObjectID">sql stored procedure return new object id</param>
        public bool ExecuteNoneQuery<T>(string command,
                                     T objectToMap,
                                     out int newObjectID)
        {
            newObjectID = 0;
            try
            {
                // Always maps as a stored procedure, so every procedure parameter needs a matching
                // property on objectToMap.
                List<Parameter> parameters = MapObjectToParameters(command, objectToMap, CommandType.StoredProcedure);
                if (!string.IsNullOrWhiteSpace(command))
                {
                    // Delegates to the string overload, which takes the first output value as the
                    // new id.
                    return ExecuteNoneQuery(command, out newObjectID, CommandType.StoredProcedure, parameters.ToArray());
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// by assigning the method to out List of Parameter outPramas this will let you also, choose to get the OutPut Results In your Query, note the list might have null or DBNull.value check for them
        /// </summary>
        /// <param name="command">sql stored procedure name</param>
        /// <param name="objectToMap">your object, technically it can be anything</param>
        /// <param name="outPramas">a list of Parameter objects</param>
        /// <returns>a bool, true or false</returns>
        public bool ExecuteNoneQuery<T>(string command,
                                     T objectToMap,
                                     out List<Parameter> outPramas)
        {
            outPramas = null;
            try
            {
                List<Parameter> parameters = MapObjectToParameters(command, objectToMap, CommandType.StoredProcedure);
                if (!string.IsNullOrWhiteSpace(command))
                {
                    return ExecuteNoneQuery(command, out outPramas, CommandType.StoredProcedure, parameters.ToArray());
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// by assigning the method to out List of Parameter outPramas this will let you also, choose to get the OutPut Results In your Query, note the list might have null or DBNull.value check for them
        /// </summary>
        /// <param name="command">a sql command</param>
        /// <param name="outPramas">a list of Parameter objects</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param>
        /// <returns>a bool, true or false</returns>
        public bool ExecuteSynchronizedNoneQuery(string command,
                                                out List<Parameter> outPramas,
                                                CommandType commandType = CommandType.Text,
                                                 params Parameter[] parameters)
        {
            outPramas = null;
            try
            {
                // Connections run one after another in ConnectionsString order, each on its own
                // SqlConnection. A failure on one is logged inside ExecuteNoneQuery and the loop
                // moves on, so true means every connection was attempted.
                if (ConnectionsString != null && ConnectionsString.Length > 0)
                {
                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        if (parameters.Any(param => param.ParameterDirection == Parameter.Direction.Output))
                        {
                            outPramas = new List<Parameter>();
                            foreach (var connection in ConnectionsString)
                            {
                                // A command is built per connection because its Connection is
                                // replaced for each target.
                                SqlCommand cmd = CommandInitialize(command, commandType, parameters);
                                cmd.Connection = new SqlConnection(connection);
                                List<Parameter> connectionOutPramas;
                                ExecuteNoneQuery(cmd, out connectionOutPramas);
                                // Outputs from all connections are appended in order: two
                                // connections with one output each give the first connection's
                                // value, then the second's.
                                outPramas.AddRange(connectionOutPramas);
                            }
                            return true;
                        }
                        else
                        {
                            foreach (var connection in ConnectionsString)
                            {
                                SqlCommand cmd = CommandInitialize(command, commandType, parameters);
                                cmd.Connection = new SqlConnection(connection);
                                ExecuteNoneQuery(cmd);
                            }
                            return true;
                        }
                    }
                    else
                    {
                        throw new Exception("Command Name can't be null");
                    }
                }
                else
                {
                    throw new Exception("no Connection was set for DbConnections setting");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// by assigning the method to out int outParama this will let you also, choose to get the OutPut PrimaryKey Results In your Query, only return int
        /// </summary>
        /// <param name="command">a sql command</param>
        /// <param name="newObjectID">a list of int, one per connection</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param>
        /// <returns>a bool, true or false</returns> 
        public bool ExecuteSynchronizedNoneQuery(string command,
                                                out List<int> newObjectID,
                                                CommandType commandType = CommandType.StoredProcedure,
                                                 params Parameter[] parameters)
        {
            // Holds one id per connection, in ConnectionsString order; a DBNull output becomes 0.
            newObjectID = new List<int>();
            List<Parameter> outPramas = new List<Parameter>();
            try
            {
                if (ConnectionsString != null && ConnectionsString.Length > 0)
                {
                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        foreach (var connection in ConnectionsString)
                        {
                            SqlCommand cmd = CommandInitialize(command, commandType, parameters);
                            cmd.Connection = new SqlConnection(connection);
                            ExecuteNoneQuery(cmd, out outPramas);
                            // outPramas[0] requires at least one output value per connection. With
                            // none, the index throws and the method logs and returns false, and
                            // newObjectID keeps the ids gathered so far.
                            newObjectID.Add(outPramas[0].Value == DBNull.Value ? 0 : int.Parse(outPramas[0].Value.ToString()));
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception("Command Name can't be null");
                    }
                }
                else
                {
                    throw new Exception("no Connection was set for DbConnections setting");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <summary>
        /// executes a sql command that returns no rows on every connection of the DbConnections setting
        /// </summary>
        /// <param name="command">a sql command</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">a list of parameters object so you can map them as stored sql Stored Procedure or stored sql command</param>
        /// <returns>a bool, true or false</returns>
        public bool ExecuteSynchronizedNoneQuery(string command,
                                                 CommandType commandType = CommandType.Text,
                                                  params Parameter[] parameters)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    if (ConnectionsString != null && ConnectionsString.Length > 0)
                    {
                        foreach (var connection in ConnectionsString)
                        {
                            SqlCommand cmd = CommandInitialize(command, commandType, parameters);
                            cmd.Connection = new SqlConnection(connection);
                            ExecuteNoneQuery(cmd);
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception("no Connection was set for DbConnections setting");
                    }
                }
                else
                {
                    throw new Exception("Command Name can't be null");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <param name="command">sql stored procedure name</param>
        /// <param name="objectToMap">your object, technically it can be anything</param>
        /// <param name="commandType">commandType they are: StoredProcedure, Text, TableDirect</param>
        public bool ExecuteSynchronizedNoneQuery<T>(string command,
                                     T objectToMap,
                                     CommandType commandType = CommandType.StoredProcedure)
        {
            try
            {
                // Parameters are mapped once and reused to build every per-connection command.
                List<Parameter> parameters = MapObjectToParameters(command, objectToMap, commandType);
                if (ConnectionsString != null && ConnectionsString.Length > 0)
                {
                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        foreach (var connection in ConnectionsString)
                        {
                            SqlCommand cmd = CommandInitialize(command, commandType, parameters.ToArray());
                            cmd.Connection = new SqlConnection(connection);
                            ExecuteNoneQuery(cmd);
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception("Command Name can't be null");
                    }
                }
                else
                {
                    throw new Exception("no Connection was set for DbConnections setting");
                }
            }

            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }
        /// <param name="command">sql stored procedure name</param>
        /// <param name="objectToMap">your object, technically it can be anything</param>
        /// <param name="newObjectID">a list of int, one per connection</param>
        /// <returns>a bool, true or false</returns> 
        public bool ExecuteSynchronizedNoneQuery<T>(string command,
                                                    T objectToMap,
                                                    out List<int> newObjectID)
        {
            newObjectID = new List<int>();
            List<Parameter> outPramas = new List<Parameter>();
            try
            {
                // Mapped once as a stored procedure, so each connection's database must hold a
                // procedure with the same parameter names.
                List<Parameter> parameters = MapObjectToParameters(command, objectToMap, CommandType.StoredProcedure);
                if (ConnectionsString != null && ConnectionsString.Length > 0)
                {
                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        foreach (var connection in ConnectionsString)
                        {
                            SqlCommand cmd = CommandInitialize(command, CommandType.StoredProcedure, parameters.ToArray());
                            cmd.Connection = new SqlConnection(connection);
                            ExecuteNoneQuery(cmd, out outPramas);
                            newObjectID.Add(outPramas[0].Value == DBNull.Value ? 0 : int.Parse(outPramas[0].Value.ToString()));
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception("Command Name can't be null");
                    }
                }
                else
                {
                    throw new Exception("no Connection was set for DbConnections setting");
                }
            }

            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return false;
        }

        #region Object Manipulations

        /// <summary>
        /// Builds the Parameter list from objectToMap. For a stored procedure the list follows the
        /// procedure's declared parameters; otherwise every public property of the declared type T
        /// becomes an Input parameter named exactly as the property.
        /// </summary>
        private List<Parameter> MapObjectToParameters<T>(string command,
                                                         T objectToMap,
                                                         CommandType commandType = CommandType.StoredProcedure)
        {
            //if AutoValidation true checkfirst if the object is legit before store it in the database
            if (AutoValidat)
            {
                // Validation throws at the first failed rule, so an invalid object is rejected
                // before the schema lookup and before any command runs.
                AutoValidateObject(objectToMap);
            }
            var paramsList = new List<Parameter>();
            List<StoredProcedureParameter> parameters = new List<StoredProcedureParameter>();
            if (commandType == CommandType.StoredProcedure)
            {
                // Encryption is switched off around the schema lookup so the names and modes read
                // back are not passed through Decrypt. The public ExecuteQueryToList logs and
                // returns instead of throwing, so the restore below always runs.
                bool storedAllowEncryption = AllowEncryption;
                AllowEncryption = false;
                // Matched on SPECIFIC_NAME, which holds the bare procedure name, so command must
                // be given without a schema to find its parameters; no rows yields an empty list.
                parameters = ExecuteQueryToList<StoredProcedureParameter>(
                     "select PARAMETER_NAME as Name, PARAMETER_MODE as Mode from information_schema.parameters where specific_name=@SpecificName",
                     CommandType.Text,
                     new Parameter("@SpecificName", command, Parameter.Direction.Input));
                AllowEncryption = storedAllowEncryption;
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var param in parameters)
                    {
                        // PARAMETER_NAME starts with '@', so Remove(0, 1) turns @FirstName into
                        // the property name FirstName. The lookup is case-sensitive and uses the
                        // runtime type of objectToMap.
                        if (objectToMap.GetType().GetProperty(param.Name.Remove(0, 1)) != null)
                        {
                            paramsList.Add(GetParameterObject(param.Name,
                                                        objectToMap.GetType().GetProperty(param.Name.Remove(0, 1)).GetValue(objectToMap),
                                                        objectToMap,
                                                        objectToMap.GetType().GetProperty(param.Name.Remove(0, 1)),
                                                            GetParameterDirection(param.Mode)));
                        }
                        else
                        {
                            // A procedure parameter without a matching property aborts the whole
                            // mapping; no partial list is returned.
                            throw new Exception(" missing property named : " + param.Name.Remove(0, 1) + " from : " + objectToMap.GetType().FullName);
                        }
                    }
                }
            }
            else
            {
                // Uses typeof(T), so an object passed as its base type maps only the base type's
                // properties.
                foreach (var prop in typeof(T).GetProperties())
                {
                    paramsList.Add(GetParameterObject(prop.Name, prop.GetValue(objectToMap), objectToMap, prop, Parameter.Direction.Input));
                }
            }
            return paramsList;
        }

        /// <summary>
        /// Properties whose type lies outside the System namespace are treated as related objects,
        /// and the parameter carries the value of the related object's first PrimaryKey property.
        /// For example, a Customer property whose object has a PrimaryKey Id of 7 gives the value
        /// 7. Null values and System types pass through unchanged.
        /// </summary>
        private Parameter GetParameterObject<T>(string name, object value, T objectToDealWith, PropertyInfo property, Parameter.Direction direction)
        {
            if (property.PropertyType.Namespace != "System" && value != null)
            {
                var relatedObject = property.GetValue(objectToDealWith);
                var keyPropertyName = string.Empty;
                foreach (var prop in relatedObject.GetType().GetProperties())
                {
                    var atr = prop.GetCustomAttributes(true);
                    if (atr != null && atr.Length > 0)
                    {
                        foreach (var attribute in atr)
                        {
                            var primaryKey = attribute as PrimaryKey;
                            if (primaryKey != null)
                            {
                                keyPropertyName = prop.Name;
                                break;
                            }
                        }
                    }
                    // The inner break leaves only the attribute loop; this check ends the property
                    // scan at the first key found.
                    if (!string.IsNullOrEmpty(keyPropertyName))
                    {
                        break;
                    }
                }
                if (string.IsNullOrWhiteSpace(keyPropertyName))
                {
                    // A related object with no PrimaryKey property fails the whole mapping.
                    throw new Exception("Object " + relatedObject.GetType().FullName + " has no system type as PrimaryKey");
                }
                else
                {
                    var keyValue = relatedObject.GetType().GetProperty(keyPropertyName).GetValue(relatedObject);
                    return new Parameter(name, keyValue, direction);
                }
            }
            else
            {
                return new Parameter(name, value, direction);
            }

        }

        private Parameter.Direction GetParameterDirection(string direction)
        {
            switch (direction)
            {
                case "INOUT":
                    {
                        return Parameter.Direction.Output;
                    }
                default:
                    {
                        return Parameter.Direction.Input;
                    }
            }
        }

        #endregion

        #region Encryption And Decryption

        /// <summary>
        /// encrypts any provided string with the key you brought when you instantiate the class
        /// method returns encrypted string
        /// </summary>
        public string Encrypt(string data)
        {
            try
            {
                // A blank EncryptionKey is logged and null is returned.
                if (!string.IsNullOrWhiteSpace(EncryptionKey))
                {
                    return DefaultEncrypt(data, EncryptionKey);
                }
                else
                {
                    throw new Exception(" Encryption key can't be null ");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }
        /// <summary>
        /// give the class your key string to encrypt with any provided string
        /// method returns encrypted string
        /// </summary>
        public string Encrypt(string data, string key)
        {
            // Any failure, including a null data or key, is logged and null is returned.
            try
            {
                return DefaultEncrypt(data, key);
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }
        /// <summary>
        /// decrypts any provided encrypted string with the key you brought when you instantiate the class
        /// method returns decrypted string
        /// </summary>
        public string Decrypt(string data)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(EncryptionKey))
                {
                    return DefaultDecrypt(data, EncryptionKey);
                }
                else
                {
                    throw new Exception(" Encryption key can't be null ");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }
        /// <summary>
        /// give the class your key string to decrypt with any provided encrypted string
        /// method returns decrypted string
        /// </summary>
        public string Decrypt(string data, string key)
        {
            try
            {
                return DefaultDecrypt(data, key);
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }

        /// <summary>
        /// Reverses DefaultEncrypt: data must be Base64 text it produced with the same key.
        /// Malformed Base64, or usually a different key, is logged and gives null.
        /// </summary>
        private string DefaultDecrypt(string data, string key)
        {
            try
            {
                byte[] clearBytes;
                UTF8Encoding encoding = new UTF8Encoding();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // MD5 of the UTF-8 key gives 16 bytes, which TripleDES takes as its key, so the
                // same passphrase always yields the same key.
                var keyHash = md5.ComputeHash(encoding.GetBytes(key));

                TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
                tripleDESCryptoServiceProvider.Key = keyHash;
                // ECB uses no IV, so Encrypt and Decrypt need only the key, and a given text and
                // key always give the same output.
                tripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
                // PKCS7 pads to whole 8-byte blocks: 5 bytes of text become 8 bytes and 12 Base64
                // characters, and 8 bytes become 16 bytes and 24 characters.
                tripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;

                byte[] cipherBytes = Convert.FromBase64String(data);
                try
                {
                    var decryptor = tripleDESCryptoServiceProvider.CreateDecryptor();
                    clearBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                }
                finally
                {
                    // Clear runs in finally so both providers are released whether or not the
                    // transform throws.
                    tripleDESCryptoServiceProvider.Clear();
                    md5.Clear();
                }
                return encoding.GetString(clearBytes);
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }

        private string DefaultEncrypt(string data, string key)
        {
            try
            {
                byte[] encryptedBytes;
                UTF8Encoding encoding = new UTF8Encoding();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                var keyHash = md5.ComputeHash(encoding.GetBytes(key));

                TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
                tripleDESCryptoServiceProvider.Key = keyHash;
                tripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
                tripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;

                byte[] clearBytes = encoding.GetBytes(data);
                try
                {
                    var encryptor = tripleDESCryptoServiceProvider.CreateEncryptor();
                    encryptedBytes = encryptor.TransformFinalBlock(clearBytes, 0, clearBytes.Length);
                }
                finally
                {
                    tripleDESCryptoServiceProvider.Clear();
                    md5.Clear();
                }
                return Convert.ToBase64String(encryptedBytes);
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
            }
            catch (Exception ex)
            {
                new Logger(ex);
            }
            return null;
        }

        #endregion

    }
}
