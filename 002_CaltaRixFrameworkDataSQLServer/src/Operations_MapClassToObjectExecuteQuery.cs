/*
 * Runs SqlCommands built by CommandInitialize and maps their rows onto objects of T, or runs them
 * without rows and reports success as a bool; some overloads also collect output parameter values.
 * Row mapping goes through ReadSqlDataReader, which creates a T with its parameterless constructor
 * and fills each public property whose name matches a result column, decrypting strings when
 * AllowEncryption is set. Each method opens the command's connection when it is closed and closes
 * it in finally. Failures are logged through Logger and reported as default(T), null or false
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace CaltaRix.Framework.Data.SQLServer
{
    public partial class Operations
    {
        /// <summary>
        /// returns the first row of the result as a T object
        /// </summary>
        private T ExecuteQueryToObject<T>(SqlCommand command)
        {
            SqlDataReader reader = null;
            try
            {
                if (command != null)
                {
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // The loop body returns on the first row, so only that row is mapped and later
                    // rows are ignored. With no rows the method falls through to default(T).
                    while (reader.Read())
                    {
                        return ReadSqlDataReader<T>(reader);
                    }
                    // For reference types default(T) is null, so an empty result and a failure
                    // look the same to the caller.
                    return default(T);
                }
                else
                {
                    throw new Exception("null command");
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
            // Reached only after a caught exception.
            return default(T);
        }
        /// <summary>
        /// returns generic list of T object
        /// </summary>
        private System.Collections.Generic.List<T> ExecuteQueryToList<T>(SqlCommand command)
        {
            try
            {
                if (command != null)
                {
                    // The list is created before the query runs, so an empty result gives an empty
                    // list while a failure gives null from the end of the method.
                    System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    while (reader.Read())
                    {
                        // Each row becomes a new T. A mapping error inside ReadSqlDataReader is
                        // logged there, and the partly filled object is still added.
                        list.Add(ReadSqlDataReader<T>(reader));
                    }
                    return list;
                }
                else
                {
                    throw new Exception("null command");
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
            return null;
        }
        /// <summary>
        /// returns generic list of T object and provide you the output parameters in outParams
        /// </summary>
        private System.Collections.Generic.List<T> ExecuteQueryToList<T>(SqlCommand command, out System.Collections.Generic.List<Parameter> outParams)
        {
            // Set before the try, so unlike the DataTable overload, a failure leaves outParams as
            // an empty list rather than null.
            outParams = new System.Collections.Generic.List<Parameter>();
            try
            {
                if (command != null)
                {
                    System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    while (reader.Read())
                    {
                        list.Add(ReadSqlDataReader<T>(reader));
                    }
                    // SqlClient sets the output values once the rows are read and the reader is closed.
                    reader.Close();
                    foreach (System.Data.SqlClient.SqlParameter param in command.Parameters)
                    {
                        if (param.Direction == System.Data.ParameterDirection.Output)
                        {
                            // Only string output values are decrypted, mirroring
                            // CommandInitialize, which encrypts only string inputs.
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
                    return list;
                }
                else
                {
                    throw new Exception("null command");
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
            return null;
        }

        /// <summary>
        /// Reports only whether ExecuteNonQuery ran without an exception. The affected row count is
        /// discarded, so a statement touching zero rows still returns true.
        /// </summary>
        private bool ExecuteNoneQuery(SqlCommand command)
        {
            try
            {
                if (command != null)
                {
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    command.ExecuteNonQuery();
                    return true;
                }
                else
                {
                    throw new Exception("null command");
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
            return false;
        }

        private bool ExecuteNoneQuery(SqlCommand command, out System.Collections.Generic.List<Parameter> outParams)
        {
            outParams = new System.Collections.Generic.List<Parameter>();
            try
            {
                if (command != null)
                {
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    // No reader is involved, so output values are available as soon as
                    // ExecuteNonQuery returns and are read straight away.
                    command.ExecuteNonQuery();
                    // The list follows the order of command.Parameters, so index 0 is the first
                    // Output parameter the caller passed. The public overloads with an int or
                    // List<int> newObjectID parse that entry as the new id.
                    foreach (System.Data.SqlClient.SqlParameter param in command.Parameters)
                    {
                        if (param.Direction == System.Data.ParameterDirection.Output)
                        {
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
                    return true;
                }
                else
                {
                    throw new Exception("null command");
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
            return false;
        }

        private T ExecuteQueryToObject<T>(SqlCommand command, out System.Collections.Generic.List<Parameter> outParams)
        {
            // Set before the try, so a failure returns default(T) with an empty list rather than a
            // null one.
            outParams = new System.Collections.Generic.List<Parameter>();
            SqlDataReader reader = null;
            try
            {
                if (command != null)
                {
                    if (command.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    T result = default(T);
                    // Only the first row is kept; break leaves the loop so the reader can be
                    // closed before output values are read.
                    while (reader.Read())
                    {
                        result = ReadSqlDataReader<T>(reader);
                        break;
                    }
                    // SqlClient sets the output values once the rows are read and the reader is closed.
                    reader.Close();
                    foreach (System.Data.SqlClient.SqlParameter param in command.Parameters)
                    {
                        if (param.Direction == System.Data.ParameterDirection.Output)
                        {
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
                    return result;
                }
                else
                {
                    throw new Exception("null command");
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
            return default(T);
        }
        //returns new instance of T loaded object
        private T ReadSqlDataReader<T>(SqlDataReader reader)
        {
            // Created before the try, so a T without a public parameterless constructor throws out
            // of this method. The calling helper then logs the exception and returns its failure
            // value.
            T classToReturn = Activator.CreateInstance<T>();
            // The try wraps the whole loop, so the first failing property assignment stops the
            // mapping. Properties already set keep their values, and the partly filled object is
            // returned.
            try
            {
                var properties = typeof(T).GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    // Matching is by property name against the result's column names; properties
                    // without a column keep their default values.
                    if (ColumnExists(reader, properties[i].Name))
                    {
                        // NULL columns are skipped, so the property keeps whatever value the
                        // constructor gave it.
                        if (reader[properties[i].Name] != DBNull.Value)
                        {
                            // The "System" namespace covers types such as int, string, DateTime,
                            // Guid and Nullable<T>. Their column values are assigned through
                            // reflection without any explicit conversion.
                            if (properties[i].PropertyType.Namespace == "System")
                            {
                                if (reader[properties[i].Name] is string)
                                {
                                    // Only string columns are decrypted, matching
                                    // CommandInitialize, which encrypts only string parameter
                                    // values.
                                    if (AllowEncryption)
                                    {
                                        typeof(T).InvokeMember(properties[i].Name, BindingFlags.SetProperty, null, classToReturn, new object[] { Decrypt(reader[properties[i].Name].ToString()) });
                                    }
                                    else
                                    {
                                        typeof(T).InvokeMember(properties[i].Name, BindingFlags.SetProperty, null, classToReturn, new object[] { reader[properties[i].Name].ToString() });
                                    }
                                }
                                else
                                {
                                    typeof(T).InvokeMember(properties[i].Name, BindingFlags.SetProperty, null, classToReturn, new object[] { reader[properties[i].Name] });
                                }
                            }
                            else
                            {
                                var type = properties[i].PropertyType;

                                // For any other property type, the code looks for a public
                                // constructor that takes the column value's runtime type. For
                                // example, a property whose type has a constructor taking decimal,
                                // filled from a decimal column, gets a new instance built from
                                // that value.
                                var typeConstructor = type.GetConstructor(new Type[] { reader[properties[i].Name].GetType() });

                                // With no such constructor, the property is left unset and no
                                // error is raised.
                                if (typeConstructor != null)
                                {
                                    var newObject = Activator.CreateInstance(type, reader[properties[i].Name]);
                                    typeof(T).InvokeMember(properties[i].Name, BindingFlags.SetProperty, null, classToReturn, new object[] { newObject });
                                }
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
            return classToReturn;
        }
    }
}
