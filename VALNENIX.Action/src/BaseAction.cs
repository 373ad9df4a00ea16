using System;
using System.Reflection;
using System.Collections.ObjectModel;

namespace VALNENIX.Action
{
	/// <summary>
	/// Attribute to specify which actions are supported by the Action assembly
	/// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false)]
    public sealed class SupportedActionsAttribute : Attribute
    {
        ReadOnlyCollection<int> m_actions;

		/// <summary>
		/// Constructor for SupportedActionsAttribute
		/// </summary>
		/// <param name="actions">An array of 32 bit ints.  I chose this set for simplicity.
		/// An array of any objects could be used for more versatility.</param>
        public SupportedActionsAttribute(params int[] actions)
        {
            // The collection wraps the array without copying it. With no arguments, params passes
            // an empty array, so the module supports no actions.
            m_actions = new ReadOnlyCollection<int>(actions);
        }

		/// <summary>
		/// Returns a readonly collection of the actions
		/// </summary>
        public ReadOnlyCollection<int> Actions
        {
            get { return m_actions; }
        }
    }

	/// <summary>
	/// This abstract class implements members of the IAction interface; all Action
	/// assemblies should derive from this class.
	/// </summary>
	public abstract class BaseAction : IAction
	{
		SupportedActionsAttribute m_attr;
		Version m_version;

		/// <summary>
		/// Execute an action.
		/// This method is implemented by the derived class
		/// </summary>
		/// <param name="actionID"></param>
		protected abstract void Execute(int actionID);

		/// <summary>
		/// Constructor
		/// </summary>
		protected BaseAction()
		{
			// GetCallingAssembly from a protected constructor returns the assembly whose code ran
			// this constructor, normally the derived module's own constructor. If a base from
			// another assembly sits in between, that assembly's attribute and version are used
			// instead.
			Assembly callingAssembly = Assembly.GetCallingAssembly();

			// Use reflection to see if the calling assembly has defined a
			// SupportedActions attribute
			GetSupportedActions(callingAssembly);

			// Use reflection to get the version number of the calling assembly
			GetVersion(callingAssembly);
		}
		
		// IAction implementation
		#region IAction Members

		/// <summary>
		/// Return a readonly list of Actions that this assembly supports
		/// </summary>
		public ReadOnlyCollection<int> SupportedActions
		{
			get
			{
				// A module without the attribute reports an empty list rather than null, so
				// callers can enumerate the result without a null check.
				if ( m_attr == null )
					return new ReadOnlyCollection<int>(new int[0]);
				return m_attr.Actions;
			}
		}

		/// <summary>
		/// Get's the version of the assembly from derived class.
		/// </summary>
		public string Version
		{
			get
			{
				// Version comes from the assembly name and is shown in the form 1.2.0.0.
				return m_version.ToString();
			}
		}

		/// <summary>
		/// Asks if the derived assembly supports a particular action.
		/// </summary>
		/// <param name="actionId">The action number</param>
		/// <returns>False if unsupported, True if supported</returns>
		public bool SupportsAction(int actionId)
		{
			// The null check comes first, so a module without the attribute answers false for
			// every id.
			return m_attr != null && m_attr.Actions.Contains(actionId);
		}

		/// <summary>
		/// Call a specific action in the assembly.
		/// Check for unsupported ActionIDs is performed.
		/// </summary>
		/// <param name="actionId"></param>
		public void ExecuteAction(int actionId)
		{
			// Unsupported ids return silently and Execute is never called for them, so a derived
			// Execute only sees ids listed in the attribute.
			if ( ! SupportsAction(actionId) )
				return;
			Execute(actionId);
		}


		#endregion

		// Get the supported actions for this assembly by looking up the
		// attribute SupportedActions in this assembly
		void GetSupportedActions(Assembly callingAssembly)
		{
			// AllowMultiple=false keeps the lookup to at most one attribute, so the cast returns
			// either that attribute or null.
			m_attr = (SupportedActionsAttribute)
				Attribute.GetCustomAttribute(callingAssembly, typeof (SupportedActionsAttribute));

			if ( m_attr == null )
				Console.WriteLine("Assembly does not define the SupportedActions attribute");
		}
		
		// Get the version this assembly by looking up extracting
		// Version information from the assembly's AssemblyName object
		void GetVersion(Assembly callingAssembly)
		{
			m_version = callingAssembly.GetName().Version;
		}
	}
}
