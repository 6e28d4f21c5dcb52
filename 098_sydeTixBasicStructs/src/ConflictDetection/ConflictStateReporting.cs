/*
 * Contract for pushing conflict status out: an implementer receives a ConflictState, which holds
 * an array of ConflictItem value records, each with an index, an id, display text and four
 * independent status flags.
 */
namespace ConflictDetection
{
    public interface IConflictStateReporting
    {
        void UpdateState(ConflictState state);
    }

    public class ConflictState
    {
        public ConflictItem[] Items;
    }

    public struct ConflictItem
    {
        public int Ix;
        public string Id;
        public string Title;
        public string UserMessage;

        public bool IsConflictPresent;
        public bool IsEnforced;
        public bool IsFailed;
        public bool IsZombie;

        /// <summary>
        /// Every field is assigned here, as a C# struct constructor must do.
        /// </summary>
        public ConflictItem(int ix, string id, string title, string userMessage, bool isConflictPresent, bool isEnforced, bool isFailed, bool isZombie)
        {
            Ix = ix;
            Id = id;
            Title = title;
            UserMessage = userMessage;

            IsConflictPresent = isConflictPresent;
            IsEnforced = isEnforced;
            IsFailed = isFailed;
            IsZombie = isZombie;
        }
    }

}
