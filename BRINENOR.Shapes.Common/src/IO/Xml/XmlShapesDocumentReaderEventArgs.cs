namespace BRINENOR.Shapes.Common.IO.Xml
{
	using System;
	using System.Diagnostics.Contracts;

	/// <summary>
	/// Provides event data for all the <see cref="XmlShapesDocumentReader"/> events.
	/// </summary>
	public sealed class XmlShapesDocumentReaderEventArgs : EventArgs
	{
		/// <summary>
		/// Private field for the <see cref="XmlShapesDocumentReaderEventArgs.Document"/> property.
		/// </summary>
		private readonly ShapesDocument _document;

		/// <summary>
		/// Gets the <see cref="ShapesDocument"/> instance.
		/// </summary>
		/// <value>Instance of the document.</value>
		public ShapesDocument Document
		{
			// Set once in the constructor, so it is never null.
			get { return this._document; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the operation should be canceled.
		/// </summary>
		/// <value>
		/// <c>true</c> if operation should be canceled; otherwise, <c>false</c>.
		/// </value>
		public bool Cancel { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlShapesDocumentReaderEventArgs"/> class.
		/// </summary>
		/// <param name="document">The document.</param>
		public XmlShapesDocumentReaderEventArgs(ShapesDocument document)
		{
			// Null is refused here, so handlers can read Document without checking it.
			Contract.Requires<ArgumentNullException>(document != null, "Document cannot be null.");

			this._document = document;
		}
	}
}
