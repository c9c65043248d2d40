/*
 * Holds the options for filtering the object list: a search text plus flags choosing which object
 * states to show.
 */
namespace DatabaseNoteTaker.Misc
{
    public class FilterSettings
    {
        public string SearchFilter = string.Empty;
        public bool ShowNonRemoved = true; // Show non removed objects.
        public bool ShowRemoved;
        public bool ShowExcluded;
        public bool MissingCommentsOnly;

        internal bool IsFilterApplied()
        {
            // True when any flag differs from its default; SearchFilter is not checked here.
            return ShowExcluded || ShowRemoved || (ShowNonRemoved == false) || MissingCommentsOnly;
        }
    }
}
