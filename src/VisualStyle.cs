/*
 * Names the visual styles; Light is its only member.
 */
namespace MagnuM
{
    public enum VisualStyle
    {
        Light
    }
}
