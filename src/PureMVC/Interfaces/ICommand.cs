using PureMVC.Patterns;

namespace PureMVC.Interfaces
{
	/// <summary>
	/// The interface definition for a PureMVC <c>Controller</c> command.
	/// </summary>
	public interface ICommand
    {        

		/// <summary>
		/// Execute the command associated using the <c>Controller.RegisterCommand</c>
		/// or the <c>Controller.RegisterPoolableCommand</c> methods.
		/// </summary>
		/// <param name="notification">The <c>INotification</c> that triggered the excution of
		/// this command.</param>
        void Execute(INotification notification);

    }
}
