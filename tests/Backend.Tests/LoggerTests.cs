/*
 * Checks how the data layer logs a query against a missing table that fails. With text logging,
 * the error lands in a file and the caller sees the configured generic message. With event
 * logging, an entry under a fresh source name appears in Mono's file-backed event log. With
 * logging off, the original SqlException surfaces and no file is made. The last test builds Logger
 * directly: it throws an exception of the type and message it was given, and writes only when its
 * flag is true.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using CaltaRix.Framework.Data.SQLServer;
using Xunit;

namespace Backend.Tests
{
    public class LoggerTests
    {
        private const string MissingTable = "SELECT Id FROM NoSuchTable";
        private const string MissingTableError = "Table 'backend1.NoSuchTable' doesn't exist";

        /// <summary>
        /// Runs the failing query through a fresh Operations and returns whatever it throws, of any
        /// type, so each test can check the message or type under its own settings.
        /// </summary>
        private static Exception QueryMissingTable()
        {
            return Assert.ThrowsAny<Exception>(() => new Operations(Database.ConnectionString).ExecuteQueryToList<Item>(MissingTable));
        }

        [Fact]
        public void AnErrorIsWrittenToTheLoggerPathAndSurfacesAsTheGenericMessage()
        {
            // GetTempFileName creates the file empty, so ReadAllText below sees only what the
            // logger wrote.
            var loggerPath = Path.GetTempFileName();
            // Each Set returns the same object, so settings chain, and the object is disposed at
            // the end of the block.
            using (new AppSettings().Set("AllowLogging", "true").Set("WriteLogIn", "Text").Set("LoggerPath", loggerPath).Set("GenericMessage", "Request failed"))
            {
                Assert.Equal("Request failed", QueryMissingTable().Message);
                Assert.Contains("Error : " + MissingTableError, File.ReadAllText(loggerPath));
            }
            File.Delete(loggerPath);
        }

        [Fact]
        public void AnErrorIsWrittenToTheEventLog()
        {
            // MONO_EVENTLOG_TYPE=local:DIR keeps Mono's event log in files under DIR.
            var eventLogFolder = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            // A new source name per run lets the search below match only this run's entry among
            // older logs in the folder.
            var sourceName = "BackendTests" + Guid.NewGuid().ToString("N");
            using (new AppSettings().Set("AllowLogging", "true").Set("WriteLogIn", "WindowsEvent").Set("SourceName", sourceName))
            {
                QueryMissingTable();
            }
            // Reads every .log file under the folder, subfolders included, and passes if any one
            // holds both this source and the error text.
            Assert.Contains(Directory.GetFiles(eventLogFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText),
                entry => entry.Contains("Source: " + sourceName) && entry.Contains(MissingTableError));
        }

        [Fact]
        public void WithLoggingOffTheOriginalErrorSurfacesAndNothingIsWritten()
        {
            // Unlike GetTempFileName this path does not exist yet, so File.Exists afterwards shows
            // whether logging created it.
            var loggerPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            using (new AppSettings().Set("AllowLogging", "false").Set("LoggerPath", loggerPath))
            {
                var exception = Assert.IsType<SqlException>(QueryMissingTable());
                // The server's text is read from the first SqlError rather than from the
                // exception's Message.
                Assert.Equal(MissingTableError, exception.Errors[0].Message);
            }
            Assert.False(File.Exists(loggerPath));
        }

        [Fact]
        public void TheConstructorsWithSettingsLogWithThem()
        {
            var loggerPath = Path.GetTempFileName();
            // True turns logging on; the constructor still throws, and the thrown type matches the
            // one passed in.
            Assert.Throws<Exception>(() => new Logger(new Exception("First failure"), true, loggerPath));
            Assert.Throws<CaltaRixException>(() => new Logger(new CaltaRixException("Second failure"), true, loggerPath));
            var log = File.ReadAllText(loggerPath);
            Assert.Contains("Error : First failure", log);
            Assert.Contains("Error : Second failure", log);

            // With the flag false the exception still surfaces with its message, and the log text
            // matching the earlier read shows nothing more was written.
            Assert.Equal("Third failure", Assert.Throws<Exception>(() => new Logger(new Exception("Third failure"), false, loggerPath)).Message);
            Assert.Equal(log, File.ReadAllText(loggerPath));
            File.Delete(loggerPath);
        }
    }
}
