namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Hands a plug-in the services of the program that loads it.
    /// </summary>
    public interface IIntegrator
    {
        /// <summary>
        /// The service that implements serviceType, or null.
        /// </summary>
        object LocateService(System.Type serviceType);
    }
}
