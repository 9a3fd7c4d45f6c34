/*
 * Exported to a composition container as the shape catalog repository.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

namespace BRINENOR.Shapes.Common.Meta
{
  /// <summary>
  /// Represents a repository for shape catalog modules created using composition.
  /// </summary>
  [Export(typeof(IShapeCatalogRepository))]
  public sealed class CompositionShapeCatalogRepository : IShapeCatalogRepository
  {
    /// <summary>
    /// Recomposition lets the container add or remove catalogs later, which raises change
    /// notifications on this collection; metadata can be read without creating the catalog.
    /// </summary>
    [ImportMany(AllowRecomposition = true)]
    public ObservableCollection<Lazy<ShapeCatalogBase, IShapeCatalogMetadata>> Catalogs
    {
      get { return _catalogs; }
    }

    readonly ObservableCollection<Lazy<ShapeCatalogBase, IShapeCatalogMetadata>> _catalogs =
      new ObservableCollection<Lazy<ShapeCatalogBase, IShapeCatalogMetadata>>();
  }
}
