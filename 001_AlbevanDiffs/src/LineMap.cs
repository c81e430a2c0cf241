/*
 * Pairs a From and a To value, stored without checks.
 */
namespace Albevan.Diffs
{
	public struct LineMap
	{
		public LineMap(int from, int to)
		{
			From = from;
			To = to;
		}
		public int From;
		public int To; 
	}
}
