/*
 * An enum holding a single value, BaseClass, equal to zero.
 */
namespace RenleRa.Json.Examples
{
    public enum JNObjectType
    {
        BaseClass
    }
}
