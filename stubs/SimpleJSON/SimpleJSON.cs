// Stand-in for the SimpleJSON parser: the game imports its namespace and calls none of it.
namespace SimpleJSON
{
    public abstract class JSONNode { }
}
