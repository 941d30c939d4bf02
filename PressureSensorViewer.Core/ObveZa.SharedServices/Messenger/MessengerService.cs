using ObveZa.SharedServices.Messenger.Messages;

namespace ObveZa.SharedServices.Messenger;

/// <summary>
/// Delivers each message to the handlers registered for its type, synchronously. A message sent from another
/// thread is delivered on the synchronization context the messenger was created on, when it has one.
/// </summary>
public class MessengerService
{
    /// <summary>
    /// Captured at construction. The messenger must be created on the thread whose context should
    /// run the handlers.
    /// </summary>
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;
    private readonly List<(object Recipient, Type MessageType, Delegate Handler)> _registrations = [];

    /// <summary>
    /// Registers <paramref name="handler"/> of <paramref name="recipient"/> for messages of type <typeparamref name="T"/>.
    /// </summary>
    public void Register<T>(object recipient, Action<T> handler)
    {
        lock (_registrations)
        {
            _registrations.Add((recipient, typeof(T), handler));
        }
    }

    /// <summary>
    /// Sends <paramref name="message"/> to every handler registered for its type.
    /// </summary>
    public void Send<T>(T message)
    {
        // Delivers directly when there is no context or the caller is already on it. Posting back
        // onto the same single-threaded context with Send would wait on itself.
        if (_context is null || SynchronizationContext.Current == _context)
        {
            Deliver(message);
            return;
        }

        // SynchronizationContext.Send blocks the calling thread until every handler has run.
        _context.Send(_ => Deliver(message), null);
    }

    /// <summary>
    /// Sends an <see cref="ApplicationStatusMessage"/> holding <paramref name="message"/>.
    /// </summary>
    public void SendApplicationStatusMessage(string message) => Send(new ApplicationStatusMessage(message));

    private void Deliver<T>(T message)
    {
        Action<T>[] handlers;
        // The handlers are copied under the lock and run outside it. A handler may therefore
        // Register without deadlocking, but a registration added during delivery misses the
        // current message.
        lock (_registrations)
        {
            // Matches the exact static type T. A handler registered for a base type is not called
            // for a derived T.
            handlers = _registrations.Where(x => x.MessageType == typeof(T)).Select(x => (Action<T>)x.Handler).ToArray();
        }

        foreach (var handler in handlers)
        {
            handler(message);
        }
    }
}
