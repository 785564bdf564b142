/*
 * Declares an attribute with no members that marks code elements.
 */
using System;

namespace CaltaRix.Framework.Data.SQLServer
{
    public class PrimaryKey : System.Attribute
    {
        public PrimaryKey()
            : base()
        {
        }
    }
}
