/*
 * Lists three outcome states numbered from 1, so zero matches no member.
 */
namespace IxleRel.Enums
{
    public enum QueryResult
    {
        OK = 1,
        Error = 2,
        Warning = 3
    }
}
