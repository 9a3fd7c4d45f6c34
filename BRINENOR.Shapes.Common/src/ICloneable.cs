/*
 * Typed Clone for reference types, returning T without a cast.
 */
namespace BRINENOR.Shapes.Common
{
    public interface ICloneable<T> where T : class
    {
        #region Public methods

        T Clone();

        #endregion
    }
}
