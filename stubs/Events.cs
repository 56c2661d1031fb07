/*
 * A plain stand-in for EPiServer CMS: events, one object per id, raised on this server only.
 */
using System;
using System.Collections.Concurrent;

namespace EPiServer.Events
{
    public class EventNotificationEventArgs : EventArgs
    {
    }
}

namespace EPiServer.Events.Clients
{
    public class Event
    {
        private static readonly ConcurrentDictionary<Guid, Event> Events = new ConcurrentDictionary<Guid, Event>();

        public static Event Get(Guid eventId)
        {
            return Events.GetOrAdd(eventId, id => new Event());
        }

        public event EventHandler<EventNotificationEventArgs> Raised;

        public void Raise(Guid raiserId, object param)
        {
            var raised = Raised;
            if (raised != null)
                raised(this, new EventNotificationEventArgs());
        }
    }
}
