// Stand-in for the host's parameters type library: only the members that this project calls.
namespace Mellaria.SAF.SAFParamsTypeLib
{
    /// <summary>
    /// A set of named values; a missing name reads null.
    /// </summary>
    public interface ISAFParams
    {
        object get_Value(string Name);

        void set_Value(string Name, object Value);
    }
}
