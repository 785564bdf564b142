/*
 * Helpers for the mapping and parameter code. ColumnExists tells ReadSqlDataReader whether the
 * current result has a column for a property, AutoValidateObject checks an object's AutoValidation
 * attributes before MapObjectToParameters builds parameters from it, and IsNumber backs the
 * numeric rules.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CaltaRix.Framework.Data.SQLServer
{
    public partial class Operations
    {
        private bool ColumnExists(SqlDataReader reader, string columnName)
        {
            try
            {
                if (reader != null && !string.IsNullOrWhiteSpace(columnName))
                {
                    // The schema table has one row per result column. Filtering its default view
                    // on ColumnName leaves only the rows whose name matches, so a count above zero
                    // means the column exists.
                    reader.GetSchemaTable().DefaultView.RowFilter = "ColumnName= '" + columnName + "'";
                    return (reader.GetSchemaTable().DefaultView.Count > 0);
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
            // Any exception, as well as a null reader or a blank name, is read as a missing
            // column.
            return false;
        }

        /// <summary>
        /// A failed check throws an Exception carrying the attribute's ErrorMessage.
        /// MapObjectToParameters does not catch it, so the public ExecuteNoneQuery or
        /// ExecuteSynchronizedNoneQuery call that started it logs the exception and returns false
        /// before any query runs. The true result carries no other meaning.
        /// </summary>
        private bool AutoValidateObject<T>(T objectToValidate)
        {
            // Properties come from the static type T, so a property declared only on a derived
            // runtime type is not checked.
            foreach (var prop in typeof(T).GetProperties())
            {
                var atr = prop.GetCustomAttributes(true);
                if (atr != null && atr.Length > 0)
                {
                    foreach (var attribute in atr)
                    {
                        var val = objectToValidate.GetType().GetProperty(prop.Name).GetValue(objectToValidate);
                        var validationAttr = attribute as AutoValidation;
                        if (validationAttr != null)
                        {
                            switch (validationAttr.Type)
                            {
                                case AutoValidation.ValidationType.String:
                                    {
                                        // With AllowNull set, the String rule checks nothing.
                                        // Otherwise null, empty and whitespace strings fail, while
                                        // a non-null value of another type passes.
                                        if (!validationAttr.AllowNull)
                                        {
                                            if (val is string)
                                            {
                                                if (string.IsNullOrWhiteSpace(val.ToString()))
                                                {
                                                    throw new Exception(validationAttr.ErrorMessage);
                                                }
                                            }
                                            else if (val == null)
                                            {
                                                throw new Exception(validationAttr.ErrorMessage);
                                            }
                                        }
                                        break;
                                    }
                                case AutoValidation.ValidationType.DatAndTime:
                                    {
                                        DateTime value;
                                        // The value is turned into text and parsed with the
                                        // current culture. Null becomes an empty string and fails,
                                        // so this rule also rejects missing dates.
                                        if (!DateTime.TryParse(Convert.ToString(val), out value))
                                        {

                                            throw new Exception(validationAttr.ErrorMessage);

                                        }
                                        break;
                                    }
                                case AutoValidation.ValidationType.Number:
                                    {
                                        if (!IsNumber(val))
                                        {
                                            throw new Exception(validationAttr.ErrorMessage);
                                        }
                                        break;
                                    }
                                case AutoValidation.ValidationType.NumberIsBiggerThan:
                                    {
                                        if (!IsNumber(val))
                                        {
                                            throw new Exception(validationAttr.ErrorMessage);
                                        }
                                        // The check is strict: with NumberIsBiggerThen set to 10,
                                        // a value of 10 fails and 10.5 passes. A double or float
                                        // outside the decimal range makes Parse throw
                                        // OverflowException, which also stops the call.
                                        var Number = decimal.Parse(val.ToString(), System.Globalization.NumberStyles.Float);
                                        if (Number <= validationAttr.NumberIsBiggerThen)
                                        {
                                            throw new Exception(validationAttr.ErrorMessage);
                                        }
                                        break;
                                    }
                                case AutoValidation.ValidationType.NumberIsLessThan:
                                    {
                                        if (!IsNumber(val))
                                        {
                                            throw new Exception(validationAttr.ErrorMessage);
                                        }
                                        var Number = decimal.Parse(val.ToString(), System.Globalization.NumberStyles.Float);
                                        // Also strict: with NumberIsLessThen set to 5, a value of
                                        // 5 fails and 4.99 passes.
                                        if (Number >= validationAttr.NumberIsLessThen)
                                        {
                                            throw new Exception(validationAttr.ErrorMessage);
                                        }
                                        break;
                                    }
                                case AutoValidation.ValidationType.Custom:
                                    {
                                        // The pattern may match anywhere in the value's text
                                        // unless Expression is anchored. A null value is tested as
                                        // an empty string.
                                        if (!Regex.IsMatch(Convert.ToString(val), validationAttr.Expression))
                                        {
                                            throw new Exception(validationAttr.ErrorMessage);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            return true;
        }

        private bool IsNumber(object value)
        {
            // Only boxed built-in numeric types count; numeric strings, char, bool and null do
            // not. A nullable number that has a value counts, because it boxes as its underlying
            // type.
            return (value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal);
        }
    }
}
