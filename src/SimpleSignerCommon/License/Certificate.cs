/*
 * Declares an empty public class in the license namespace, with no members.
 */
namespace SimpleSignerCommon.License
{
    public class Certificate
    {
    }
}
