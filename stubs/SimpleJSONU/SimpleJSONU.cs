// Replacement for SimpleJSON (namespace "SimpleJSONU"), the JSON node library (outside code, not served by any
// registry). src/ only imports the namespace (AchievementsBehaviour.cs: `using SimpleJSONU;`) and calls none
// of its members, so this holds only the library's node type, empty: a namespace without a type does not
// exist for another assembly.
namespace SimpleJSONU
{
    public class JSONNode
    {
    }
}
