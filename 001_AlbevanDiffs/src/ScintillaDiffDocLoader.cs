/*
 * Loads a DiffDocument into Scintilla-based controls: it fills the editor text and then decorates
 * each line with markers and character styles chosen by the line's LineState. The diff and blame
 * views go through AddMarkers, and the merged-output view goes through AddOutputMarkers and then
 * MarkOutputLine. Every path sets the control text before decorating, because the decoration finds
 * each line by its index in doc.Lines. A changed line gets a pair of markers: a margin symbol and
 * a full-line background. The static dictionaries map those marker numbers back to display names.
 */
using System;
using System.Collections.Generic;
using Scintilla.Enums;

namespace Albevan.Diffs
{
    /// <summary>
    /// Stateless static helper: every method takes the target controls and the document as
    /// arguments, and the only shared state is the two name tables built once by the static
    /// constructor.
    /// </summary>
    public class ScintillaDiffDocLoader
    {
        /// <summary>
        /// Keys are bit masks holding exactly two set bits, one for each marker that AddMarkers
        /// places on a line, so a key can be matched against the combined marker set of a line
        /// (Scintilla reports it as a bit mask). Adding an entry whose mask is already present
        /// would throw ArgumentException.
        /// </summary>
        public static Dictionary<long, string> MarkerNames = new Dictionary<long, string>();
        /// <summary>
        /// Unlike MarkerNames, keys here are single marker numbers as used by AddOutputMarkers and
        /// MarkOutputLine, not combined masks.
        /// </summary>
        public static Dictionary<long, string> MarkerOutputNames = new Dictionary<long, string>();

        /// <summary>
        /// Runs once, before the first use of the class, so both tables are filled before any Show
        /// method is called. A duplicate key in either Add sequence would throw here and leave the
        /// type unusable, with a TypeInitializationException.
        /// </summary>
        static ScintillaDiffDocLoader()
        {
            // Each Bits pair is the margin marker and the background marker that AddMarkers
            // assigns to one LineState; for example ChangedTo adds markers 2 and 22, giving 4 +
            // 4194304 = 4194308. The pairs must be changed together with the switch in AddMarkers.
            MarkerNames.Add(Bits(2, 22), "Text after change");
            MarkerNames.Add(Bits(3, 23), "Text before change");
            MarkerNames.Add(Bits(4, 24), "Added text");
            MarkerNames.Add(Bits(5, 25), "Deleted text");
            MarkerNames.Add(Bits(6, 26), "Non-checked local in changes");
            MarkerNames.Add(Bits(16, 21), "Deleted text, same as their change");
            MarkerNames.Add(Bits(15, 20), "Mergeable deleted text");
            MarkerNames.Add(Bits(14, 19), "Their deletes conflicts with your change");
            MarkerNames.Add(Bits(13, 18), "Added text, same as their change");
            MarkerNames.Add(Bits(12, 17), "Mergeable added text");
            // The background partner of marker 11 is marker 1, not a number in the 17–30 range,
            // which matches ConflictAdd in AddMarkers (markers 11 and 1); the key is 2048 + 2 =
            // 2050.
            MarkerNames.Add(Bits(11, 1), "Their added text conflicts with your change");
            MarkerNames.Add(Bits(10, 30), "Thier change is the same as your change");
            MarkerNames.Add(Bits(9, 29), "Mergeable changed text");
            MarkerNames.Add(Bits(8, 28), "Their changed text conflicts with your change");

            // These numbers follow the marker definitions in AddOutputMarkers and the choices in
            // MarkOutputLine, for example 5 and 6 for the pixmaps shown when a neighbouring line
            // was merged below or above.
            MarkerOutputNames.Add(2, "Thier change text");
            MarkerOutputNames.Add(3, "Your change text");
            MarkerOutputNames.Add(8, "Resolved Text");
            MarkerOutputNames.Add(27, "No matching text");
            MarkerOutputNames.Add(4, "Text merged from theirs");
            MarkerOutputNames.Add(5, "Deletion merged below");
            MarkerOutputNames.Add(6, "Deletion merged above");
            MarkerOutputNames.Add(10, "Conflict resolved below");
            MarkerOutputNames.Add(11, "Conflict resolved above");
            MarkerOutputNames.Add(12, "Original text, merge undone below");
            MarkerOutputNames.Add(13, "Original text, merge undone above");
            MarkerOutputNames.Add(14, "Orginal text - merge undone");
            MarkerOutputNames.Add(9, "Mergeable changed text");
        }

        

        

