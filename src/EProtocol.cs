/*
 * The two protocols an IProtocol reports through its Protocol property.
 */
namespace MagnuM
{
    public enum EProtocol
    {
        MagnuM8,
        MB1
    }
}
