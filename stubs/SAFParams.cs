// Stand-in for the host's parameter set: named values in a dictionary whose names ignore case.
using System;
using System.Collections.Generic;

namespace Mellaria.SAF.SAFParamsTypeLib
{
    public class SAFParams : ISAFParams
    {
        private readonly Dictionary<string, object> mValues =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object get_Value(string Name)
        {
            return mValues.TryGetValue(Name, out object value) ? value : null;
        }

        public void set_Value(string Name, object Value)
        {
            mValues[Name] = Value;
        }
    }
}
