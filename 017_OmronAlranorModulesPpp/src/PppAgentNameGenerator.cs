/*
 * Joins a group and hardware key with one space, so "A" and "K1" give "A K1"; null input throws
 * ArgumentNullException and empty input ArgumentException.
 */
using System;

namespace Omron.Alranor.Modules.Ppp
{
    public static class PppAgentNameGenerator
    {
        public static string GenerateAgentName( string group, string HardwareKey )
        {
            if ( group == null || HardwareKey == null ) { throw new ArgumentNullException(); }

            if ( group == "" || HardwareKey == "" ) { throw new ArgumentException(); }

            return group + " " + HardwareKey;
        }
    }
}
