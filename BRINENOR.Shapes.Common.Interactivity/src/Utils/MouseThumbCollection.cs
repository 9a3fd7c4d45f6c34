/*
 * Holds mouse thumbs so they can all be detached and removed in one call; ClearAndUnbind skips
 * null entries.
 */
namespace BRINENOR.Shapes.Common.Interactivity.Utils
{
    using System.Collections.ObjectModel;

    public sealed class MouseThumbCollection : Collection<MouseThumb>
    {
        public void ClearAndUnbind()
        {
            foreach (MouseThumb thumb in this)
            {
                if (thumb != null)
                {
                    thumb.Unbind();
                }
            }
            ClearItems();
        }
    }
}
