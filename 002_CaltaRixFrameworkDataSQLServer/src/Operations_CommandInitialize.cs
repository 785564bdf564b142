/*
 * Builds the SqlCommand that every execution helper in Operations runs. It copies the caller's
 * Parameter objects into SqlParameters, encrypts string inputs when AllowEncryption is set, and
 * binds a new SqlConnection built from ConnectionStirng.
 */
using System;
using System.Data.SqlClient;

namespace CaltaRix.Framework.Data.SQLServer
{
    public partial class Operations
    {
        /// <summary>
        /// Create new command 
        /// </summary>
        private SqlCommand CommandInitialize(string command, CommandType commandType = CommandType.StoredProcedure, params Parameter[] parameters)
        {
            try
            {
                var cmd = new System.Data.SqlClient.SqlCommand();
                // Parameters are copied only when the array is non-null and non-empty; a null
                // array just yields a command with no parameters.
                if (commandType == CommandType.StoredProcedure || parameters != null)
                {
                    if (parameters != null && parameters.Length > 0)
                    {
                        foreach (Parameter Item in parameters)
                        {
                            var param = new System.Data.SqlClient.SqlParameter();
                            // String values go through Encrypt, which uses EncryptionKey. Other
                            // values pass through unchanged, and null is mapped to DBNull.Value.
                            if (AllowEncryption)
                            {
                                if (Item.Value is string)
                                {
                                    param.Value = Encrypt(Item.Value.ToString());
                                }
                                else
                                {
                                    param.Value = Item.Value ?? DBNull.Value;
                                }
                            }
                            else
                            {
                                param.Value = Item.Value ?? DBNull.Value;
                            }
                            param.ParameterName = Item.Name;
                            // Only Output maps to ParameterDirection.Output; every other direction
                            // becomes Input. The out-parameter execution helpers read Output
                            // values back after running the command.
                            param.Direction = Item.ParameterDirection == Parameter.Direction.Output ? System.Data.ParameterDirection.Output : System.Data.ParameterDirection.Input;
                            cmd.Parameters.Add(param);
                        }
                    }
                }
                cmd.CommandType = GetSystemCommandType(commandType);
                // Each call gets a fresh, unopened connection; the synchronized methods replace it
                // afterwards with one per DbConnections entry.
                cmd.Connection = new SqlConnection(ConnectionStirng);
                cmd.CommandText = command;
                return cmd;

            }
            catch (CaltaRixException appException)
            {
                // Returning null here makes the executing helpers throw "null command" and return
                // their failure value.
                new Logger(appException);
                return null;
            }
            catch (Exception ex)
            {
                new Logger(ex);
                return null;
            }
        }
    }
}
