using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{

	/// <summary>
	/// A base <c>ICommand</c> implementation that executes other <c>ICommand</c>s.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A <c>MacroCommand</c> maintains an list of <c>ICommand</c> Types
	/// called <i>SubCommands</i>.
	/// </para>
	/// <para>
	/// Unlike <c>SimpleCommand</c>, your subclass
	/// should not override <c>Execute</c>, but instead, should
	/// override the <c>InitializeMacroCommand</c> method,
	/// calling <c>AddSubCommand</c> once for each <c>ICommand</c>
	/// to be executed.
	/// </para>
	/// <para>
	/// When <c>MacroCommand</c> subclass<c>Execute</c>
	/// is called, <c>MacroCommand</c> loops thru its <i>SubCommands</i>
	/// and invokes step.<c>Execute(note)</c>,
	/// passing the original <c>INotification</c> object
	/// as the argument.
	/// </para>
	/// </remarks>
	public class MacroCommand : Notifier, ICommand
	{

		/// <summary>
		/// Stores types, not instances; each Execute creates a fresh instance of each.
		/// </summary>
		private IList<Type> m_subCommands;

		#region Constructors

		/// <summary>
		/// Constructs an instance of MacroCommand
		/// </summary>
		/// <remarks>
		/// Initializes the <i>SubCommands</i> list,
		/// and calls <c>InitializeMacroCommand</c>.
		/// </remarks>
		public MacroCommand()
		{
			// Must exist before InitializeMacroCommand, whose overrides call AddSubCommand.
			m_subCommands = new List<Type>();
			// Virtual call from the constructor: the subclass override runs before the subclass
			// constructor body.
			InitializeMacroCommand();
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Execute the <i>SubCommands</i> in FIFO order.
		/// </summary>
		/// <param name="notification">The INotification reference received by the MacroCommand.</param>
		/// <remarks>
		/// Execute each <c>Type</c> in the local <c>List</c> of Types, in FIFO order,
		/// passing the <c>INotification</c> object to the <c>ICommand.Execute</c> method
		/// of a new instance of each
		/// </remarks>
		public virtual void Execute(INotification notification)
		{
			// Drains the list, so a second Execute on the same instance runs nothing.
			while(m_subCommands.Count > 0)
			{
				Type commandType = m_subCommands[0];
				// Each type needs a public parameterless constructor, or this throws.
				Object commandInstance = Activator.CreateInstance(commandType);
				// Types not implementing ICommand are created but skipped without error.
				if(commandInstance is ICommand)
				{
					((ICommand)commandInstance).Execute(notification);
				}

				// Removed only after it runs; if a subcommand throws, it stays at the head.
				m_subCommands.RemoveAt(0);

			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Initialize the <c>IMacroCommand</c>.
		/// </summary>
		/// <remarks>
		/// In your subclass, override this method to
		/// initialize the <c>IMacroCommand</c>'s <c>SubCommand</c>
		/// List with <c>ICommand</c> class references
		/// </remarks>
		protected virtual void InitializeMacroCommand() {}

		/// <summary>
		/// Add the Type of a <c>ICommand</c> class
		/// to the <i>SubCommands</i> Collection.
		/// </summary>
		/// <remarks>
		/// Usually called by the InitializeMacroCommand method.
		/// </remarks>
		/// <param name="commandType">The Type of an <c>ICommand</c>
		/// </param>
		protected void AddSubCommand(Type commandType)
		{
			m_subCommands.Add(commandType);
		}
		#endregion

	}
}
