// Stand-in for the licence server: no licence is ever activated, so it names no product level.
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Licensing
{
    public static class Licence
    {
        /// <summary>The level of the activated licence for the product; null, as no licence is activated.</summary>
        public static Scope2ProductLevel? ActivatedLevel(string product)
        {
            return null;
        }
    }
}
