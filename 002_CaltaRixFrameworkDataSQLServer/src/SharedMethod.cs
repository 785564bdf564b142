/*
 * Static helpers that find the running assembly's folder and parse enum names.
 */
using System;
using System.IO;
using System.Reflection;

namespace CaltaRix.Framework.Data.SQLServer
{
    class SharedMethod
    {
        internal static String AssemblyDirectory
        {
            get 
            {
                // CodeBase is a URI, so it is unescaped into a local path before the folder is
                // taken; for example, %20 becomes a space.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        internal static T Parse<T>(string value)
        {
            // Matching ignores case. An unknown name makes Enum.Parse throw, as does a T that is
            // not an enum type.
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
