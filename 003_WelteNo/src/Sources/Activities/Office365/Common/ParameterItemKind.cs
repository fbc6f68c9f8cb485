/*
 * Kinds of data a parameter item can hold, from scalars to dictionaries and GUIDs.
 */
namespace WelteNo
{
    public enum ParameterItemKind
    {
        DateTime,
        Integer,
        Number,
        String,
        Boolean,
        Dictionary,
        Guid,
    }
}
