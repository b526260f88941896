// Stand-in for the host's options manager: the product group that the host was started for.
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.Stubs
{
    public class OptionsManager : IOptionsManager
    {
        public OptionsManager(string productGroupId)
        {
            ProductGroupId = productGroupId;
        }

        public string ProductGroupId { get; private set; }
    }
}
