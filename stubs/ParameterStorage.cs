// Stand-in for the host's parameter storage that it hands to LoadState_r and SaveState_r: named
// values kept in memory.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.Stubs
{
    public class ParameterStorage : IHierarchicalParameterStg2
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public double GetValue(string name, double defaultValue)
        {
            object value;
            return _values.TryGetValue(name, out value) ? Convert.ToDouble(value) : defaultValue;
        }

        public int GetValue(string name, int defaultValue)
        {
            object value;
            return _values.TryGetValue(name, out value) ? Convert.ToInt32(value) : defaultValue;
        }

        public void SetValue(string name, double value)
        {
            _values[name] = value;
        }

        public void SetValue(string name, int value)
        {
            _values[name] = value;
        }
    }
}
