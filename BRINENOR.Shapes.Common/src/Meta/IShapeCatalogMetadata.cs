/*
 * Metadata exposed per shape catalog: an integer OrderIndex and a CategoryName string.
 */
namespace BRINENOR.Shapes.Common.Meta
{
    public interface IShapeCatalogMetadata
    {
        int OrderIndex { get; }
        string CategoryName { get; }
    }
}
