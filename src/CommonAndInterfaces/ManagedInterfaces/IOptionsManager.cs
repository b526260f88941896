namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Options of the installed product.
    /// </summary>
    public interface IOptionsManager
    {
        /// <summary>
        /// The product group, "Sonar" or "Echosounder".
        /// </summary>
        string ProductGroupId { get; }
    }
}
