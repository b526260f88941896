/*
 * Carries a parameter's name and its new value, boxed, to ParameterChanged handlers;
 * ParameterChangingEventArgs reuses it for ParameterChanging.
 */
using System;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
