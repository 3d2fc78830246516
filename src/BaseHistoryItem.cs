/*
 * Holds a history entry's category, which only its constructor sets.
 */
namespace MagnuM
{
    public class BaseHistoryItem
    {
        public BaseHistoryItem(EHistoryType type)
        {
            Type = type;
        }

        public EHistoryType Type { get; private set; }
    }
}
