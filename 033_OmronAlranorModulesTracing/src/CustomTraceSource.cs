/*
 * Wraps a System.Diagnostics.TraceSource whose listeners are built from registry settings, and
 * sends each message to all of those listeners. LoadConfig clears the current listeners (unless
 * the instance is in event-log mode), walks the "listeners" subkey, and for each enabled entry
 * loads an assembly, creates the named TraceListener type, copies its attributes and output
 * options, adds it and sets the source level. The level-specific methods compare the switch level
 * with a threshold and hand the message to DumpMessage, which writes to each listener under a lock
 * shared by all instances.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// CustomTraceSource Class is the Trace source delivering trace messages to multiple different listeners.
    /// </summary>
    [Guid("A9462FBA-F663-4598-8D0A-D26C03E5C88E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CustomTraceSource : ICustomTraceSource
    {
        /// <summary>
        /// Static, so writes from every instance through every listener are serialized, not just
        /// writes within one source.
        /// </summary>
        private static object mSync = new object();
        /// <summary>
        /// When true, LoadConfig keeps the listeners already attached and only loads registry
        /// entries whose subkey name contains "FileLog".
        /// </summary>
        private bool isEventLog;
        /// <summary>
        /// Underlying trace source
        /// </summary>
        private TraceSource mTrace;

        /// <summary>
        /// CustomTraceSource initializer
        /// </summary>
        /// <param name="name">Source name</param>
        public CustomTraceSource(string name)
        {
            // Unless application configuration defines this source, its switch starts at Off, so
            // the level-checked methods write nothing until a registry entry sets a level.
            mTrace = new TraceSource(name);
            isEventLog = false;
        }

        /// <summary>
        /// CustomTraceSource initializer
        /// </summary>
        /// <param name="name">Source name</param>
        public CustomTraceSource(string name, bool isEventLog)
        {
            mTrace = new TraceSource(name);
            this.isEventLog = isEventLog;
        }

        #region ICustomTraceSource Members

        /// <summary>
        /// Trace error message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        public virtual void TraceError(string message, int id)
        {
            // SourceLevels are cumulative masks compared numerically: Error is 3, Warning 7,
            // Information 15, Verbose 31, so a switch at Warning passes here (7 >= 3) while Off
            // (0) does not.
            if (mTrace.Switch.Level >= SourceLevels.Error)
            {
                DumpMessage(TraceEventType.Error, message, id);
            }
        }

        /// <summary>
        /// Trace error message
        /// </summary>
        /// <param name="message">Message</param>
        public virtual void TraceError(string message)
        {
            // Same check as the overload above, with trace code 0.
            if (mTrace.Switch.Level >= SourceLevels.Error)
            {
                DumpMessage(TraceEventType.Error, message, 0);
            }
        }

        /// <summary>
        /// Trace warning message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        public virtual void TraceWarning(string message, int id)
        {
            // Needs at least Warning (7); a switch at Error (3) drops the message.
            if (mTrace.Switch.Level >= SourceLevels.Warning)
            {
                DumpMessage(TraceEventType.Warning, message, id);
            }
        }

        /// <summary>
        /// Trace warning message
        /// </summary>
        /// <param name="message">Message</param>
        public virtual void TraceWarning(string message)
        {
            if (mTrace.Switch.Level >= SourceLevels.Warning)
            {
                DumpMessage(TraceEventType.Warning, message, 0);
            }
        }

        /// <summary>
        /// Trace information message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        public virtual void TraceInformation(string message, int id)
        {
            // Needs Information (15) or Verbose (31).
            if (mTrace.Switch.Level >= SourceLevels.Information)
            {
                DumpMessage(TraceEventType.Information, message, id);
            }
        }

        /// <summary>
        /// Trace information message
        /// </summary>
        /// <param name="message">Message</param>
        public virtual void TraceInformation(string message)
        {
            if (mTrace.Switch.Level >= SourceLevels.Information)
            {
                DumpMessage(TraceEventType.Information, message, 0);
            }
        }

        /// <summary>
        /// Trace verbose message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        public virtual void Trace(string message, int id)
        {
            // Only a Verbose (31) switch passes this check.
            if (mTrace.Switch.Level >= SourceLevels.Verbose)
            {
                DumpMessage(TraceEventType.Verbose, message, id);
            }
        }

        /// <summary>
        /// Trace verbose message
        /// </summary>
        /// <param name="message">Message</param>
        public virtual void Trace(string message)
        {
            if (mTrace.Switch.Level >= SourceLevels.Verbose)
            {
                DumpMessage(TraceEventType.Verbose, message, 0);
            }
        }

        /// <summary>
        /// Trace message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        /// <param name="type">Event Type</param>
        [ComVisible(false)]
        public virtual void Trace(string message, int id, TraceEventType type)
        {
            // No level check: the message reaches the listeners whatever the switch level, even
            // Off.
            DumpMessage(type, message, id);
        }

        /// <summary>
        /// Trace message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="type">Event Type</param>
        [ComVisible(false)]
        public virtual void Trace(string message, TraceEventType type)
        {
            DumpMessage(type, message, 0);
        }

        /// <summary>
        /// Load trace listeners configuration from HKLM
        /// </summary>
        /// <param name="path">key path</param>
        public void LoadConfig(string path)
        {
            // The path is relative to HKEY_LOCAL_MACHINE.
            LoadConfig(Microsoft.Win32.Registry.LocalMachine, path);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Trace listeners
        /// </summary>
        [ComVisible(false)]
        public TraceListenerCollection Listeners
        {
            // Returns the live collection; in normal mode listeners added through it are removed
            // by the next LoadConfig.
            get { return mTrace.Listeners; }
        }

        /// <summary>
        /// Trace attributes
        /// </summary>
        [ComVisible(false)]
        public StringDictionary Attributes
        {
            get { return mTrace.Attributes; }
        }

        /// <summary>
        /// Trace source levels
        /// </summary>
        [ComVisible(false)]
        public SourceLevels SourceLevels
        {
            // Reflects the level set by the most recently loaded registry listener, or the initial
            // level if none loaded.
            get { return mTrace.Switch.Level; }
        }

        /// <summary>
        /// Load trace settings
        /// </summary>
        /// <param name="key"></param>
        /// <param name="path"></param>
        [ComVisible(false)]
        public void LoadConfig(Microsoft.Win32.RegistryKey key, string path)
        {
            if ((key == null) || (path == null))
            {
                // The exception carries no parameter name, so callers cannot tell which argument
                // was null.
                throw new ArgumentNullException();
            }

            // Listeners are cleared before the key is opened, so a missing key still leaves a
            // normal-mode source with no listeners.
            Initialize();

            // Opened read-only; a missing key gives null rather than an exception.
            Microsoft.Win32.RegistryKey regKey = key.OpenSubKey(path, false);
            if (regKey == null)
            {
                return;
            }

            using (regKey)
            {
                LoadListenersConfig(regKey);
            }
        }
        #endregion

        /// <summary>
        /// In event-log mode existing listeners survive and registry listeners are added next to
        /// them; otherwise each load starts from an empty collection.
        /// </summary>
        private void Initialize()
        {
            if (!isEventLog)
            {
                mTrace.Listeners.Clear();
            }
            
        }

        private void LoadListenersConfig(Microsoft.Win32.RegistryKey regKey)
        {
            if (regKey == null)
            {
                return;
            }

            // Expected layout is path\listeners\entryName, one subkey per listener.
            Microsoft.Win32.RegistryKey regKeyListeners = regKey.OpenSubKey("listeners");
            if (regKeyListeners == null)
            {
                return;
            }

            using (regKeyListeners)
            foreach (string subName in regKeyListeners.GetSubKeyNames())
            {
                // String.Contains is case-sensitive here, so an entry named "filelog" is skipped
                // in event-log mode.
                if (isEventLog)
                {
                    if (!subName.Contains("FileLog"))
                    {
                        continue;
                    }
                }
                // A subkey removed between enumeration and opening gives null and is skipped.
                Microsoft.Win32.RegistryKey regSubKey = regKeyListeners.OpenSubKey(subName);
                if (regSubKey == null)
                {
                    continue;
                }

                using (regSubKey)
                {
                    LoadSingleListenerConfig(regSubKey);
                }
            }
        }

        private void LoadSingleListenerConfig(Microsoft.Win32.RegistryKey regKey)
        {
            if (regKey == null)
            {
                return;
            }

            // A missing enable value defaults to "False", so entries must opt in; bool.Parse
            // accepts true or false in any letter case.
            bool enable = bool.Parse((string)regKey.GetValue("enable", bool.FalseString));
            if (!enable)
            {
                return;
            }

            char[] splitter = { ',' };

            // Missing values fall back to empty text, Off and None; each is cast to string, so
            // values must be stored as string data.
            string assembly = (string)regKey.GetValue("assembly", "");
            string type = (string)regKey.GetValue("type", "");
            string initializeData = (string)regKey.GetValue("initializeData", "");
            string sourceLevel = (string)regKey.GetValue("sourceLevel", SourceLevels.Off.ToString());
            string traceOutputOptions = (string)regKey.GetValue("traceOutputOptions", TraceOptions.None.ToString());

            try
            {
                // Assembly.Load takes an assembly name, not a file path; any exception from here
                // on skips this listener without a report.
                System.Reflection.Assembly traceAssembly = System.Reflection.Assembly.Load(assembly);
                // A non-empty initializeData becomes the single constructor argument, so the type
                // needs a constructor taking one string; empty text selects the parameterless
                // constructor.
                object[] parameters = initializeData != string.Empty ? new object[] { initializeData } : null;
                // The type name is matched ignoring case; an unknown type gives null, and the next
                // member access on listener throws into the catch.
                TraceListener listener = (TraceListener)traceAssembly.CreateInstance(type, true,
                    System.Reflection.BindingFlags.CreateInstance, null, parameters, null, null);
                // Optional subkey whose value names and data become listener attributes, set
                // before the listener is added; WcfTraceListener reads them on its first trace.
                Microsoft.Win32.RegistryKey regKeyAttributes = regKey.OpenSubKey("Attributes");
                using (regKeyAttributes)
                if (regKeyAttributes != null)
                {
                    foreach (string name in regKeyAttributes.GetValueNames())
                    {
                        listener.Attributes.Add(name, (string)regKeyAttributes.GetValue(name));
                    }
                }

                // Comma-separated names matched exactly without trimming: "DateTime,ThreadId"
                // gives DateTime|ThreadId, but "DateTime, ThreadId" gives only DateTime because "
                // ThreadId" maps to None.
                string[] options = traceOutputOptions.Split(splitter);
                foreach (string option in options)
                {
                    listener.TraceOutputOptions |= ToTraceOptions(option);
                }

                // Each loaded listener overwrites the switch level, so the last entry enumerated
                // decides it for the whole source: entries at Error then Verbose leave the switch
                // at Verbose.
                mTrace.Listeners.Add(listener);
                mTrace.Switch.Level = ToSourceLevel(sourceLevel);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any other text, including "Critical" and "All", maps to Off, which silences every
        /// level-checked method.
        /// </summary>
        private SourceLevels ToSourceLevel(string level)
        {
            switch (level)
            {
                case "Information": return SourceLevels.Information;
                case "Verbose": return SourceLevels.Verbose;
                case "Error": return SourceLevels.Error;
                case "Warning": return SourceLevels.Warning;
                default: return SourceLevels.Off;
            }
        }

        /// <summary>
        /// Unknown names map to None, which leaves the OR in the caller unchanged.
        /// </summary>
        private TraceOptions ToTraceOptions(string option)
        {
            switch (option)
            {
                case "Callstack": return TraceOptions.Callstack;
                case "DateTime": return TraceOptions.DateTime;
                case "LogicalOperationStack": return TraceOptions.LogicalOperationStack;
                case "ProcessId": return TraceOptions.ProcessId;
                case "ThreadId": return TraceOptions.ThreadId;
                case "Timestamp": return TraceOptions.Timestamp;
                default: return TraceOptions.None;
            }
        }

        /// <summary>
        /// Every listener gets a new TraceEventCache, so time and thread data reflect the moment of
        /// writing to that listener; the message travels as a one-element data array.
        /// </summary>
        private void DumpMessage(TraceEventType type, string message, int id)
        {
            foreach (TraceListener listener in mTrace.Listeners)
            {
                // Exceptions are caught per listener, so one failing listener does not stop
                // delivery to the rest.
                try
                {
                    lock (CustomTraceSource.mSync)
                    {
                        listener.TraceData(new TraceEventCache(), mTrace.Name, type, id, new object[] { message });
                        // Flushing after each message pushes it out at once rather than leaving it
                        // buffered.
                        listener.Flush();
                    }
                }
                catch
                {
                }
            }
        }
        
    }
}
