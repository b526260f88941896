/*
 * A double parameter whose sets from outside are range-checked, and which converts implicitly to
 * its value.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class DoubleParameter : ProviderParameter<double>
    {
        /// <summary>
        /// The bounds stay open until Initialize narrows them, so any value but NaN passes.
        /// </summary>
        private double _minimum = double.MinValue;
        private double _maximum = double.MaxValue;

        /// <summary>
        /// Starts at value; a set from outside must lie within minimum..maximum.
        /// </summary>
        public DoubleParameter Initialize(string name, string description, double value, double minimum, double maximum, double defaultValue)
        {
            _minimum = minimum;
            _maximum = maximum;
            Initialize(name, description, value);
            return this;
        }

        protected override bool InRange(double value)
        {
            // The bounds are inclusive: with 10..1000, 10 passes, 5 fails and SetFromOutside
            // returns 1; NaN fails both comparisons.
            return value >= _minimum && value <= _maximum;
        }

        public static implicit operator double(DoubleParameter parameter)
        {
            return parameter.Value;
        }
    }
}
