/*
 * Base for graphs that gives each instance a number from a shared static counter, and uses that
 * number as its default name, its hash code and its identity in equality checks, raising
 * NameChanged when the name changes.
 */
using System;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public abstract class GraphBase
    {
        protected int HashNumber;
        protected static int HashCounter;
        protected string name;
        public event EventHandler NameChanged;

        public abstract void ResetRolling();

        public GraphBase()
        {
            // The counter is incremented before it is assigned, so the first graph gets 1 and the
            // default name "Graph(1)", and the second gets 2.
            HashNumber = HashCounter = HashCounter + 1;
            name = string.Format("Graph({0})", HashNumber);
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Assigning the current name again raises no event.
                if (name != value)
                {
                    name = value;
                    OnNameChanged();
                }
            }
        }

        protected virtual void OnNameChanged()
        {
            if (NameChanged != null)
            {
                NameChanged(this, EventArgs.Empty);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is GraphBase)) return false;
            // Equality ignores the name and compares only the instance number, matching
            // GetHashCode.
            if (HashNumber != (obj as GraphBase).HashNumber) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return HashNumber;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
