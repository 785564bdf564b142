/*
 * Runs commands that return rows and hands them back as a DataTable, or as a DataSet holding that
 * one table, optionally with output parameter values. The string-based overloads check the command
 * text, call CommandInitialize, and pick a SqlCommand overload; they use the one with an out list
 * only when some parameter has Output direction. The SqlCommand overloads open the connection,
 * load the reader, read output values after the reader is closed, decrypt string outputs when
 * AllowEncryption is set, and close the connection in finally. Every failure is logged through
 * Logger and turned into a null result rather than an exception.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace CaltaRix.Framework.Data.SQLServer
{
    public partial class Operations
    {
        /// <summary>
        /// returns a dataTable
        /// </summary>
        /// <param name="command">a sql command as string</param>
        /// <param name="commandType">StoredProcedure, Text, TableDirect</param>
        /// <param name="parameters">you can provide your parameters if you have in your stored procedure</param>
        private System.Data.DataTable ExecuteQuery(string command,
                             CommandType commandType = CommandType.Text,
                             params Parameter[] parameters)
        {
            try
            {
                // Whitespace-only text counts as missing. The thrown exception is caught just
                // below, so the caller gets null, not an exception.
                if (!string.IsNullOrWhiteSpace(command))
                {
                    return ExecuteQuery(CommandInitialize(command, commandType: commandType, parameters: parameters));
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
        /// returns a dataSet
        /// </summary>
        /// <param name="commandType">StoredProcedure, Text, TableDirect</param>
        /// <param name="command">this member will take the string value of storedprocedure, table name or selectquery</param>
        /// <param name="parameters">you can provide your parameters if you have in your stored procedure</param>
        private System.Data.DataSet ExecuteQueryToDataSet(string command,
                             CommandType commandType = CommandType.Text,
                             params Parameter[] parameters)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    System.Data.DataSet data = null;
                    // The DataSet only ever contains this single table, which is the first result
                    // set loaded by the SqlCommand overload.
                    var result = ExecuteQuery(CommandInitialize(command, commandType: commandType, parameters: parameters));
                    // A null table means the query failed, so the DataSet stays null too. An empty
                    // result still gives a DataSet with one empty table.
                    if (result != null)
                    {
                        data = new System.Data.DataSet();
                        data.Tables.Add(result);
                    }
                    return data;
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
        private System.Data.DataSet ExecuteQueryToDataSet(string command,
                                        out System.Collections.Generic.List<Parameter> outPramas,
                                        CommandType commandType = CommandType.Text,
                                         params Parameter[] parameters)
        {
            System.Data.DataTable dataTable = null;
            System.Data.DataSet dataSet = null;
            outPramas = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {
                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        // Any is called on parameters directly, so a null parameters array throws
                        // here; that exception is logged and the method returns null. Without an
                        // Output parameter, outPramas stays null.
                        if (parameters.Any(param => param.ParameterDirection == Parameter.Direction.Output))
                        {
                            // This list is replaced by the one the SqlCommand overload creates,
                            // which holds only the Output-direction parameters.
                            outPramas = new System.Collections.Generic.List<Parameter>();
                            dataTable = ExecuteQuery(CommandInitialize(command, commandType, parameters), out outPramas);
                            if (dataTable != null)
                            {
                                dataSet = new System.Data.DataSet();
                                dataSet.Tables.Add(dataTable);
                            }
                        }
                        else
                        {
                            dataTable = ExecuteQuery(CommandInitialize(command, commandType, parameters));
                            if (dataTable != null)
                            {
                                dataSet = new System.Data.DataSet();
                                dataSet.Tables.Add(dataTable);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Command Name can't be null");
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
            return dataSet;
        }
        /// <summary>
        /// returns result and provide you a list of Parameter objects in outPramas, this will let you choose to get the OutPut Results In your Query, this method returns a datatable
        /// </summary>
        /// <param name="commandType">StoredProcedure, Text, TableDirect</param>
        /// <param name="command">this member will take the string value of storedprocedure, table name or selectquery</param>
        /// <param name="outPramas">this member is an out parameter it lets you return a list from your output parameters in your stored procedure if you have it</param>
        /// <param name="parameters">you can provide your parameters if you have in your stored procedure</param>
        private System.Data.DataTable ExecuteQuery(string command,
                                        out System.Collections.Generic.List<Parameter> outPramas,
                                        CommandType commandType = CommandType.Text,
                                         params Parameter[] parameters)
        {
            outPramas = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(command))
                {

                    // Without any Output parameter, outPramas stays null rather than empty, so
                    // callers must check for null before reading it.
                    if (parameters.Any(param => param.ParameterDirection == Parameter.Direction.Output))
                    {
                        outPramas = new System.Collections.Generic.List<Parameter>();
                        return ExecuteQuery(CommandInitialize(command, commandType, parameters), out outPramas);
                    }
                    else
                    {
                        return ExecuteQuery(CommandInitialize(command, commandType, parameters));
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

        private System.Data.DataTable ExecuteQuery(SqlCommand command)
        {
            try
            {
                // Stays null only if the reader is null; a query that returns no rows still
                // produces an empty table.
                System.Data.DataTable dataTable = null;
                if (command != null)
                {
                    // A command from CommandInitialize arrives closed; a connection that is
                    // already open is reused as is.
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    // CloseConnection ties the connection's lifetime to the reader. The finally
                    // block below also closes the connection if it is still open, for example when
                    // ExecuteReader throws.
                    SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (reader != null)
                    {
                        dataTable = new System.Data.DataTable();
                        // Load reads the first result set into the table, taking column names and
                        // types from the reader's schema.
                        dataTable.Load(reader);
                    }
                    return dataTable;
                }
                else
                {
                    // Thrown inside the try, so a null command is logged and gives a null table
                    // like any other failure.
                    throw new Exception("null command");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
                return null;
            }
            catch (Exception ex)
            {
                new Logger(ex);
                return null;
            }
            finally
            {
                if (command != null)
                {
                    if (command.Connection != null)
                    {
                        if (command.Connection.State == System.Data.ConnectionState.Open)
                        {
                            command.Connection.Close();
                        }
                    }
                }
            }

        }

        private System.Data.DataTable ExecuteQuery(SqlCommand command, out System.Collections.Generic.List<Parameter> outParams)
        {
            try
            {
                System.Data.DataTable dataTable = null;
                if (command != null)
                {
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    // Created only after ExecuteReader succeeds. The catch blocks set outParams to
                    // null, so a failed call returns null for both the table and the list.
                    outParams = new System.Collections.Generic.List<Parameter>();

                    if (reader != null)
                    {
                        dataTable = new System.Data.DataTable();
                        dataTable.Load(reader);
                        // SqlClient sets the output values once the rows are read and the reader is closed.
                        reader.Close();
                    }
                    // Every SqlParameter on the command is visited but only Output ones are kept,
                    // in the order they were added, so index 0 is the first Output parameter the
                    // caller passed.
                    foreach (System.Data.SqlClient.SqlParameter param in command.Parameters)
                    {
                        if (param.Direction == System.Data.ParameterDirection.Output)
                        {
                            // Output strings are decrypted so values written with Encrypt come
                            // back in plain text. Non-string values, such as numbers and
                            // DBNull.Value, pass through unchanged.
                            if (AllowEncryption)
                            {
                                if (param.Value is string)
                                {
                                    outParams.Add(new Parameter(param.ParameterName, Decrypt(param.Value.ToString())));
                                }
                                else
                                {
                                    outParams.Add(new Parameter(param.ParameterName, param.Value));
                                }
                            }
                            else
                            {
                                outParams.Add(new Parameter(param.ParameterName, param.Value));
                            }
                        }
                    }
                    return dataTable;
                }
                else
                {
                    throw new Exception("null command");
                }
            }
            catch (CaltaRixException appException)
            {
                new Logger(appException);
                outParams = null;
                return null;
            }
            catch (Exception ex)
            {
                new Logger(ex);
                outParams = null;
                return null;
            }
            finally
            {
                // Runs after both success and failure, and closes only a connection that is still
                // open.
                if (command != null)
                {
                    if (command.Connection != null)
                    {
                        if (command.Connection.State == System.Data.ConnectionState.Open)
                        {
                            command.Connection.Close();
                        }
                    }
                }
            }

        }
    }
}
