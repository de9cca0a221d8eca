/*
 * Trace source whose configuration is loaded from the machine environment variable
 * HKLM_Software_Omron followed by Tracing\Serial; if the variable is unset, the path is only
 * Tracing\Serial.
 */
using System;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
    public class SerialTrace : CustomTraceSource
    {
        public SerialTrace(string name, bool isEventLog)
            : base(name, isEventLog)
        {
            string filePath = Environment.GetEnvironmentVariable("HKLM_Software_Omron", EnvironmentVariableTarget.Machine) + @"Tracing\Serial";
            this.LoadConfig(filePath);
        }
    }
}
