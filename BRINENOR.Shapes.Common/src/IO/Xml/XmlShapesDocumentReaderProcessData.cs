namespace BRINENOR.Shapes.Common.IO.Xml
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides information for the procssing.
    /// </summary>
    internal sealed class XmlShapesDocumentReaderProcessData
    {
        /// <summary>
        /// Private field for the <see cref="XmlShapesDocumentReaderProcessData.Context"/> property.
        /// </summary>
        private SerializationContext _context;


        /// <summary>
        /// Private field for the <see cref="XmlShapesDocumentReaderProcessData.Properties"/> property.
        /// </summary>
        private readonly Dictionary<IShape, SerializationPropertiesDictionary> _properties = new Dictionary<IShape, SerializationPropertiesDictionary>();

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>Desired properties.</value>
        public Dictionary<IShape, SerializationPropertiesDictionary> Properties
        {
            get { return this._properties; }
        }

        /// <summary>
        /// Private field for the <see cref="XmlShapesDocumentReaderProcessData.HandledShapes"/> property.
        /// </summary>
        private readonly ShapeCollection _handledShapes = new ShapeCollection();

        /// <summary>
        /// Gets the handled shapes.
        /// </summary>
        /// <value>Desired handled shapes.</value>
        public ShapeCollection HandledShapes
        {
            get { return this._handledShapes; }
        }

	    /// <summary>
	    /// Gets the serialization context for the handled shapes.
	    /// </summary>
	    public SerializationContext Context
	    {
		    get 
		    {
			    // The context is created on first access and then reused, so everything that takes
			    // it shares one context over HandledShapes. Shapes added to HandledShapes
			    // afterwards are seen only if SerializationContext keeps a reference to the
			    // collection rather than a copy.
			    if (this._context == null)
			    {
				    this._context = new SerializationContext(this.HandledShapes);
			    }

				return this._context;
		    }
	    }
    }
}
