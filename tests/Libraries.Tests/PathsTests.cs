/*
 * Tests the orthogonal router and the graph pathfinder. Each routing test builds boxes, calls
 * FindBestPath on a CollisionSpace and hands the result to one shared checker that compares each
 * point with the one before it. One test first forces a timeout on a space and then routes again
 * on the same instance with no limit. The pathfinder test subclasses GraphPathfinder to log its
 * two per-node hooks in call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BRINENOR.Paths;
using Xunit;

namespace Libraries.Tests
{
    public class PathsTests
    {
        /// <summary>
        /// Fails unless the path runs from source to sink in horizontal or vertical steps and
        /// CollisionDetector reports no step as hitting a box; the loop starts at 1 so each point
        /// is paired with its predecessor.
        /// </summary>
        private static void AssertOrthogonalAround(IList<Point> path, Point source, Point sink, IList<Rect> boxes)
        {
            Assert.NotNull(path);
            Assert.Equal(source, path.First());
            Assert.Equal(sink, path.Last());
            for (int i = 1; i < path.Count; i++)
            {
                Assert.True(path[i - 1].X == path[i].X || path[i - 1].Y == path[i].Y, "segment " + i + " is diagonal");
                Assert.False(CollisionDetector.IsColliding(path[i - 1], path[i], boxes), "segment " + i + " crosses a box");
            }
        }

        [Fact]
        public void FindBestPath_routes_orthogonally_around_the_boxes()
        {
            var boxes = new List<Rect> { new Rect(40, 0, 40, 100), new Rect(120, 60, 40, 100) };
            // Each end comes with a second point 20 units further in along X: (0,50) with (20,50),
            // and (200,110) with (180,110).
            var path = new CollisionSpace().FindBestPath(new Point(0, 50), new Point(20, 50), new Point(200, 110), new Point(180, 110), boxes);

            AssertOrthogonalAround(path, new Point(0, 50), new Point(200, 110), boxes);
        }

        [Fact]
        public void FindBestPath_uses_the_last_row_and_column_of_the_grid()
        {
            var boxes = new List<Rect> { new Rect(100, 100, 20, 20), new Rect(150, 150, 20, 20) };
            // The ends sit at the outer corners (0,0) and (200,200), beyond both boxes, so the
            // route has to reach the extreme row and column that the test name refers to.
            var path = new CollisionSpace(2).FindBestPath(new Point(0, 0), new Point(0, 0), new Point(200, 200), new Point(200, 200), boxes);

            AssertOrthogonalAround(path, new Point(0, 0), new Point(200, 200), boxes);
        }

        [Fact]
        public void FindBestPath_after_a_timeout_routes_like_a_fresh_space()
        {
            var boxes = new List<Rect> { new Rect(10, 10, 160, 100), new Rect(0, 130, 40, 40) };
            // A zero Timeout makes the first search throw TimeoutException. Setting it back to
            // null must let the same instance route correctly, as a new space would.
            var space = new CollisionSpace { Timeout = TimeSpan.Zero };
            Assert.Throws<TimeoutException>(() => space.FindBestPath(new Point(0, 120), new Point(0, 120), new Point(200, 60), new Point(200, 60), boxes));

            space.Timeout = null;
            var path = space.FindBestPath(new Point(170, 10), new Point(170, 10), new Point(60, 180), new Point(60, 180), boxes);

            AssertOrthogonalAround(path, new Point(170, 10), new Point(60, 180), boxes);
        }

        private sealed class RecordingPathfinder : GraphPathfinder
        {
            public readonly List<GraphNode> Handling = new List<GraphNode>(), Handled = new List<GraphNode>();
            protected override void OnNodeHandling(GraphNode node, GraphNode predecessor) { Handling.Add(node); }
            protected override void OnNodeHandled(GraphNode node, GraphNode predecessor) { Handled.Add(node); }
        }

        [Fact]
        public void Pathfinder_reports_each_node_once_before_and_once_after_handling_it()
        {
            var graph = new Graph();
            var a = new GraphNode(); var b = new GraphNode(); var c = new GraphNode();
            foreach (var node in new[] { a, b, c }) graph.Nodes.Add(node);
            new GraphEdge(a, b) { Costs = 1 };
            new GraphEdge(b, c) { Costs = 1 };

            var pathfinder = new RecordingPathfinder();
            // With a->b->c at cost 1 each, reaching c needs a and b expanded. The target c is not
            // logged, so both hook lists hold a then b, in the same order.
            Assert.Equal(new[] { a, b, c }, pathfinder.FindShortestPath(graph, a, c));
            Assert.Equal(new[] { a, b }, pathfinder.Handling);
            Assert.Equal(pathfinder.Handling, pathfinder.Handled);
        }
    }
}
