namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// UI accessible.
    /// </summary>
    public sealed class ErrorWindowResourceAccessor
    {
        /// <summary>
        /// Gets the <see cref="ErrorWindowResource"/> instance.
        /// </summary>
        public ErrorWindowResource Resource
        {
            get
            {
                return _resource;
            }
        }

        /// <summary>
        /// One shared ErrorWindowResource instance, exposed as an instance property so a binding
        /// path can reach it.
        /// </summary>
        private static readonly ErrorWindowResource _resource = new ErrorWindowResource();
    }
}
