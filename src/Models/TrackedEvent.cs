/*
 * A tracked event as a caller builds it.
 */
namespace EvneBex.Episerver.ProfileStoreSDK.Models
{
    public class TrackedEvent : ITrackedEvent
    {
        public string DeviceId { get; set; }
    }
}
