namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Storage of named values that components load and save their state in.
    /// </summary>
    public interface IHierarchicalParameterStg2
    {
        double GetValue(string name, double defaultValue);
        int GetValue(string name, int defaultValue);
        void SetValue(string name, double value);
        void SetValue(string name, int value);
    }
}
