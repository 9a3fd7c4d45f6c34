using BRINENOR.Shapes.Common.Events;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Defines an event channel used for node creation events.
	/// </summary>
	public sealed class CreatingConnectedNodeEvent : CompositeEvent<CreatingConnectedNodeEventArgs> { }
}
