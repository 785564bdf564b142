/*
 * Exercises Operations against a test database that is reset before each test. It covers setup
 * from app settings and reading rows into objects, lists, DataTables and DataSets. It also covers
 * commands with output parameters, storing an object's properties as parameters, and writing one
 * command to every configured database. Encryption of stored strings and attribute-driven
 * validation are tested last. Database supplies connection strings, raw statements and a Names
 * helper that lists the stored names, joined by commas; tests that expect a failure assert it
 * returns null, showing no row was inserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CaltaRix.Framework.Data.SQLServer;
using Xunit;

namespace Backend.Tests
{
    public class OperationsTests
    {
        /// <summary>
        /// ORDER BY Id fixes row order, so index-based assertions such as Rows[0] being Chair hold.
        /// </summary>
        private const string SelectItems = "SELECT Id, Name, Price, Category FROM Item ORDER BY Id";
        private readonly Operations operations;

        /// <summary>
        /// xUnit builds a new instance for every test, so each one starts from a reset database;
        /// asserted Ids such as 1 for the first insert count from that reset.
        /// </summary>
        public OperationsTests()
        {
            Database.Reset();
            operations = new Operations(Database.ConnectionString);
        }

        private static void AddChairAndTable()
        {
            // One statement inserts Chair (12.50, category 7) then Table (99.90, category 8), so
            // Chair has the lower Id.
            Database.Scalar("INSERT INTO Item(Name, Price, Category) VALUES('Chair', 12.50, 7), ('Table', 99.90, 8)");
        }

        private static Parameter[] AddItemParameters(string name)
        {
            return new[]
            {
                new Parameter("@Name", name), new Parameter("@Price", 1.5m), new Parameter("@Category", 3),
                new Parameter("@Id", 0, Parameter.Direction.Output)
            };
        }

        [Fact]
        public void SetsUpFromTheAppConfig()
        {
            // The parameterless constructor below takes its connections, key and flags from these
            // app settings.
            using (new AppSettings().Set("AllowEncryption", "true").Set("EncryptionKey", "app key").Set("AutoValidation", "true"))
            {
                var configured = new Operations();
                Assert.True(configured.ExecuteNoneQuery("INSERT INTO Item(Name) VALUES('From config')"));
                Assert.Equal("From config", Database.Names());
                // ConnectionsString equals the whole Database.ConnectionStrings list.
                Assert.Equal(Database.ConnectionStrings, configured.ConnectionsString);
                Assert.Equal("app key", configured.EncryptionKey);
                Assert.True(configured.AllowEncryption && configured.AutoValidat);
            }
        }

        /// <summary>
        /// Each case sets one key and expects the exact message: DbConnection null, DbConnection
        /// blank, and encryption on with no EncryptionKey.
        /// </summary>
        [Theory]
        [InlineData("DbConnection", null, "Your Configuration File do not have DbConnection setting in the App setting")]
        [InlineData("DbConnection", " ", "dbConnection in the app setting don't have value in it")]
        [InlineData("AllowEncryption", "true", "Your Configuration File do not have EncryptionKey in the App setting")]
        public void AMissingSettingThrowsACaltaRixExceptionWithItsText(string key, string value, string text)
        {
            using (new AppSettings().Set(key, value))
            {
                Exception exception = Assert.Throws<CaltaRixException>(() => new Operations());
                Assert.Equal(text, exception.Message);
            }
        }

        [Fact]
        public void QueriesOneRowAsAnObject()
        {
            AddChairAndTable();
            // The matching row becomes an Item; the Category column becomes an object whose Id
            // carries the value, 8 here.
            var item = operations.ExecuteQuery<Item>("SELECT Id, Name, Price, Category FROM Item WHERE Name = @Name",
                Operations.CommandType.Text, new Parameter("@Name", "Table"));
            Assert.Equal("Table", item.Name);
            Assert.Equal(99.90m, item.Price);
            Assert.Equal(8, item.Category.Id);
            // No matching row gives null rather than an exception.
            Assert.Null(operations.ExecuteQuery<Item>("SELECT Name FROM Item WHERE Name = 'None'"));
        }

        [Fact]
        public void QueriesRowsAsAList()
        {
            AddChairAndTable();
            var items = operations.ExecuteQueryToList<Item>(SelectItems);
            Assert.Equal(new[] { "Chair", "Table" }, items.ConvertAll(item => item.Name));
            Assert.Equal(7, items[0].Category.Id);
        }

        [Fact]
        public void QueriesRowsAsADataTableOrADataSet()
        {
            AddChairAndTable();
            // The type argument picks the result shape: DataTable holds the rows directly, DataSet
            // puts them in Tables[0].
            var table = operations.ExecuteQuery<DataTable>(SelectItems);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Chair", table.Rows[0]["Name"]);
            Assert.Equal(99.90m, table.Rows[1]["Price"]);
            var set = operations.ExecuteQuery<DataSet>(SelectItems);
            Assert.Equal("Table", set.Tables[0].Rows[1]["Name"]);
        }

        [Fact]
        public void QueriesGiveTheRowsAndTheOutputValues()
        {
            AddChairAndTable();
            // Pen at 0.50 is below the limit of 10 passed to ItemsAbove, so only Chair and Table
            // come back and @Total is 2.
            Database.Scalar("INSERT INTO Item(Name, Price) VALUES('Pen', 0.50)");
            List<Parameter> outputs;
            // A factory gives each of the three calls below its own Parameter objects.
            Func<Parameter[]> parameters = () => new[] { new Parameter("@Price", 10m), new Parameter("@Total", 0, Parameter.Direction.Output) };

            // @Total comes back at outputs[0] even though @Price is passed first, so outputs lists
            // the output parameters.
            var items = operations.ExecuteQueryToList<Item>("ItemsAbove", out outputs, Operations.CommandType.StoredProcedure, parameters());
            Assert.Equal(new[] { "Chair", "Table" }, items.ConvertAll(item => item.Name));
            Assert.Equal("@Total", outputs[0].Name);
            Assert.Equal(2, Convert.ToInt32(outputs[0].Value));

            // ExecuteQuery keeps only the first row, Chair, yet @Total still counts both matches.
            var first = operations.ExecuteQuery<Item>("ItemsAbove", out outputs, Operations.CommandType.StoredProcedure, parameters());
            Assert.Equal("Chair", first.Name);
            Assert.Equal(2, Convert.ToInt32(outputs[0].Value));

            var table = operations.ExecuteQuery<DataTable>("ItemsAbove", out outputs, Operations.CommandType.StoredProcedure, parameters());
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(2, Convert.ToInt32(outputs[0].Value));
        }

        [Fact]
        public void RunsCommandsAndGivesTheirOutputs()
        {
            // Returns true on success; Lamp is the first insert, Id 1.
            Assert.True(operations.ExecuteNoneQuery("INSERT INTO Item(Name, Price) VALUES(@Name, @Price)",
                Operations.CommandType.Text, new Parameter("@Name", "Lamp"), new Parameter("@Price", 5m)));
            List<Parameter> outputs;
            // Desk is the second insert, so the @Id output reads 2.
            Assert.True(operations.ExecuteNoneQuery("AddItem", out outputs, Operations.CommandType.StoredProcedure, AddItemParameters("Desk")));
            int newObjectID;
            // The int overload hands back the new Id directly: Bed is the third insert, Id 3.
            Assert.True(operations.ExecuteNoneQuery("AddItem", out newObjectID, Operations.CommandType.StoredProcedure, AddItemParameters("Bed")));

            Assert.Equal(2, Convert.ToInt32(outputs[0].Value));
            Assert.Equal(3, newObjectID);
            Assert.Equal("Lamp,Desk,Bed", Database.Names());
        }

        [Fact]
        public void StoresAnObjectThroughAStoredProcedureOrAText()
        {
            // The object's properties feed parameters by name, with Category passing its Id, 4.
            var item = new Item { Name = "Sofa", Price = 250m, Category = new ItemCategory(4) };
            int newObjectID;
            // With no command type, AddItem runs as a stored procedure; the three calls insert
            // three copies with Ids 1, 2 and 3.
            Assert.True(operations.ExecuteNoneQuery("AddItem", item, out newObjectID));
            List<Parameter> outputs;
            Assert.True(operations.ExecuteNoneQuery("AddItem", item, out outputs));
            // CommandType.Text maps the same properties onto @-named placeholders in plain SQL.
            Assert.True(operations.ExecuteNoneQuery("INSERT INTO Item(Name, Price, Category) VALUES(@Name, @Price, @Category)",
                item, Operations.CommandType.Text));

            Assert.Equal(1, newObjectID);
            Assert.Equal(2, Convert.ToInt32(outputs[0].Value));
            var stored = operations.ExecuteQueryToList<Item>(SelectItems);
            Assert.Equal(3, stored.Count);
            Assert.All(stored, row => Assert.Equal(new object[] { "Sofa", 250m, 4 }, new object[] { row.Name, row.Price, row.Category.Id }));
        }

        [Fact]
        public void StoresNullValuesAsNull()
        {
            // Category is left null on the object and @Name is passed null; both are stored as
            // NULL, so two rows lack a category and Names yields only Loose.
            Assert.True(operations.ExecuteNoneQuery("AddItem", new Item { Name = "Loose", Price = 1m }));
            Assert.True(operations.ExecuteNoneQuery("INSERT INTO Item(Name, Price) VALUES(@Name, @Price)",
                Operations.CommandType.Text, new Parameter("@Name", null), new Parameter("@Price", 2m)));
            Assert.Equal(2, Convert.ToInt32(Database.Scalar("SELECT COUNT(*) FROM Item WHERE Category IS NULL")));
            Assert.Equal("Loose", Database.Names());
        }

        /// <summary>
        /// Used only by ErrorsSurfaceWithTheirText as a Category whose type is refused as a key.
        /// </summary>
        public class Tag
        {
            public int Id { get; set; }
        }

        public class TaggedItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public decimal Price { get; set; }
            public Tag Category { get; set; }
        }

        /// <summary>
        /// Has no Price property, which AddItem needs, so mapping it fails and names the missing
        /// property.
        /// </summary>
        public class UnpricedItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void ErrorsSurfaceWithTheirText()
        {
            // A blank command name is refused before anything is run.
            Assert.Equal("Command Name can't be null", Assert.ThrowsAny<Exception>(() => operations.ExecuteQueryToList<Item>(" ")).Message);
            // This instance was built from one connection string, so the synchronized call fails
            // with the DbConnections message.
            Assert.Equal("no Connection was set for DbConnections setting",
                Assert.ThrowsAny<Exception>(() => operations.ExecuteSynchronizedNoneQuery("INSERT INTO Item(Name) VALUES('x')")).Message);
            Assert.Equal(" missing property named : Price from : " + typeof(UnpricedItem).FullName,
                Assert.ThrowsAny<Exception>(() => operations.ExecuteNoneQuery("AddItem", new UnpricedItem { Name = "x" })).Message);
            // The message names Tag, the type of the Category property, not TaggedItem.
            Assert.Equal("Object " + typeof(Tag).FullName + " has no system type as PrimaryKey",
                Assert.ThrowsAny<Exception>(() => operations.ExecuteNoneQuery("AddItem", new TaggedItem { Name = "x", Category = new Tag() })).Message);
            Assert.Null(Database.Names());
        }

        [Fact]
        public void RunsTheSameCommandOnEveryDatabase()
        {
            // Built from app settings, this instance holds every connection in
            // Database.ConnectionStrings, and each synchronized call writes to all of them.
            var synchronized = new Operations();
            var item = new Item { Name = "Shared", Price = 2m, Category = new ItemCategory(1) };
            Assert.True(synchronized.ExecuteSynchronizedNoneQuery("INSERT INTO Item(Name) VALUES(@Name)",
                Operations.CommandType.Text, new Parameter("@Name", "Plain")));
            List<Parameter> outputs;
            Assert.True(synchronized.ExecuteSynchronizedNoneQuery("AddItem", out outputs, Operations.CommandType.StoredProcedure, AddItemParameters("Listed")));
            List<int> newObjectIDs;
            Assert.True(synchronized.ExecuteSynchronizedNoneQuery("AddItem", out newObjectIDs, Operations.CommandType.StoredProcedure, AddItemParameters("Counted")));
            Assert.True(synchronized.ExecuteSynchronizedNoneQuery("AddItem", item));
            List<int> objectIDs;
            Assert.True(synchronized.ExecuteSynchronizedNoneQuery("AddItem", item, out objectIDs));

            // The list outputs hold one value per database; both receive the same inserts in the
            // same order, so Listed is 2, Counted 3 and the second Shared 5 in each.
            Assert.Equal(new[] { 2, 2 }, outputs.ConvertAll(output => Convert.ToInt32(output.Value)));
            Assert.Equal(new[] { 3, 3 }, newObjectIDs);
            Assert.Equal(new[] { 5, 5 }, objectIDs);
            foreach (var connectionString in Database.ConnectionStrings)
                Assert.Equal("Plain,Listed,Counted,Shared,Shared", Database.Names(connectionString));
        }

        [Fact]
        public void EncryptsAndDecryptsStringsAndStoredValues()
        {
            // The arguments are connection string, key and the flag that turns encryption on.
            var encrypting = new Operations(Database.ConnectionString, "secret key", true);
            var cipher = encrypting.Encrypt("Chair");
            // Encrypt with no key uses the instance key; another key gives another cipher, and
            // each decrypts with the key it was made with.
            Assert.NotEqual("Chair", cipher);
            Assert.Equal("Chair", encrypting.Decrypt(cipher));
            Assert.Equal("Chair", encrypting.Decrypt(encrypting.Encrypt("Chair", "other key"), "other key"));
            Assert.NotEqual(cipher, encrypting.Encrypt("Chair", "other key"));

            // With encryption on, the string @Name is stored as the same cipher Encrypt gave,
            // which Names reads raw, while reads through the instance decrypt it to Chair.
            Assert.True(encrypting.ExecuteNoneQuery("INSERT INTO Item(Name, Price) VALUES(@Name, @Price)",
                Operations.CommandType.Text, new Parameter("@Name", "Chair"), new Parameter("@Price", 3m)));
            Assert.Equal(cipher, Database.Names());
            Assert.Equal("Chair", encrypting.ExecuteQuery<Item>(SelectItems).Name);
            List<Parameter> outputs;
            // The string output from ItemName is decrypted too, giving Chair for Id 1.
            Assert.True(encrypting.ExecuteNoneQuery("ItemName", out outputs, Operations.CommandType.StoredProcedure,
                new Parameter("@Id", 1), new Parameter("@Name", "", Parameter.Direction.Output)));
            Assert.Equal("Chair", outputs[0].Value);
        }

        /// <summary>
        /// Each default passes its rule, so a fresh CheckedItem stores, and each theory case breaks
        /// exactly one property.
        /// </summary>
        public class CheckedItem
        {
            [AutoValidation(Type = AutoValidation.ValidationType.String, ErrorMessage = "String")]
            public string Name { get; set; } = "Checked";
            [AutoValidation(Type = AutoValidation.ValidationType.Number, ErrorMessage = "Number")]
            public object Quantity { get; set; } = 3;
            [AutoValidation(Type = AutoValidation.ValidationType.NumberIsBiggerThan, ErrorMessage = "NumberIsBiggerThan")]
            public decimal Price { get; set; } = 1m;
            [AutoValidation(Type = AutoValidation.ValidationType.NumberIsLessThan, ErrorMessage = "NumberIsLessThan")]
            public int Category { get; set; } = -1;
            [AutoValidation(Type = AutoValidation.ValidationType.DatAndTime, ErrorMessage = "DatAndTime")]
            public string Added { get; set; } = "2026-12-14";
            [AutoValidation(Type = AutoValidation.ValidationType.Custom, Expression = "^[A-Z][0-9]$", ErrorMessage = "Custom")]
            public string Code { get; set; } = "A1";
        }

        /// <summary>
        /// Only Name, Price and Category are placeholders; the other properties are validated but
        /// not stored.
        /// </summary>
        private const string InsertChecked = "INSERT INTO Item(Name, Price, Category) VALUES(@Name, @Price, @Category)";

        [Fact]
        public void AValidObjectIsStoredWithAutoValidation()
        {
            // allowAutoValidation turns the checks on; Names shows the insert went through.
            var validating = new Operations(Database.ConnectionString, allowAutoValidation: true);
            Assert.True(validating.ExecuteNoneQuery(InsertChecked, new CheckedItem(), Operations.CommandType.Text));
            Assert.Equal("Checked", Database.Names());
        }

        // NumberIsBiggerThen and NumberIsLessThen are decimals, which an attribute cannot set: both stay 0.
        [Theory]
        [InlineData("Name", " ", "String")]
        [InlineData("Quantity", "three", "Number")]
        [InlineData("Price", 0, "NumberIsBiggerThan")]
        [InlineData("Category", 0, "NumberIsLessThan")]
        [InlineData("Added", "not a date", "DatAndTime")]
        [InlineData("Code", "a1", "Custom")]
        public void EachValidationTypeFailsBeforeTheDatabase(string property, object value, string errorMessage)
        {
            // With limits of 0, Price 1 passes NumberIsBiggerThan while 0 fails, and Category -1
            // passes NumberIsLessThan while 0 fails.
            var item = new CheckedItem();
            var propertyInfo = typeof(CheckedItem).GetProperty(property);
            // Convert.ChangeType turns the InlineData value into the property's type, such as int
            // 0 into decimal 0 for Price.
            propertyInfo.SetValue(item, Convert.ChangeType(value, propertyInfo.PropertyType));
            var validating = new Operations(Database.ConnectionString, allowAutoValidation: true);
            // Each case fails with the attribute's ErrorMessage, and the null Names afterwards
            // shows no row reached the table.
            Assert.Equal(errorMessage, Assert.ThrowsAny<Exception>(() => validating.ExecuteNoneQuery(InsertChecked, item, Operations.CommandType.Text)).Message);
            Assert.Null(Database.Names());
        }
    }
}
