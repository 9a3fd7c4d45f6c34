// Stands in for the Silverlight 5 runtime: the attributes that mark a type and its members as
// reachable from page script through the HTML bridge.
namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }
}
