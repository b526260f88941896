namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Service key of the sounder operation control, which tells when the sounder operates.
    /// </summary>
    public interface ISounderOperationControl
    {
    }
}
