/*
 * Declares a start call and a stop call for change detection, neither taking arguments.
 */
namespace BRINENOR.Shapes.Common
{
    public interface IChangeDetection
    {
        #region Public methods

        void StartChangeDetection();
        void StopChangeDetection();

        #endregion
    }
}
