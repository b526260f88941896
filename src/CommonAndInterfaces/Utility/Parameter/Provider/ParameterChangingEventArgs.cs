namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Value is the new value; the parameter still holds the old one.
    /// </summary>
    public class ParameterChangingEventArgs : ParameterChangedEventArgs
    {
        public ParameterChangingEventArgs(string name, object value) : base(name, value)
        {
        }
    }
}
