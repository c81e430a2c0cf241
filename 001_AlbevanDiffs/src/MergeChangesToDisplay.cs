/*
 * Bit flags, combinable with OR, choosing which merge change kinds to display.
 */
namespace Albevan.Diffs
{
    [System.Flags()]
    public enum MergeChangesToDisplay
    {
        None = 0, Conflicts = 1, Mergeable = 2, Same = 4, 
    }
}
