/*
 * Declares the operations a document implements to lay out three-way diff, merge and output views.
 * DiffSide3 lists three members, and no behaviour lives here.
 */
using System.Windows.Forms;

namespace Albevan.Diffs
{
    public enum DiffSide3 { SourceFrom, SourceTo, Target };

    public interface IDiff3Document
    {
        void SetDiff3(Diff3Results results, DiffSide side);
        void SetDiff3FullViewLeft(Diff3Results results);
        void SetDiff3FullViewRight(Diff3Results results);
        void SetDiff3MergeView(Diff3Results results, DiffSide side, MergeChangesToDisplay mergeChangesToDisplay);
        void SetDiff3MergeViewLeft(Diff3Results results);
        void SetDiff3MergeViewRight(Diff3Results results);
        void SetDiff3Output(Diff3Results results);
    }
}
