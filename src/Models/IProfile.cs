/*
 * Read access to a visitor profile of the profile store: what ProfileMergeTool merges and what
 * ProfileExtensions turns into a tracked-events filter.
 */
using System;
using System.Collections.Generic;

namespace EvneBex.Episerver.ProfileStoreSDK.Models
{
    public interface IProfile
    {
        List<string> ContactInformation { get; }
        List<string> DeviceIds { get; }
        List<string> VisitorGroups { get; }
        DateTime FirstSeen { get; }
        DateTime LastSeen { get; }
        DateTime UpdateTime { get; }
        int Visits { get; }
        string Name { get; }
        string Scope { get; }
        string ProfileManager { get; }
        UserInfo Info { get; }
    }
}
