/*
 * Paints a ListView itself: headers use the stock drawing, and each cell gets a white or
 * light-blue fill by selection, its text, and in the first column the item's small image.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Albevan.MonitorLizard.Controls.BufferedListView
{
    public class BufferedListView : ListView
    {
        public BufferedListView()
        {
            // Buffering reduces flicker when the cells repaint.
            DoubleBuffered = true;
            OwnerDraw = true;
        }        

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            base.OnDrawColumnHeader(e);
            e.DrawBackground();
            e.DrawText();
        }

        /// <summary>
        /// Rows are painted per cell in OnDrawSubItem, so this pass stays empty.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            //do nothing
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {            
            Rectangle rec = e.Bounds;
            Rectangle nonSelectionBaseBounds = e.Bounds;

            // The clip, shifted one pixel right and down from the cell, bounds the fill and text
            // drawn below.
            rec.X += 1;
            rec.Y += 1;
            e.Graphics.SetClip(rec);

            Brush brush = Brushes.White;
            if (e.Item.Selected)
            {
                brush = Brushes.LightBlue;
            }

            Rectangle recBack2 = rec;
            recBack2.Width += 7;
            e.Graphics.FillRectangle(brush, new Rectangle(new Point(e.Bounds.X, e.Bounds.Y), new Size(recBack2.Width, recBack2.Height)));

            TextFormatFlags flags = TextFormatFlags.WordEllipsis;
            Rectangle recText = rec;

            if (e.ColumnIndex == 0)
            {
                // Leaves 16 pixels for the image drawn at rec.Location below.
                recText.X += 16;
                recText.Width -= 16;
            }
            // Text gets a 15-pixel-high band, and WordEllipsis cuts any overflow.
            recText.Height = 15;
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, recText, ForeColor, e.Item.Selected ? Color.LightBlue : Color.White, flags);
            if (e.ColumnIndex == 0 && SmallImageList != null)
            {
                e.Graphics.DrawImage(SmallImageList.Images[e.Item.ImageKey], rec.Location);
            }
        }
    }
}
