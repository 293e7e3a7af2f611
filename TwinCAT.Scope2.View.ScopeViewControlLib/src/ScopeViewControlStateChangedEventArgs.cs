/*
 * Event data for a state change, holding the previous and the new state; the internal constructor
 * sets both, and the properties expose them read-only.
 */
using System;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    public class ScopeViewControlStateChangedEventArgs : EventArgs
    {
        private ScopeViewControlStates oldState;

        public ScopeViewControlStates OldState
        {
            get { return oldState; }
        }
        private ScopeViewControlStates newState;

        public ScopeViewControlStates NewState
        {
            get { return newState; }
        }
        /// <summary>
        /// The arguments go old state first, then new state.
        /// </summary>
        internal ScopeViewControlStateChangedEventArgs(ScopeViewControlStates oldState, ScopeViewControlStates newState)
        {
            this.oldState = oldState;
            this.newState = newState;
        }
    }
    
}
