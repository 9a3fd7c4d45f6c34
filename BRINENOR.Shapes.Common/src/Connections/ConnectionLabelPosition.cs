/*
 * Three placements for a connection label: Center, Source or Sink.
 */
namespace BRINENOR.Shapes.Common.Connections
{
    public enum ConnectionLabelPosition { Center, Source, Sink }
}