        #region Show Diffs

        /// <summary>
        /// Fills two side-by-side controls: the document text and the line-number text. Both must
        /// be loaded before AddMarkers, which finds line start positions and places markers by line
        /// index.
        /// </summary>
        public static void ShowDiffDocument(ScintillaExtra numbers, ScintillaExtra text, DiffDocument doc)
        {
            // Line i of this control is expected to correspond to doc.Lines[i], because AddMarkers
            // counts lines in doc.Lines order and uses that count as the editor line index.
            text.Text = doc.GetDocumentText(); 
            numbers.Text = doc.GetLineNumbersText();

            // Markers and styles are applied after both Text assignments, so they attach to the
            // newly loaded lines.
            AddMarkers(numbers, text, doc);
        }

        /// <summary>
        /// Merged output has no line-number control, so only the text control is loaded and
        /// decorated with the output marker set.
        /// </summary>
        public static void ShowMergedOutput(ScintillaExtra text, DiffDocument doc)
        {
            text.Text = doc.GetDocumentText();
            // Uses the output marker definitions, which reuse numbers 2–28 with different symbols
            // and colours from the diff set, so a control shows one set or the other, whichever
            // was defined last.
            AddOutputMarkers(text, doc);
        }

        /// <summary>
        /// Shows the change-info text in place of the document text but decorates it with the same
        /// per-line diff markers. This lines up only if GetChangeInfo yields one line for each
        /// entry in doc.Lines.
        /// </summary>
        public static void ShowBlameDocument(ScintillaExtra numbers, ScintillaExtra text, DiffDocument doc)
        {
            text.Text = doc.GetChangeInfo();
            // Unlike ShowDiffDocument, numbers.Text is not assigned here, so the number control
            // keeps whatever text it already holds when marker 1 is added to its lines.
            AddMarkers(numbers, text, doc);
        }

        /// <summary>
        /// Defines three text styles and the diff marker set on the text control, then walks
        /// doc.Lines once. Each line gets the shaded background marker on the number control, and
        /// each line whose state is not None gets a margin marker plus a background marker, and for
        /// some states a restyled text run.
        /// </summary>
        private static void AddMarkers(ScintillaExtra numbers, ScintillaExtra text, DiffDocument doc)
        {
            // A 16×16 XPM pixmap with a three-entry colour table; it becomes the margin image of
            // marker 2, used for LineState.ChangedTo.
            string changedTo =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #0088FF\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAABAAAAAAA\"," +
                "\"AAAAAAAABBAAAAAA\"," +
                "\"AAAAAAAABCBAAAAA\"," +
                "\"AAAAAAAABCCBAAAA\"," +
                "\"AAAAAAAABCCCBAAA\"," +
                "\"AAAAAAAABCCCCBAA\"," +
                "\"AAAAAAAABCCCCCBA\"," +
                "\"AAAAAAAABCCCCBAA\"," +
                "\"AAAAAAAABCCCBAAA\"," +
                "\"AAAAAAAABCCBAAAA\"," +
                "\"AAAAAAAABCBAAAAA\"," +
                "\"AAAAAAAABBAAAAAA\"," +
                "\"AAAAAAAABAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"};";
            // Same XPM layout as changedTo, with different pixel rows; it becomes the margin image
            // of marker 3, used for LineState.ChangedFrom.
            string changedFrom =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #0088FF\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAABAAA\"," +
                "\"AAAAAAAAAAABBAAA\"," +
                "\"AAAAAAAAAABCBAAA\"," +
                "\"AAAAAAAAABCCBAAA\"," +
                "\"AAAAAAAABCCCBAAA\"," +
                "\"AAAAAAABCCCCBAAA\"," +
                "\"AAAAAABCCCCCBAAA\"," +
                "\"AAAAAAABCCCCBAAA\"," +
                "\"AAAAAAAABCCCBAAA\"," +
                "\"AAAAAAAAABCCBAAA\"," +
                "\"AAAAAAAAAABCBAAA\"," +
                "\"AAAAAAAAAAABBAAA\"," +
                "\"AAAAAAAAAAAABAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"};";

