using Albevan.Remoting;

namespace Lizard.Remoting.Operations
{
	/// <summary>
	/// Summary description for ShellOperators.
	/// </summary>
	public class ShellOperators
	{
		/// <summary>
		/// Has no members, so it holds no behaviour.
		/// </summary>
		public ShellOperators()
		{

		}
	}
}
