/*
 * Keeps a composite's child shapes in step after the composite itself has moved or turned. The
 * caller passes the transformation from before the change. The position difference moves every
 * non-null shape. The angle difference then turns connection points and nodes around the
 * composite's centre. Each step is skipped when its difference is exactly zero, so passing the
 * current transformation does nothing.
 */
using System;
using System.Diagnostics.Contracts;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common
{
    #region Helper class

    internal static class CompositeTransformer
    {
        /// <summary>
        /// Translation runs before rotation because rotation pivots around the composite's current
        /// centre; only after the translation do child positions match the current position.
        /// </summary>
        public static void TransformShapes(CompositeNode composite, Transformation previousTransformation)
        {
            Contract.Requires<ArgumentNullException>(composite != null, "Composite Node node cannot be null.");
            UpdatePositions(composite, previousTransformation.Position);
            UpdateRotations(composite, previousTransformation.Rotation);
        }

        public static void UpdateRotations(CompositeNode composite, double previousRotation)
        {
            Contract.Requires<ArgumentNullException>(composite != null, "Composite Node node cannot be null.");
            // Only the change since the last update is applied, so rotations do not add up twice.
            // For example, a composite now at 30 degrees that was at 10 is turned by 20.
            double rotationAngle = composite.Rotation - previousRotation;
            // Equals compares the boxed doubles exactly, so even a tiny leftover difference still
            // triggers a rotation pass.
            if (!Equals(rotationAngle, 0d))
            {
                RotateShapes(composite, composite.RenderSize, rotationAngle);
            }
        }

        private static void RotateShapes(CompositeNode composite, System.Windows.Size size, double angle)
        {
            // The pivot is the composite's current position plus half its render size. For
            // example, position (100,50) with size 40x20 gives (120,60). This is why translation
            // must already have run.
            System.Windows.Point rotationCenter = composite.Position.Add(
                new System.Windows.Point(0.5*size.Width, 0.5*size.Height));
            var rotation = new RotationInformation(rotationCenter, angle);

            // Apply rotation transformation for connections
            foreach (IConnection connection in composite.Connections)
            {
                if (connection != null)
                {
                    RotateConnection(connection, rotation);
                }
            }

            // Apply rotation transformation for nodes
            foreach (INode node in composite.Nodes)
            {
                if (node != null)
                {
                    RotateNode(node, rotation);
                }
            }
        }

        private static void RotateConnection(IConnection connection, RotationInformation rotation)
        {
            // Each point's offset from the pivot is turned by the standard 2D rotation. With cos 0
            // and sin 1, the offset (10,0) becomes (0,10), so point (130,60) around (120,60) ends
            // at (120,70).
            foreach (IConnectionPoint point in connection.Points)
            {
                if (point != null)
                {
                    double xVector = point.Position.X - rotation.Center.X;
                    double yVector = point.Position.Y - rotation.Center.Y;

                    double newX = xVector*rotation.RadianCos - yVector*rotation.RadianSin;
                    double newY = xVector*rotation.RadianSin + yVector*rotation.RadianCos;

                    point.Position = rotation.Center.Add(new System.Windows.Point(newX, newY));
                }
            }
        }

        /// <summary>
        /// Connection points only move, but nodes also turn in place, so their own Rotation grows
        /// by the same angle.
        /// </summary>
        private static void RotateNode(INode node, RotationInformation rotation)
        {
            double nodeWidth = node.ActualWidth;
            double nodeHeight = node.ActualHeight;

            // The node's centre, not its top-left corner, is rotated; otherwise wide nodes would
            // drift off the arc.
            double xVector = node.Position.X + 0.5*nodeWidth - rotation.Center.X;
            double yVector = node.Position.Y + 0.5*nodeHeight - rotation.Center.Y;

            double newX = xVector*rotation.RadianCos - yVector*rotation.RadianSin;
            double newY = xVector*rotation.RadianSin + yVector*rotation.RadianCos;

            // Half the size is taken off again to turn the rotated centre back into the top-left
            // position that Position expects.
            newX += rotation.Center.X - 0.5*nodeWidth;
            newY += rotation.Center.Y - 0.5*nodeHeight;

            node.Position = new System.Windows.Point(newX, newY);
            node.Rotation += rotation.Degree;
        }


        public static void UpdatePositions(CompositeNode composite, System.Windows.Point previousPosition)
        {
            Contract.Requires<ArgumentNullException>(composite != null, "Composite Node node cannot be null.");

            // If the composite has not moved, the difference is (0,0) and the loop below is
            // skipped.
            System.Windows.Point difference = composite.Position.Subtract(previousPosition);
            if (difference.X != 0 || difference.Y != 0)
            {
                foreach (IShape shape in composite.Shapes)
                {
                    if (shape != null)
                    {
                        // Each shape is moved by the same offset, so their layout relative to each
                        // other is kept.
                        shape.MoveBy(difference);
                    }
                }
            }
        }
    }

    #endregion
}
