/*
 * Carries one value of any type, given at construction or set later, as event data.
 */
using System;

namespace Neurotec.ClusterConfigurator.Controls
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs()
        {

        }

        public EventArgs(T target)
        {
            Target = target;
        }

        public T Target { get; set; }
    }
}
