/*
 * Finds a shape by Id with a linear scan over the sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace BRINENOR.Shapes.Common
{
    public static class Extensions
    {
        #region Public methods

        public static IShape GetShape(this IEnumerable<IShape> shapes, Guid shapeId)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

            // Null entries are skipped and the first match wins; if none matches, the result is
            // null.
            return shapes.Where(s => s != null && s.Id == shapeId).FirstOrDefault();
        }

        #endregion
    }
}
