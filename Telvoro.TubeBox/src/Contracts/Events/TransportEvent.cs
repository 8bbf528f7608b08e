using Telvoro.TubeBox.Contracts.Types;

namespace Telvoro.TubeBox.Contracts.Events
{
    /// <summary>
    /// Carries objects (or a download's new state) from one part of the program to another.
    /// </summary>
    public class TransportEvent
    {
        public TransportEvent(string eventName)
        {
            EventName = eventName;
        }

        public TransportEvent(string eventName, object transportedObjects)
        {
            EventName = eventName;
            TransportedObjects = transportedObjects;
        }

        public string EventName { get; private set; }

        public object TransportedObjects { get; private set; }

        public DownloadEntryState DownloadEntryState { get; set; }
    }
}
