/*
 * Sides of a shape; Undefined comes first, so it is the default value.
 */
namespace BRINENOR.Shapes.Common
{
    public enum ShapeSide { Undefined, Left, Right, Top, Bottom }
}
