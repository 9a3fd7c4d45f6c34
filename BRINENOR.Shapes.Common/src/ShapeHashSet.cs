/*
 * Shape collection that keeps each instance once, with the shape itself as key.
 */
using System.Collections.ObjectModel;

namespace BRINENOR.Shapes.Common
{
    public sealed class ShapeHashSet : KeyedCollection<IShape, IShape>
    {
        #region Override methods

        protected override IShape GetKeyForItem(IShape item)
        {
            return item;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// KeyedCollection.Add throws on a duplicate key, so this checks first and silently skips a
        /// shape already present.
        /// </summary>
        public void TryAdd(IShape shape)
        {
            if (!Contains(shape))
            {
                Add(shape);
            }
        }
        
        #endregion
    }
}
