/*
 * Event data carrying one value of any type, fixed at construction.
 */
using System;

namespace ValnoRa.Base.ComponentModel
{
    public class ParameterEventArgs<T> : EventArgs
    {
        public ParameterEventArgs(T parameter)
        {
            Parameter = parameter;
        }

        public T Parameter { get; private set; }
    }
}
