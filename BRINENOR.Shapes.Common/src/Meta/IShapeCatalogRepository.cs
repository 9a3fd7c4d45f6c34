/*
 * Holds an observable collection of lazily created ShapeCatalogBase instances, each with
 * IShapeCatalogMetadata readable before its value is created.
 */
using System;
using System.Collections.ObjectModel;

namespace BRINENOR.Shapes.Common.Meta
{
    public interface IShapeCatalogRepository
    {
        ObservableCollection<Lazy<ShapeCatalogBase, IShapeCatalogMetadata>> Catalogs { get; }
    }
}
