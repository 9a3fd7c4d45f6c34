#pragma warning disable 1591

namespace ERDDiagram
{
    /// <summary>
    /// Base class for the various RelativeSource bindings
    /// </summary>
    public abstract class RelativeSourceBase
    {
        /// <summary>
        /// base constructor
        /// </summary>
        protected RelativeSourceBase()
        {
        }
    }
}
#pragma warning restore 1591