            // Style numbers 1–3 are passed to SetStyling in the switch below. They are redefined
            // on every call, so loading several documents into one control keeps the same
            // appearance.
            int conflictStyle = 1;
            text.StyleSetFore(conflictStyle, 0x8080FF);

            int normalHighlight = 2;
            text.StyleSetFore(normalHighlight, 0x40FFFF);
            text.StyleSetFont(normalHighlight, "Courier New");
            text.StyleSetBold(normalHighlight, true);

            // Grey, non-bold style applied to text that is going away or is the old side of a
            // change: ChangedFrom, Deleted, MergeableDelete and SameDelete.
            int conflictHighlight = 3;
            text.StyleSetFore(conflictHighlight, 0x707070);
            text.StyleSetFont(conflictHighlight, "Courier New");
            text.StyleSetBold(conflictHighlight, false);

            // Text after change
            text.MarkerDefine(2, MarkerSymbol.Pixmap);
            // A Pixmap marker draws nothing useful until MarkerDefinePixmap supplies its image, so
            // these two calls go as a pair.
            text.MarkerDefinePixmap(2, changedTo);
            text.MarkerDefine(22, MarkerSymbol.Background);
            // Scintilla reads colour integers with blue in the high byte and red in the low byte.
            // Each symbol marker and its Background partner get the same colour so the margin
            // symbol and the line shading match.
            text.MarkerSetBackgroundColor(2, 0xFF8080);
            text.MarkerSetBackgroundColor(22, 0xFF8080);

