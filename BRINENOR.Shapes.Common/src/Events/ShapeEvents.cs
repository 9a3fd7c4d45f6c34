using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Events
{
  /// <summary>
  /// The registry is static and holds one instance per exact event type for the whole process.
  /// </summary>
  public static class ShapeEvents
  {
    /// <typeparam name="T"><c>CompositeEvnet</c> or derived type.</typeparam>
    public static T GetEvent<T>() where T : CompositeEventBase, new()
    {
      // Attempt to locate the event in the private list.
      T e = GetEventFromList<T>();

      // If the event has not been created yet, do that now.
      if (e == null)
      {
        // The list is not synchronized, so concurrent first calls can create two instances.
        e = new T();
        _events.Add(e);
      }

      // Return the event to the caller.
      return e;
    }

    [ContractVerification(false)]
    private static T GetEventFromList<T>() where T : CompositeEventBase
    {
      var query =
        from e in _events
        where e.GetType() == typeof(T)
        select e as T;

      return query.FirstOrDefault();
    }

    private static readonly List<object> _events = new List<object>();
  }
}
