using Albevan.Remoting.TeamFoundation;

namespace Albevan.Remoting.Commands
{
	/// <summary>
	/// Commands contain the business logic. They are addressable by the components (the clients).
	/// This class implements the command pattern.
	///
	/// This is the base class for all TFVC related commands
	/// </summary>
	public abstract class TFVCClientCommandBase
	{
		/// <summary>
		/// The connection is fixed at construction. Derived commands reach the server only through
		/// it.
		/// </summary>
		private TFServerConnection connection;

		/// <summary>
		/// The connection is not checked for null, and its servers may themselves be null.
		/// </summary>
		public TFVCClientCommandBase(TFServerConnection connection)
		{
			this.connection=connection;
		}

		protected TFServerConnection Connection
		{
			get {return connection;}
		}
	}
}
