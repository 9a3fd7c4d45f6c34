using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reflection;

namespace BRINENOR.Shapes.Common.Meta
{
    /// <summary>
    /// Marks a catalog (<see cref="ShapeCatalogBase"/>) so that is is picked up by the configuration
    /// process.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [MetadataAttribute]
    public sealed class ExportShapeCatalogAttribute : ExportAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportShapeCatalogAttribute"/> class.
        /// </summary>
        public ExportShapeCatalogAttribute() : base(typeof(ShapeCatalogBase)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportShapeCatalogAttribute"/> class.
        /// </summary>
        /// <param name="orderIndex">the order index in which to order the catalog in collection.</param>
        public ExportShapeCatalogAttribute(Int32 orderIndex)
            : base(typeof(ShapeCatalogBase))
        {
            OrderIndex = orderIndex;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportShapeCatalogAttribute"/> class.
        /// </summary>
        /// <param name="orderIndex">the order index in which to order the catalog in collection.</param>
        /// <param name="categoryName">the cateogry name to use for the catalog.</param>
        public ExportShapeCatalogAttribute(Int32 orderIndex, String categoryName)
            : this(orderIndex)
        {
            CategoryName = categoryName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportShapeCatalogAttribute"/> class.
        /// </summary>
        /// <param name="orderIndex">the order index in which to order the catalog in collection.</param>
        /// <param name="resourceType">type of resource to get resource from.</param>
        /// <param name="resourceName">resource name in the resource type to look for.</param>
        public ExportShapeCatalogAttribute(Int32 orderIndex, Type resourceType, String resourceName)
            : this(orderIndex)
        {
            // If either argument is null the category lookup is skipped and CategoryName stays
            // null, with no error.
            if (resourceType != null && resourceName != null)
            {
                // Only a public static property is accepted; an instance property of that name is
                // not found and leads to the exception below.
                PropertyInfo property = resourceType.GetProperty(resourceName,
                    BindingFlags.Static | BindingFlags.Public);

                if (property == null)
                {
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture,
                        "Resource Type {0} Does Not Have Property {1}.",
                        resourceType,
                        resourceName));
                }

                // The property must be exactly of type String; a derived or convertible type is
                // rejected.
                if (property.PropertyType != typeof(System.String))
                {
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture,
                        "Resource Property {0} is Not String Type",
                        resourceName));
                }

                if (!property.CanRead)
                {
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture,
                        "Resource Property {0} has no public getter.",
                        resourceName));
                }

                // Read once when the attribute is constructed, so the category follows the
                // resource value at that moment, typically the current UI culture.
                CategoryName = (String)property.GetValue(null, null);
            }
        }

        /// <summary>
        /// Gets ots order index in collection of catalogs.
        /// </summary>
        public Int32 OrderIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the category name of the catalog.
        /// </summary>
        public String CategoryName
        {
            get;
            private set;
        }
    }
}
