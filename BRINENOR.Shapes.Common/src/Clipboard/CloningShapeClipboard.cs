/*
 * Keeps an in-memory deep copy of the shapes passed to Copy and returns another fresh copy on
 * every read, so each paste gets its own clones. Copy and GetStoredShapes both go through
 * CopyShapes, which clones each non-null shape in OrderIndex order and records an
 * original-to-clone map. UpdateComposites and UpdateConnections then use that map to point
 * composite children and connection endpoints at the clones instead of the originals. Until Copy
 * has been called, GetStoredShapes returns an empty list.
 */
namespace BRINENOR.Shapes.Common.Clipboard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;
    using BRINENOR.Shapes.Common.Connections;

    [Export("CloningShapeClipboard", typeof(IShapeClipboard))]	
	public class CloningShapeClipboard : IShapeClipboard
    {
        /// <summary>
        /// Clones made at Copy time, or null before the first Copy; GetStoredShapes clones these
        /// again rather than handing them out.
        /// </summary>
        private IList<IShape> _shapes;

		public void Copy(IList<IShape> shapes)
		{
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");
            Contract.Requires<ArgumentException>(shapes.Count > 0, "Shapes collection cannot be empty.");
			_shapes = CopyShapes(shapes);
		}

        public IList<IShape> GetStoredShapes()
		{
			IList<IShape> shapes = null;
			if (_shapes != null)
			{
				shapes = CopyShapes(_shapes);
			}
			else
			{
                shapes = new List<IShape>();
			}
			return shapes;
		}

        /// <summary>
        /// Builds the map from each original shape to its clone, which the two update passes use to
        /// look up clones. A shape listed twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static IList<IShape> CopyShapes(IList<IShape> shapes)
        {
            Dictionary<IShape, IShape> relations = new Dictionary<IShape, IShape>();

            // Null entries sort with key 0 and are then skipped by the check below.
            foreach (IShape shape in shapes.OrderBy(z => z != null ? z.OrderIndex : 0))
            {
                if (shape != null)
                {
                    IShape clone = shape.Clone();
                    // Every clone gets OrderIndex 0, whatever the original's index was.
                    clone.OrderIndex = 0;
                    relations.Add(shape, clone);
                }
            }

            // Both passes only rewire references to shapes that are in this same copy, because
            // they look up clones in relations.
            UpdateComposites(relations);
            UpdateConnections(relations);

            return relations.Values.ToList();
        }

        [ContractVerification(false)]
        private static void UpdateComposites(Dictionary<IShape, IShape> relations)
        {
            foreach (var relation in relations)
            {
                ICompositeNode compositeClone = relation.Value as ICompositeNode;
                ICompositeNode composite = relation.Key as ICompositeNode;

                if (composite != null && compositeClone != null)
                {
                    List<IShape> clones = new List<IShape>();

                    foreach (var shape in composite.Shapes)
                    {
                        IShape clone = null;
                        relations.TryGetValue(shape, out clone);

                        if (clone != null)
                        {
                            clones.Add(clone);
                        }
                    }

                    // The composite clone is refilled only with clones of children that were
                    // copied too. For example, a composite with children A and B, where only A was
                    // copied, is filled with just A's clone.
                    compositeClone.Fill(clones);
                }
            }
        }

        [ContractVerification(false)]
        private static void UpdateConnections(Dictionary<IShape, IShape> relations)
        {
            foreach (var relation in relations)
            {
                IConnection connectionClone = relation.Value as IConnection;
                IConnection connection = relation.Key as IConnection;

                if (connection != null && connectionClone != null)
                {
                    // Index i walks the clone's points and the original's points together, so both
                    // lists are expected to have the same count.
                    for (int i = 0; i < connectionClone.Points.Count; i++)
                    {
                        var point = connectionClone.Points[i];
                        if (point != null && point.ConnectedNode != null)
                        {
                            IShape connectedNodeClone = null;
                            relations.TryGetValue(point.ConnectedNode, out connectedNodeClone);

                            if (connectedNodeClone != null)
                            {
                                // The endpoint was attached to a shape that was also copied, so
                                // the clone now attaches to that shape's clone.
                                point.ConnectedNode = connectedNodeClone as INode;
                            }
                            else
                            {
                                // The attached shape was not copied, so the endpoint is detached
                                // and pinned at the original's rendered position, keeping that end
                                // where it was drawn.
                                point.Position = connection.Points[i].RenderPosition;
                                point.ConnectedNode = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
