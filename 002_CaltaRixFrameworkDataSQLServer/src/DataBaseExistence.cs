using System;

namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// Marks if There Is A Need To Check the Database For anything Related
    /// MUst Be Set On A Field That Has Table On ITs Ends (ex.CategoryTableName)
    /// </summary>
    public class DataBaseExistence :Attribute
    {

    }
}
