/*
 * Orders virtual list items by group index, then group header index, then optionally by location
 * with folders first, then by one column compared as number, date or text; only the column step
 * follows the descending flag.
 */
using System;
using System.Collections.Generic;
using LizardRemoting;
using ExtendedControls;

namespace Albevan.MonitorLizard.Forms
{
	public class VirtualSorter : IComparer<ExtendedVirtualViewItem>
	{
		bool byLocation;
		int sortColumnIndex;
		int descMultiplier;

		public VirtualSorter(bool byLocation, int sortColumnIndex, bool desc)
		{
			this.byLocation = byLocation;
			this.sortColumnIndex = sortColumnIndex;
			// The -1 reverses a column comparison for descending order, so 3 against 5 gives -1
			// and becomes 1.
			this.descMultiplier = desc ? -1 : 1;
		}

		#region IComparer<ExtendedVirtualViewItem> Members

		public int Compare(ExtendedVirtualViewItem x, ExtendedVirtualViewItem y)
		{
			// Both items are flagged on every comparison, so each item the sort touches gets
			// redrawn.
			x.IsRedrawRequired = true;
			y.IsRedrawRequired = true;

			int compG = x.GroupIdx.CompareTo(y.GroupIdx);
			if (compG != 0) return compG;
			int compD = x.GroupHeaderIdx.CompareTo(y.GroupHeaderIdx);
			if (compD != 0) return compD;

			if (byLocation)
			{
				if (x.Location != null && y.Location != null)
				{
					int compare = x.Location.CompareTo(y.Location);
					if (compare != 0) return compare;
					if (x.IsFolder && !y.IsFolder) return -1;
					if (!x.IsFolder && y.IsFolder) return 1;
				}
			}

			// Items lacking the sort column come first in either direction, and two such items
			// tie.
			if (x.Items.Length <= sortColumnIndex && y.Items.Length <= sortColumnIndex) return 0;
			if (x.Items.Length <= sortColumnIndex) return -1;
			if (y.Items.Length <= sortColumnIndex) return 1;

			string valueX = x.Items[sortColumnIndex];
			string valueY = y.Items[sortColumnIndex];

			double doubleX = 0;
			double doubleY = 0;
			// Numbers are compared only when both values parse, so 9 sorts before 10, unlike text
			// order.
			if (double.TryParse(valueX, out doubleX) && double.TryParse(valueY, out doubleY))
				return doubleX.CompareTo(doubleY) * descMultiplier;

			DateTime dateX;
			DateTime dateY;
			if (DateTime.TryParse(valueX, out dateX) && DateTime.TryParse(valueY, out dateY))
				return dateX.CompareTo(dateY) * descMultiplier;

			return valueX.CompareTo(valueY) * descMultiplier;
		}

		#endregion
	}
}
