using System;

namespace CaltaRix.Framework.Data.SQLServer
{
    /// <summary>
    /// Marks The Field as FK to Prevent Improper DataBase Performance
    /// </summary>
    public class ForeignKey  : Attribute
    {
    }
}
