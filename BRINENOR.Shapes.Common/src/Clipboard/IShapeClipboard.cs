/*
 * Contract for copying a list of shapes and reading the stored shapes back.
 */
using System.Collections.Generic;

namespace BRINENOR.Shapes.Common.Clipboard
{
    public interface IShapeClipboard
    {
        void Copy(IList<IShape> shapes);

        IList<IShape> GetStoredShapes();
    }
}
