/*
 * An int parameter with no range check that converts implicitly to its Value.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class IntParameter : ProviderParameter<int>
    {
        public static implicit operator int(IntParameter parameter)
        {
            return parameter.Value;
        }
    }
}
