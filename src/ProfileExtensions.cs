/*
 * Builds text filter expressions that link a profile to its tracked events and an event back to
 * its profile, by turning device ids into equality clauses.
 */
using EvneBex.Episerver.ProfileStoreSDK.Models;
using System;
using System.Linq;

namespace EvneBex.Episerver.ProfileStoreSDK
{
    public static class ProfileExtensions
    {
        /// <summary>
        /// Creates a filter for a tracked events so that it could be used as
        /// the 'Filter' property with the 'GetTrackedEvents' function of the 'ProfileStoreService' class.
        /// </summary>
        /// <param name="p">The p.</param>
        public static string CreateTrackedEventsFilter(this IProfile p)
        {
            // One clause per device id, joined with "or"; ids a and b give "DeviceId eq a or
            // DeviceId eq b", and a profile with no ids gives an empty string.
            var clauses = p.DeviceIds.Select(x => "DeviceId eq " + x);
            return String.Join(" or ", clauses);
        }
        /// <summary>
        /// Creates a profile filter from a device id
        /// </summary>
        /// <param name="p">The p.</param>
        public static string CreateProfileFilter(this ITrackedEvent p)
        {
            // Matches the event's single DeviceId against the profile's DeviceIds field.
            return "DeviceIds eq " + p.DeviceId;
        }
    }
}