            // Text before change
            text.MarkerDefine(3, MarkerSymbol.Pixmap);
            text.MarkerDefinePixmap(3, changedFrom);
            text.MarkerDefine(23, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(3, 0xFFC0C0);
            text.MarkerSetBackgroundColor(23, 0xFFC0C0);

            // Added text
            text.MarkerDefine(4, MarkerSymbol.Plus);
            text.MarkerDefine(24, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(4, 0xA0FFA0);
            text.MarkerSetBackgroundColor(24, 0xA0FFA0);

            // Deleted text
            text.MarkerDefine(5, MarkerSymbol.Minus);
            text.MarkerDefine(25, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(5, 0xE0B0FF);
            text.MarkerSetBackgroundColor(25, 0xE0B0FF);

            // Non-checked local changes
            text.MarkerDefine(6, MarkerSymbol.Circle);
            text.MarkerDefine(26, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(6, 0xE080FF);
            text.MarkerSetBackgroundColor(26, 0xE080FF);

            // Section break
            text.MarkerDefine(27, MarkerSymbol.Empty);
            // Marker 27 uses the Empty symbol, so it draws nothing in the margin; only its
            // foreground colour is set. SectionBreak lines also get style 1 on their text.
            text.MarkerSetForegroundColor(27, 0xFF40FF);

            // Conflicting changes
            text.MarkerDefine(8, MarkerSymbol.BoxPlus);
            text.MarkerDefine(28, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(8, 0xFF0060);
            text.MarkerSetBackgroundColor(28, 0xFF0060);

            // Mergeable changes
            text.MarkerDefine(9, MarkerSymbol.CirclePlus);
            text.MarkerDefine(29, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(9, 0xFF4040);
            text.MarkerSetBackgroundColor(29, 0xFF4040);

            // Same Changes
            text.MarkerDefine(10, MarkerSymbol.Circle);
            text.MarkerDefine(30, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(10, 0xFFB060);
            text.MarkerSetBackgroundColor(30, 0xFFB060);

            // Conflicting additions
            text.MarkerDefine(11, MarkerSymbol.BoxPlus);
            // The background partner for conflicting additions is marker 1 because numbers 17–30
            // are already taken by the other pairs; MarkerNames pairs 11 with 1 to match.
            text.MarkerDefine(1, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(11, 0x30A000);
            text.MarkerSetBackgroundColor(1, 0x30A000);

            // Mergeable additions
            text.MarkerDefine(12, MarkerSymbol.CirclePlus);
            text.MarkerDefine(17, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(12, 0x50A060);
            text.MarkerSetBackgroundColor(17, 0x50A060);

            // Same Additions
            text.MarkerDefine(13, MarkerSymbol.Circle);
            text.MarkerDefine(18, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(13, 0x80FF80);
            text.MarkerSetBackgroundColor(18, 0x80FF80);

            // Conflicting deletions
            text.MarkerDefine(14, MarkerSymbol.BoxMinus);
            text.MarkerDefine(19, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(14, 0xC0);
            text.MarkerSetBackgroundColor(19, 0xCF);

            // Mergeable deletions
            text.MarkerDefine(15, MarkerSymbol.CircleMinus);
            text.MarkerDefine(20, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(15, 0x8080FF);
            text.MarkerSetBackgroundColor(20, 0x8080FF);

            // Same Deletions
            text.MarkerDefine(16, MarkerSymbol.Circle);
            text.MarkerDefine(21, MarkerSymbol.Background);
            // Given in decimal rather than hex, and used for both markers of the SameDelete pair.
            text.MarkerSetBackgroundColor(16, 247513343);
            text.MarkerSetBackgroundColor(21, 247513343);

            // ScintillaExtra numbers control
            numbers.MarkerDefine(1, MarkerSymbol.Background);
            // Marker 1 on the number control is independent of marker 1 on the text control; each
            // control keeps its own marker definitions.
            numbers.MarkerSetBackgroundColor(1, 0xF0F0F0);

            // i is both the position in doc.Lines and the editor line index, so the two sequences
            // must stay in step.
            int i = 0;
            foreach (Line line in doc.Lines)
			{
                // Every line, changed or not, gets the shaded background in the number control.
                if (numbers != null) numbers.MarkerAdd(i, 1);

                // Lines in state None get no marker and keep the default style.
                if (line.State != LineState.None)
                {
                    int markerNormal = 0;
                    int markerConflict = 0;
                    // Line start position is needed only by the cases that restyle text;
                    // StartStyling begins there and SetStyling covers line.Text.Length characters.
                    int startPosition = text.PositionFromLine(i);

                    // States not listed in the switch (such as the merge-output states) leave both
                    // markers at 0, so marker 0 is added twice.
                    switch (line.State)
                    {
                        case LineState.ChangedTo:
                            markerNormal = 2;
                            markerConflict = 22;
                            break;

                        case LineState.ChangedFrom:
                            markerNormal = 3;
                            markerConflict = 23;
                            // The 0x3F argument is the style mask passed to Scintilla's
                            // StartStyling, which limits which style bits SetStyling overwrites.
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, conflictHighlight);
                            break;

                        case LineState.Inserted:
                            markerNormal = 4;
                            markerConflict = 24;
                            break;
                            
                        case LineState.Deleted:
                            markerNormal = 5;
                            markerConflict = 25;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, conflictHighlight);
                            break;

                        case LineState.NotCheckedIn:
                            markerNormal = 6;
                            markerConflict = 26;
                            break;

                        // Conflicting change, addition and deletion lines use the bold highlight
                        // style (2) so they stand out from the grey removed text.
                        case LineState.ConflictChange:
                            markerNormal = 8;
                            markerConflict = 28;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, normalHighlight);
                            break;
                        case LineState.MergeableChange:
                            markerNormal = 9;
                            markerConflict = 29;
                            break;
                        case LineState.SameChange:
                            markerNormal = 10;
                            markerConflict = 30;
                            break;
                        case LineState.ConflictAdd:
                            markerNormal = 11;
                            markerConflict = 1;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, normalHighlight);
                            break;
                        case LineState.MergeableAdd:
                            markerNormal = 12;
                            markerConflict = 17;
                            break;
                        case LineState.SameAdd:
                            markerNormal = 13;
                            markerConflict = 18;
                            break;
                        case LineState.ConflictDelete:
                            markerNormal = 14;
                            markerConflict = 19;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, normalHighlight);
                            break;
                        case LineState.MergeableDelete:
                            markerNormal = 15;
                            markerConflict = 20;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, conflictHighlight);
                            break;
                        case LineState.SameDelete:
                            markerNormal = 16;
                            markerConflict = 21;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, conflictHighlight);
                            break;
                        case LineState.SectionBreak:
                            // Both markers are 27, so the line receives marker 27 twice, which has
                            // the same effect as adding it once.
                            markerConflict = 27;
                            markerNormal = 27;
                            text.StartStyling(startPosition, 0x3F);
                            text.SetStyling(line.Text.Length, conflictStyle);
                            break;
                    }

                    // Symbol marker first, then background marker; both stay on the line until the
                    // control's markers are cleared or the line is removed.
                    text.MarkerAdd(i, markerNormal);
                    text.MarkerAdd(i, markerConflict);
                }

                i++;
			}
        }
        #endregion

        #region Output Markers
        /// <summary>
        /// Defines the three text styles and the output marker set, then passes each line that has
        /// a state or a neighbour state to MarkOutputLine. The styles must be defined first,
        /// because MarkOutputLine applies style 2 by number.
        /// </summary>
        private static void AddOutputMarkers(ScintillaExtra text, DiffDocument doc)
        {
            // XPM pixmap for marker 6, shown when the line above was merged; the other five
            // pixmaps in this method have the same 16×16 layout with different rows or fill
            // colour.
            string mergedAbove =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #FFBFFF\"," +
                "\"AAAAAAAABAAAAAAA\"," +
                "\"AAAAAAABCBAAAAAA\"," +
                "\"AAAAAABCCCBAAAAA\"," +
                "\"AAAAABCCCCCBAAAA\"," +
                "\"AAAABCCCCCCCBAAA\"," +
                "\"AAABCCCCCCCCCBAA\"," +
                "\"AAABBBBBBBBBBBAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"};";
            string mergedBelow =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #FFBFFF\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAABBBBBBBBBBBAA\"," +
                "\"AAABCCCCCCCCCBAA\"," +
                "\"AAAABCCCCCCCBAAA\"," +
                "\"AAAAABCCCCCBAAAA\"," +
                "\"AAAAAABCCCBAAAAA\"," +
                "\"AAAAAAABCBAAAAAA\"," +
                "\"AAAAAAAABAAAAAAA\"};";
            // Unlike the others this XPM declares four colours ("16 16 4 1"), so its colour table
            // has an extra D entry before the pixel rows.
            string unmergedNarrow =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 4 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #FFBFFF\"," +
                "\"D c #C0C0C0\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAABBBAAAAAAAAA\"," +
                "\"AAAABCBAAABDAAAA\"," +
                "\"AAAABCBAAABBDAAA\"," +
                "\"AAAABCBDAABCBDAA\"," +
                "\"AAAABCCBBBBCCBDA\"," +
                "\"AAAADBCCCCCCCCBA\"," +
                "\"AAAAADBBBBBCCBDA\"," +
                "\"AAAAAAAAAABCBDAA\"," +
                "\"AAAAAAAAAABBDAAA\"," +
                "\"AAAAAAAAAABDAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"};";

            string undoneAbove =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #d8ff90\"," +
                "\"AAAAAAAABAAAAAAA\"," +
                "\"AAAAAAABCBAAAAAA\"," +
                "\"AAAAAABCCCBAAAAA\"," +
                "\"AAAAABCCCCCBAAAA\"," +
                "\"AAAABCCCCCCCBAAA\"," +
                "\"AAABCCCCCCCCCBAA\"," +
                "\"AAABBBBBBBBBBBAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"};";
            string undoneBelow =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #d8ff90\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAABBBBBBBBBBBAA\"," +
                "\"AAABCCCCCCCCCBAA\"," +
                "\"AAAABCCCCCCCBAAA\"," +
                "\"AAAAABCCCCCBAAAA\"," +
                "\"AAAAAABCCCBAAAAA\"," +
                "\"AAAAAAABCBAAAAAA\"," +
                "\"AAAAAAAABAAAAAAA\"};";

            string resolvedAbove =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #e0e0e0\"," +
                "\"AAAAAAAABAAAAAAA\"," +
                "\"AAAAAAABCBAAAAAA\"," +
                "\"AAAAAABCCCBAAAAA\"," +
                "\"AAAAABCCCCCBAAAA\"," +
                "\"AAAABCCCCCCCBAAA\"," +
                "\"AAABCCCCCCCCCBAA\"," +
                "\"AAABBBBBBBBBBBAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"};";
            string resolvedBelow =
                "/* XPM */" +
                "static char * xmp_data[] = {" +
                "\"16 16 3 1\"," +
                "\"A c None\"," +
                "\"B c #000000\"," +
                "\"C c #e0e0e0\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAAAAAAAAAAAAAAA\"," +
                "\"AAABBBBBBBBBBBAA\"," +
                "\"AAABCCCCCCCCCBAA\"," +
                "\"AAAABCCCCCCCBAAA\"," +
                "\"AAAAABCCCCCBAAAA\"," +
                "\"AAAAAABCCCBAAAAA\"," +
                "\"AAAAAAABCBAAAAAA\"," +
                "\"AAAAAAAABAAAAAAA\"};";

            // Same style numbers and settings as in AddMarkers; MarkOutputLine relies on style 2
            // being defined here before it is applied.
            int conflictStyle = 1;
            text.StyleSetFore(conflictStyle, 0x8080FF);

            int normalHighlight = 2;
            text.StyleSetFore(normalHighlight, 0x40FFFF);
            text.StyleSetFont(normalHighlight, "Courier New");
            text.StyleSetBold(normalHighlight, true);

            int conflictHighlight = 3;
            text.StyleSetFore(conflictHighlight, 0x707070);
            text.StyleSetFont(conflictHighlight, "Courier New");
            text.StyleSetBold(conflictHighlight, false);

            // Their change text
            text.MarkerDefine(2, MarkerSymbol.Circle);
            text.MarkerDefine(22, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(2, 0x005BC9);
            text.MarkerSetBackgroundColor(22, 0x005BC9);

            // Your change text
            text.MarkerDefine(3, MarkerSymbol.RoundRect);
            text.MarkerDefine(23, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(3, 0x900090);
            text.MarkerSetBackgroundColor(23, 0x900090);

            // Resolved text
            text.MarkerDefine(8, MarkerSymbol.RoundRect);
            text.MarkerDefine(28, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(8, 0xD0D0D0);
            text.MarkerSetBackgroundColor(28, 0xD0D0D0);

            // No matching text
            text.MarkerDefine(27, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(27, 0x6060FF);

            // Text merged from theirs
            text.MarkerDefine(4, MarkerSymbol.Pixmap);
            // Marker 4 draws a pixmap in the margin, and its background partner 24 shades the
            // line; the two colours differ slightly here, unlike in the diff set.
            text.MarkerDefinePixmap(4, unmergedNarrow);
            text.MarkerDefine(24, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(4, 0xF8D8F8);
            text.MarkerSetBackgroundColor(24, 0xFFD8F2);

            // Deletions merged below and above
            text.MarkerDefine(5, MarkerSymbol.Pixmap);
            // Markers 5, 6 and 10–13 are pixmap-only with no background partner; MarkOutputLine
            // puts the "below" ones in the background slot and the "above" ones in the symbol
            // slot.
            text.MarkerDefinePixmap(5, mergedBelow);
            text.MarkerDefine(6, MarkerSymbol.Pixmap);
            text.MarkerDefinePixmap(6, mergedAbove);

            // Conflicts resolved below and above
            text.MarkerDefine(10, MarkerSymbol.Pixmap);
            text.MarkerDefinePixmap(10, resolvedBelow);
            text.MarkerDefine(11, MarkerSymbol.Pixmap);
            text.MarkerDefinePixmap(11, resolvedAbove);

            // Merges undone below and above
            text.MarkerDefine(12, MarkerSymbol.Pixmap);
            text.MarkerDefinePixmap(12, undoneBelow);
            text.MarkerDefine(13, MarkerSymbol.Pixmap);
            text.MarkerDefinePixmap(13, undoneAbove);

            // Original text, merge undone
            text.MarkerDefine(15, MarkerSymbol.Circle);
            // Marker 15 is the MergeUndone symbol and marker 14 its background, the reverse of the
            // usual low-number/high-number pairing.
            text.MarkerDefine(14, MarkerSymbol.Background);
            text.MarkerSetBackgroundColor(14, 0xABEFFF);

            // As in AddMarkers, i must match the editor line index for each entry of doc.Lines.
            int i = 0;
            foreach (Line line in doc.Lines)
            {
                // Lines are skipped only when their own state and both neighbour states are None;
                // a line with no state of its own can still get an arrow from a neighbour.
                if (!(line.State == LineState.None && line.StateAbove == LineState.None && line.StateBelow == LineState.None))
                    MarkOutputLine(text, line, i);
                i++;
            }
        }

        /// <summary>
        /// Picks a marker pair from the line's own state, then lets StateBelow replace the second
        /// marker and StateAbove replace the first, so a neighbour indicator takes the place of a
        /// background marker. Public so one line can be re-marked after a merge action, provided
        /// AddOutputMarkers has already defined the markers and styles on the control.
        /// </summary>
        public static void MarkOutputLine(ScintillaExtra text, Line line, int i)
        {
            // Style 2, the bold highlight style the loaders define.
            int normalHighlight = 2;
            int markerNormal = 0;
            int markerConflict = 0;
            // The start position is needed only by the four cases that apply style 2 to the line
            // text.
            int startPosition = text.PositionFromLine(i);

            switch (line.State)
            {
                case LineState.MergeTheirs:
                    markerNormal = 2;
                    markerConflict = 22;
                    text.StartStyling(startPosition, 0x3F);
                    text.SetStyling(line.Text.Length, normalHighlight);
                    break;

                case LineState.MergeYours:
                    markerNormal = 3;
                    markerConflict = 23;
                    text.StartStyling(startPosition, 0x3F);
                    text.SetStyling(line.Text.Length, normalHighlight);
                    break;

                // A merge with no lines on one side keeps that side's symbol but uses marker 27 as
                // the background, the "No matching text" colour.
                case LineState.MergeNoLinesTheirs:
                    markerNormal = 2;
                    markerConflict = 27;
                    text.StartStyling(startPosition, 0x3F);
                    text.SetStyling(line.Text.Length, normalHighlight);
                    break;
                case LineState.MergeNoLinesYours:
                    markerNormal = 3;
                    markerConflict = 27;
                    text.StartStyling(startPosition, 0x3F);
                    text.SetStyling(line.Text.Length, normalHighlight);
                    break;

                case LineState.Resolved:
                    markerNormal = 8;
                    markerConflict = 28;
                    break;

                case LineState.MergedOkay:
                    markerNormal = 4;
                    markerConflict = 24;
                    break;

                case LineState.MergeUndone:
                    markerNormal = 15;
                    markerConflict = 14;
                    break;
            }

            // StateBelow overrides the second marker; for example State MergeTheirs (2, 22) with
            // StateBelow MergedOkay becomes (2, 5), so the line shows the merged-below pixmap and
            // loses its background marker 22.
            switch (line.StateBelow)
            {
                case LineState.MergedOkay:
                    markerConflict = 5;
                    break;
                case LineState.Resolved:
                    markerConflict = 10;
                    break;
                case LineState.MergeUndone:
                    markerConflict = 12;
                    break;
            }

            // StateAbove overrides the first marker; for example State Resolved (8, 28) with
            // StateAbove MergeUndone becomes (13, 28), keeping the resolved background but showing
            // the undone-above pixmap.
            switch (line.StateAbove)
            {
                case LineState.MergedOkay:
                    markerNormal = 6;
                    break;
                case LineState.Resolved:
                    markerNormal = 11;
                    break;
                case LineState.MergeUndone:
                    markerNormal = 13;
                    break;
            }

            // Fills a slot left at 0 from the other; for example State None with only StateBelow
            // Resolved gives (0, 10), which becomes (10, 10). If neither the state nor a neighbour
            // matched a case, both stay 0 and marker 0 is added.
            if (markerNormal == 0) markerNormal = markerConflict;
            if (markerConflict == 0) markerConflict = markerNormal;

            // Adding the same marker number twice has the same effect as adding it once, so the
            // filled-in pairs from the step above are harmless.
            text.MarkerAdd(i, markerNormal);
            text.MarkerAdd(i, markerConflict);
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Builds the two-bit mask used as a MarkerNames key: 2^first + 2^second, for example
        /// Bits(11, 1) = 2048 + 2 = 2050. If first equals second the result is 2^(first+1), a
        /// single different bit, not the mask of one marker.
        /// </summary>
        private static long Bits(int first, int second)
        {
            // Math.Pow works in double, which holds powers of two exactly at these sizes, so the
            // cast to long gives the exact mask for the marker numbers 1–30 used here.
            return (long)(Math.Pow(2, first) + Math.Pow(2, second));
        }
        #endregion
    }
}
