using System;

namespace Neurotec.ClusterConfigurator.Model
{
    /// <summary>
    /// Type of the message that is generated while analyzing the model.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Warnings and errors come from checking the model, while Log carries plain progress
        /// messages.
        /// </summary>
        Error,
        Warning,
        Log
    }
}
