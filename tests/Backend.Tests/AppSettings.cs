using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using Xunit;

// Tests change the app settings that Operations and Logger read: none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    // Changes the test assembly's app settings (a null value removes the key) until it is disposed.
    sealed class AppSettings : IDisposable
    {
        private readonly Stack<KeyValuePair<string, string>> oldValues = new Stack<KeyValuePair<string, string>>();

        public AppSettings Set(string key, string value)
        {
            oldValues.Push(new KeyValuePair<string, string>(key, ConfigurationManager.AppSettings[key]));
            Write(key, value);
            return this;
        }

        public void Dispose()
        {
            while (oldValues.Count > 0)
            {
                var old = oldValues.Pop();
                Write(old.Key, old.Value);
            }
        }

        // Mono reads the app's configuration once and keeps it, and RefreshSection does not reload it:
        // the settings are changed in that kept configuration, in memory.
        private static void Write(string key, string value)
        {
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            configuration.AppSettings.Settings.Remove(key);
            if (value != null)
                configuration.AppSettings.Settings.Add(key, value);
        }
    }
}
