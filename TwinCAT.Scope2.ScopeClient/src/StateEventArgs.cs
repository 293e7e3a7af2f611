/*
 * Describes a scope client state change with the old and new state. The optional releaser object
 * stays null unless the three-argument constructor is used.
 */
using System;

namespace TwinCAT.Scope2.ScopeClient
{
	#region StateEventArgs
	public class StateEventArgs : EventArgs
	{
		private ScopeClientStates oldState;
		private ScopeClientStates newState;

		private object releaser;

		internal StateEventArgs(ScopeClientStates oldState, ScopeClientStates newState)
		{
			this.oldState = oldState;
			this.newState = newState;
			this.releaser = null;

		}

		/// <summary>
		/// Chains to the two-argument constructor, which sets releaser to null, and then overwrites
		/// that value.
		/// </summary>
		internal StateEventArgs(ScopeClientStates oldState, ScopeClientStates newState, object releaser) : this( oldState, newState )
		{
			this.releaser = releaser;
		}

		public ScopeClientStates OldState
		{
			get
			{
				return this.oldState;
			}
		}

		public ScopeClientStates NewState
		{
			get
			{
				return this.newState;
			}
		}
		
		public object Releaser
		{ 
			get 
			{
				return this.releaser; 
			}	
		}
	}
	#endregion
}
