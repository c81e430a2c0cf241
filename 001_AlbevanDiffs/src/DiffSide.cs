/*
 * Chooses which layout Diff2Document.SetDiff builds: left, right or combined.
 */
namespace Albevan.Diffs
{
    public enum DiffSide
    {
        Left = 0,
        Right = 1,
        Combined = 2,
    }
}
