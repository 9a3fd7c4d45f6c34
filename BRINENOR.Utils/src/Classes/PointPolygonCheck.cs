namespace BRINENOR.Utils.Classes
{
    /// <summary>
    /// How a point on a polygon's border counts when testing whether the polygon contains it.
    /// </summary>
    public enum PointPolygonCheck
    {
        /// <summary>
        /// Plain even-odd ray casting.
        /// </summary>
        Default = 0,

        /// <summary>
        /// A point on the border is inside.
        /// </summary>
        IncludeBorder,

        /// <summary>
        /// A point on the border is outside.
        /// </summary>
        ExcludeBorder
    }
}
