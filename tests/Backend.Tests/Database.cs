/*
 * Gives each test database a fresh Item table and three stored procedures. It also offers helpers
 * that open a SqlClient connection, run one statement and return its first value, such as the item
 * names in id order.
 */
using System.Configuration;
using System.Data.SqlClient;
using CaltaRix.Framework.Data.SQLServer;

namespace Backend.Tests
{
    // The test databases of the DbConnections setting, reached with SqlClient through the SQL Server stand-in.
    static class Database
    {
        private static readonly string[] Schema =
        {
            "DROP TABLE IF EXISTS Item",
            "CREATE TABLE Item(Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(200), Price DECIMAL(10,2), Category INT)",
            "DROP PROCEDURE IF EXISTS AddItem",
            "CREATE PROCEDURE AddItem(IN `@Name` VARCHAR(200), IN `@Price` DECIMAL(10,2), IN `@Category` INT, INOUT `@Id` INT) "
                + "BEGIN INSERT INTO Item(Name, Price, Category) VALUES(`@Name`, `@Price`, `@Category`); SET `@Id` = LAST_INSERT_ID(); END",
            "DROP PROCEDURE IF EXISTS ItemsAbove",
            "CREATE PROCEDURE ItemsAbove(IN `@Price` DECIMAL(10,2), INOUT `@Total` INT) "
                + "BEGIN SELECT Id, Name, Price, Category FROM Item WHERE Price > `@Price` ORDER BY Id; "
                + "SELECT COUNT(*) INTO `@Total` FROM Item WHERE Price > `@Price`; END",
            "DROP PROCEDURE IF EXISTS ItemName",
            "CREATE PROCEDURE ItemName(IN `@Id` INT, INOUT `@Name` VARCHAR(200)) SELECT Name INTO `@Name` FROM Item WHERE Id = `@Id`"
        };

        public static string[] ConnectionStrings
        {
            // Connection strings are separated by '@', so none may itself contain one; the first
            // is the default.
            get { return ConfigurationManager.AppSettings["DbConnections"].Split('@'); }
        }

        public static string ConnectionString
        {
            get { return ConnectionStrings[0]; }
        }

        public static void Reset()
        {
            foreach (var connectionString in ConnectionStrings)
                foreach (var statement in Schema)
                    Scalar(statement, connectionString);
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row, or null when there is no row;
        /// Reset uses this for DDL and ignores the result.
        /// </summary>
        public static object Scalar(string sql, string connectionString = null)
        {
            using (var connection = new SqlConnection(connectionString ?? ConnectionString))
            {
                connection.Open();
                return new SqlCommand(sql, connection).ExecuteScalar();
            }
        }

        public static string Names(string connectionString = null)
        {
            // GROUP_CONCAT joins names with commas, so items a then b give "a,b"; on an empty
            // table it yields NULL, which arrives as DBNull and becomes null through the as cast.
            return Scalar("SELECT GROUP_CONCAT(Name ORDER BY Id) FROM Item", connectionString) as string;
        }
    }

    // Named apart from Item's Category property: a parameter takes the property's name, not its type's.
    public class ItemCategory
    {
        public ItemCategory() { }
        public ItemCategory(int id) { Id = id; }
        [PrimaryKey]
        public int Id { get; set; }
    }

    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public ItemCategory Category { get; set; }
    }
}
