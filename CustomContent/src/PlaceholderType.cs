/*
 * Declares an empty public class in the CustomContent namespace, with no members.
 */
namespace CustomContent
{
    public class PlaceholderType
    {
    }
}
