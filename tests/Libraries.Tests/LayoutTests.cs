/*
 * Checks how Graph records edges on their end nodes: a loop edge counts once among its node's
 * outgoing edges and once among its incoming edges.
 */
using BRINENOR.Layout;
using Xunit;

namespace Libraries.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void A_self_referencing_edge_is_once_outgoing_and_once_incoming()
        {
            var graph = new Graph();
            var node = graph.AddNode();
            var other = graph.AddNode();
            graph.AddEdge(node, node);
            graph.AddEdge(node, other);

            // Two outgoing edges: the loop plus the edge to other.
            Assert.Equal(2, node.OutgoingEdges.Count);
            Assert.Single(node.IncomingEdges);
            Assert.Single(other.IncomingEdges);
            Assert.Empty(other.OutgoingEdges);
        }
    }
}
