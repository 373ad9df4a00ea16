using System;
using System.Collections.ObjectModel;

namespace VALNENIX.Action
{
	/// <summary>
	/// Interface that all Action assemblies implement
	/// </summary>
    public interface IAction
    {
        ReadOnlyCollection<int> SupportedActions {get;}
		string Version { get; }

        /// <summary>
        /// This is true only for ids listed in SupportedActions.
        /// </summary>
        bool SupportsAction(int actionId);

        /// <summary>
        /// Unsupported ids are ignored without any error.
        /// </summary>
        void ExecuteAction(int actionId);
    }
}
