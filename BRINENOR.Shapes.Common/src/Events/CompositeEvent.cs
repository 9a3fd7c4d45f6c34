/*
 * A publish/subscribe event keyed by event-argument type: callers register actions, optionally
 * with a filter, and Publish hands the argument to each registered action in the order they were
 * added. An action can be registered at most once, and Unsubscribe removes it by the same delegate
 * match. A subscription with a filter runs its action only when the filter returns true for the
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Events
{
  public abstract class CompositeEventBase
  {
    /// <summary>
    /// Being internal, this constructor means other assemblies can only derive through
    /// CompositeEvent&lt;T&gt;.
    /// </summary>
    internal CompositeEventBase()
    { }
  }

  /// <summary>Represents a composite event.</summary>
  /// <typeparam name="T">Event arguments.</typeparam>
  public abstract class CompositeEvent<T> : CompositeEventBase where T : EventArgs
  {
    readonly List<Subscription<T>> _subscriptions = new List<Subscription<T>>();

    protected CompositeEvent() : base()
    { }

    /// <summary>Clears all subscriptions.</summary>
    public void ClearSubscriptions()
    {
      _subscriptions.Clear();
    }

    public void Subscribe(Action<T> action)
    {
      Contract.Requires<ArgumentNullException>(action != null, "action");

      SubscribeInternal(action, null);
    }

    public void Subscribe(Action<T> action, Predicate<T> filter)
    {
      Contract.Requires<ArgumentNullException>(action != null, "action");
      Contract.Requires<ArgumentNullException>(filter != null, "filter");

      SubscribeInternal(action, filter);
    }

    private void SubscribeInternal(Action<T> action, Predicate<T> filter)
    {
      Subscription<T> subscription = FindSubscriptionForAction(action);
      if (subscription != null)
      {
        // A second subscription of the same action is rejected even if the filter differs, so an
        // action never runs twice per Publish.
        throw new ArgumentException("Already subscribed for this action.", "action");
      }

      subscription = new Subscription<T>(action, filter);
      _subscriptions.Add(subscription);
    }

    public void Unsubscribe(Action<T> action)
    {
      Contract.Requires<ArgumentNullException>(action != null, "Action cannot be null.");

      Subscription<T> subscription = FindSubscriptionForAction(action);
      if (subscription == null)
      {
        // Removing an action that was never subscribed, or was already removed, throws instead of
        // being ignored.
        throw new ArgumentException("No subscription exists for this action.", "action");
      }

      _subscriptions.Remove(subscription);
    }

    [ContractVerification(false)]
    private Subscription<T> FindSubscriptionForAction(Action<T> action)
    {
      // Matching uses delegate equality, so a separately created delegate for the same method and
      // target finds the existing subscription.
      var subscriptions = _subscriptions.Where(x => x.IsFor(action));
      return subscriptions.FirstOrDefault();
    }

    /// <summary>Publshes all subscribers that the event has taken place.</summary>
    /// <param name="argument">Event arguments.</param>
    public void Publish(T argument)
    {
      // Subscribing or unsubscribing from inside a handler changes the list during this foreach,
      // which makes the List enumerator throw.
      foreach (Subscription<T> subscription in _subscriptions)
      {
        // Remark: It might be necessary to catch and log errors inside event subscribers.
        if (subscription != null)
        {
          subscription.Publish(argument);
        }
      }      
    }
  }

  internal sealed class Subscription<T> where T : EventArgs
  {
    private readonly Action<T> _action;
    private readonly Predicate<T> _filter;

    public Subscription(Action<T> action, Predicate<T> filter)
    {
      _action = action;
      _filter = filter;
    }

    public bool IsFor(Action<T> action)
    {
      return _action == action;
    }

    public void Publish(T argument)
    {
      bool shouldInvoke = true;

      if (_filter != null)
      {
        // With no filter, shouldInvoke stays true and the action always runs.
        shouldInvoke = _filter(argument);
      }

      if (shouldInvoke)
      {
        _action(argument);
      }
    }
  }
}
