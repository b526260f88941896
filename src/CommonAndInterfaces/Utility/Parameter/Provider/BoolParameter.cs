namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Subscribers are told the value as an int, 0 or 1.
    /// </summary>
    public class BoolParameter : ProviderParameter<bool>
    {
        protected override object Published
        {
            get { return Value ? 1 : 0; }
        }
    }
}
