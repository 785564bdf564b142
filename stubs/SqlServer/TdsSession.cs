// Part of the SQL Server stand-in: one TDS client connection, handed on to one MariaDB connection.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServer
{
    class TdsSession
    {
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const byte PreLoginMessage = 0x12, LoginMessage = 0x10, BatchMessage = 0x01, RpcMessage = 0x03, AttentionMessage = 0x06;

        readonly TcpClient client;
        readonly NetworkStream stream;
        MySqlConnection connection;

        public TdsSession(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] payload;
                while (ReadMessage(out type, out payload))
                {
                    var reply = new TdsWriter();
                    try
                    {
                        switch (type)
                        {
                            case PreLoginMessage: PreLogin(reply); break;
                            case LoginMessage: Login(payload, reply); break;
                            case BatchMessage: Batch(payload, reply); break;
                            case RpcMessage: Rpc(payload, reply); break;
                            // Requests are handled one at a time, so no batch is still running
                            // when an attention is read: it is only acknowledged with a DONE
                            // carrying the attention flag 0x20, where SQL Server would cancel the
                            // running request.
                            case AttentionMessage: reply.Done(Done, 0x20, 0, 0); break;
                            // Other messages, such as the transaction manager requests (type 14)
                            // that SqlConnection.BeginTransaction sends, get an error here; SQL
                            // Server handles them.
                            default: throw new NotSupportedException("TDS message type " + type + " is not supported");
                        }
                    }
                    catch (Exception exception)
                    {
                        reply = new TdsWriter();
                        // The number is MariaDB's own error number, or 50000 for any other
                        // failure, so it does not match the number SQL Server would give for the
                        // same fault.
                        reply.Error(exception is MySqlException ? ((MySqlException)exception).Number : 50000, exception.Message);
                        reply.Done(type == RpcMessage ? DoneProc : Done, 0x02, 0, 0);
                    }
                    Send(reply.ToArray());
                    if (type == LoginMessage && connection == null)
                        return;
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
                client.Close();
            }
        }

        bool ReadMessage(out byte type, out byte[] payload)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            payload = null;
            do
            {
                if (!ReadFully(header))
                    return false;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body))
                    return false;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
                if ((count = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        // Replies travel in packets of 4096 bytes at most, the last one flagged 0x01.
        void Send(byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(4096 - 8, data.Length - offset);
                var packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < data.Length);
        }

        static void PreLogin(TdsWriter reply)
        {
            // Options (token, offset, length): version, encryption, instance, thread id, MARS; then their data.
            reply.Bytes(0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF);
            // The encryption option is always 0x02, not supported, so a client that demands
            // encryption cannot connect; SQL Server can encrypt.
            reply.Bytes(16, 0, 0, 0, 0, 0, 0x02, 0, 0);
        }

        void Login(byte[] login, TdsWriter reply)
        {
            var password = LoginField(login, 44);
            for (int i = 0; i < password.Length; i++)
            {
                int value = password[i] ^ 0xA5;
                password[i] = (byte)((value << 4 | value >> 4) & 0xFF);
            }
            var database = Encoding.Unicode.GetString(LoginField(login, 68));
            var builder = new MySqlConnectionStringBuilder
            {
                Server = ConfigurationManager.AppSettings["MariaDbServer"] ?? "127.0.0.1",
                Port = uint.Parse(ConfigurationManager.AppSettings["MariaDbPort"] ?? "3306"),
                UserID = Encoding.Unicode.GetString(LoginField(login, 40)),
                Password = Encoding.Unicode.GetString(password),
                Database = database,
                AllowUserVariables = true
            };
            var opened = new MySqlConnection(builder.ConnectionString);
            opened.Open();
            connection = opened;

            reply.Token(0xE3, token => { token.Byte(1); token.BVarChar(database); token.BVarChar(""); });
            reply.Token(0xE3, token => { token.Bytes(7, 5); token.Bytes(TdsWriter.Collation); token.Byte(0); });
            // The packet size change always reports 4096, and Send keeps to 4096, whatever size
            // the login asked for; SQL Server honours the requested size.
            reply.Token(0xE3, token => { token.Byte(4); token.BVarChar("4096"); token.BVarChar("4096"); });
            reply.Token(0xAD, token => { token.Bytes(1, 0x74, 0x00, 0x00, 0x04); token.BVarChar("SQL Server stand-in"); token.Bytes(16, 0, 0, 0); });
            reply.Done(Done, 0, 0, 0);
        }

        // A login field is an (offset, character count) pair at the given place of the payload.
        static byte[] LoginField(byte[] login, int at)
        {
            var field = new byte[BitConverter.ToUInt16(login, at + 2) * 2];
            Buffer.BlockCopy(login, BitConverter.ToUInt16(login, at), field, 0, field.Length);
            return field;
        }

        void Batch(byte[] payload, TdsWriter reply)
        {
            int headers = BitConverter.ToInt32(payload, 0);
            var text = Encoding.Unicode.GetString(payload, headers, payload.Length - headers);
            Execute(new MySqlCommand(text, connection), null, reply, Done);
        }

        void Rpc(byte[] payload, TdsWriter reply)
        {
            var request = new TdsReader(payload, BitConverter.ToInt32(payload, 0));
            int nameLength = request.UShort();
            // Of the numbered system procedures only sp_executesql (id 10) is known; others, such
            // as sp_prepare, become null and are refused below, unlike on SQL Server.
            var procedure = nameLength == 0xFFFF ? (request.UShort() == 10 ? "sp_executesql" : null) : request.Chars(nameLength);
            request.UShort(); // option flags
            var parameters = new List<TdsParameter>();
            while (!request.End)
                parameters.Add(request.Parameter());

            MySqlCommand command;
            int first = 0;
            if (procedure == "sp_executesql")
            {
                // The statement, then the declarations, then the named parameters.
                command = new MySqlCommand((string)parameters[0].Value, connection);
                first = Math.Min(2, parameters.Count);
            }
            else if (procedure != null)
                command = new MySqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure };
            else
                throw new NotSupportedException("Only sp_executesql and stored procedures by name are supported");
            // As on SQL Server, a parameter sent as default is not supplied: neither these procedures nor statements declare defaults.
            for (int i = first; i < parameters.Count; i++)
                if (parameters[i].Default)
                    throw new InvalidOperationException("Procedure or function '" + procedure + "' expects parameter '" + parameters[i].Name + "', which was not supplied.");
            for (int i = first; i < parameters.Count; i++)
                command.Parameters.Add(new MySqlParameter(parameters[i].Name, parameters[i].Value ?? DBNull.Value)
                {
                    Direction = parameters[i].Output ? ParameterDirection.InputOutput : ParameterDirection.Input
                });
            Execute(command, parameters, reply, DoneProc);
        }

        // Each result set goes back as COLMETADATA and ROWs; output values follow once the rows are read.
        void Execute(MySqlCommand command, List<TdsParameter> parameters, TdsWriter reply, byte done)
        {
            int recordsAffected;
            using (command)
            {
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        DataTable schema = null;
                        var types = new Type[reader.FieldCount];
                        var scales = new byte[reader.FieldCount];
                        reply.Byte(0x81);
                        reply.UShort(types.Length);
                        for (int i = 0; i < types.Length; i++)
                        {
                            types[i] = reader.GetFieldType(i);
                            if (types[i] == typeof(decimal))
                            {
                                schema = schema ?? reader.GetSchemaTable();
                                scales[i] = Convert.ToByte(schema.Rows[i]["NumericScale"]);
                            }
                            reply.Bytes(0, 0, 0, 0, 0x01, 0x00);
                            reply.TypeInfo(types[i], scales[i]);
                            reply.BVarChar(reader.GetName(i));
                        }
                        long rows = 0;
                        while (reader.Read())
                        {
                            reply.Byte(0xD1);
                            for (int i = 0; i < types.Length; i++)
                                reply.Value(types[i], scales[i], reader.GetValue(i));
                            rows++;
                        }
                        reply.Done(done == Done ? Done : DoneInProc, 0x11, 0xC1, rows);
                    } while (reader.NextResult());
                    recordsAffected = reader.RecordsAffected;
                }
                if (parameters != null)
                    for (int i = 0; i < parameters.Count; i++)
                        if (parameters[i].Output)
                            reply.ReturnValue(i, parameters[i], command.Parameters[parameters[i].Name].Value);
            }
            reply.Done(done, recordsAffected >= 0 ? 0x10 : 0x00, 0, Math.Max(0, recordsAffected));
        }
    }
}
