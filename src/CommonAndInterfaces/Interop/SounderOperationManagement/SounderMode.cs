namespace Lornevia.CommonAndInterfaces.Interop.SounderOperationManagement
{
    /// <summary>
    /// Operation modes an observer can subscribe to.
    /// </summary>
    public enum SounderMode
    {
        SounderMode_Active = 1
    }
}
