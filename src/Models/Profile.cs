/*
 * A visitor profile with a payload of type T. Its lists and Info start empty rather than null, so
 * a profile with only some fields set can be merged.
 */
using System;
using System.Collections.Generic;

namespace EvneBex.Episerver.ProfileStoreSDK.Models
{
    public class Profile<T> : IProfile
    {
        public List<string> ContactInformation { get; set; } = new List<string>();
        public List<string> DeviceIds { get; set; } = new List<string>();
        public List<string> VisitorGroups { get; set; } = new List<string>();
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime UpdateTime { get; set; }
        public int Visits { get; set; }
        public string Name { get; set; }
        public string Scope { get; set; }
        public string ProfileManager { get; set; }
        public UserInfo Info { get; set; } = new UserInfo();
        /// <summary>
        /// The profile's own data; ProfileMergeTool merges it as a Dictionary&lt;string, object&gt;.
        /// </summary>
        public T Payload { get; set; }
    }
}
