/*
 * An event tracked for a device, which ProfileExtensions links back to its profile.
 */
namespace EvneBex.Episerver.ProfileStoreSDK.Models
{
    public interface ITrackedEvent
    {
        string DeviceId { get; }
    }
}
