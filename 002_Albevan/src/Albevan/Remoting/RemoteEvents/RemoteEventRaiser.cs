/*
 * Exposes events and public Raise methods so other code can fire them to this object's
 * subscribers. Each Raise method forwards to a protected virtual On method that a subclass can
 * override.
 */
namespace Albevan.Remoting.RemoteEvents
{
	/// <summary>
	/// Summary description for RemoteEventRaiser.
	/// </summary>
	public class RemoteEventRaiser
	{
		public event LizardEventHandler OpenMonitorForm;
		public event LizardEventHandler DirDiff;
		public event LizardEventHandler MessageBox;

		public void RaiseOpenMonitorForm(object sender, LizardEventArgs args)
		{
			this.OnOpenMonitorForm(sender, args);
		}

		public void RaiseMessageBox(object sender, LizardEventArgs args)
		{
			this.OnMessageBox(sender, args);
		}

		protected virtual void OnOpenMonitorForm(object sender, LizardEventArgs args)
		{
			// The event is null when nobody has subscribed, so it is skipped.
			if (OpenMonitorForm != null)
			{
				OpenMonitorForm(sender, args);
			}
		}

		protected virtual void OnMessageBox(object sender, LizardEventArgs args)
		{
			if (MessageBox != null)
				MessageBox(sender, args);
		}
	}
}
