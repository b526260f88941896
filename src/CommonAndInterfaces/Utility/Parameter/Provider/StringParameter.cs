/*
 * A string parameter with no range check; subscribers are told the string itself.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class StringParameter : ProviderParameter<string>
    {
    }
}
