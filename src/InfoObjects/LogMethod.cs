/*
 * Bit-flag log destinations that combine by OR; none (zero) means no output.
 */
using System;

namespace Neurotec.ClusterConfigurator.Model
{
    [Flags]
    public enum LogMethod
    {
        none = 0,
        Stdout = 1,
        stderr = 2,
        syslog = 4,
        file = 8,
        remoteLogger = 16
    }
}
