using System;

namespace TwinCAT.Scope2.ScopeClient
{
    /// <summary>
    /// Tells whether a display group now shows live data.
    /// </summary>
    public class DisplayLiveEventArgs : EventArgs
    {
        private bool live;

        public DisplayLiveEventArgs(bool live)
        {
            this.live = live;
        }

        public bool Live
        {
            get { return live; }
        }
    }
}
