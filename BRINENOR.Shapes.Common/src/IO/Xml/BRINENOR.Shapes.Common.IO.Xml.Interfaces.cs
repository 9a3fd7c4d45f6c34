using System.Xml;

namespace BRINENOR.Shapes.Common.IO.Xml
{
	#region IXmlShapeVisitor
	/// <summary>
	/// Defines a shape adapter.
	/// </summary>
	public interface IXmlShapeVisitor
	{
		/// <summary>
		/// Determines whether this instance can handle the specified shape.
		/// </summary>
		/// <param name="shape">The shape.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can handle the specified shape; otherwise, <c>false</c>.
		/// </returns>
		bool CanHandleShape(IShape shape);


		/// <summary>
		/// Reads XML.
		/// </summary>
		/// <param name="shape">The shape.</param>
		/// <param name="reader">The reader.</param>
		/// <param name="context">The context.</param>
		/// <param name="properties">The properties.</param>
		void ReadXml(IShape shape, XmlReader reader, SerializationContext context, SerializationPropertiesDictionary properties);
		/// <summary>
		/// Resolves dependencies.
		/// </summary>
		/// <param name="shape">The shape.</param>
		/// <param name="context">The context.</param>
		/// <param name="properties">The properties.</param>
		void ResolveDependencies(IShape shape, SerializationContext context, SerializationPropertiesDictionary properties);
		/// <summary>
		/// Writes XML.
		/// </summary>
		/// <param name="shape">The shape.</param>
		/// <param name="writer">The writer.</param>
		/// <param name="context">The context.</param>
		void WriteXml(IShape shape, XmlWriter writer, SerializationContext context);
		/// <summary>
		/// Writes the resources.
		/// </summary>
		/// <param name="shape">The shape.</param>
		/// <param name="resources">The resources.</param>
		void WriteResources(IShape shape, ResourcesDictionary resources);
	}
	#endregion
}
