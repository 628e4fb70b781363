/*
 * Shows the library's three jobs: merges two profiles, then prints the tracked-events filter of
 * the merged profile and the profile filter of a tracked event.
 */
using EvneBex.Episerver.ProfileStoreSDK;
using EvneBex.Episerver.ProfileStoreSDK.Models;
using System;
using System.Collections.Generic;

// The older profile supplies the email and the points level that the newer one lacks.
var older = new Profile<object>
{
    Name = "Ada", UpdateTime = new DateTime(2026, 3, 1), Visits = 4, DeviceIds = { "dev-1" },
    FirstSeen = new DateTime(2026, 1, 5), LastSeen = new DateTime(2026, 3, 1),
    Info = new UserInfo { City = "Oslo", Email = "ada@example.com" },
    Payload = new Dictionary<string, object>
    {
        ["points"] = new Dictionary<string, object> { ["total"] = 10, ["level"] = "gold" }
    }
};
// This profile has the later UpdateTime, but its "undefined" Name counts as unset and is skipped,
// so the merged Name stays Ada.
var newer = new Profile<object>
{
    Name = "undefined", UpdateTime = new DateTime(2026, 4, 1), Visits = 2, DeviceIds = { "dev-1", "dev-2" },
    FirstSeen = new DateTime(2026, 2, 9), LastSeen = new DateTime(2026, 4, 1),
    Info = new UserInfo { City = "Bergen" },
    Payload = new Dictionary<string, object>
    {
        ["points"] = new Dictionary<string, object> { ["total"] = 5 }, ["newsletter"] = true
    }
};

var tool = new ProfileMergeTool();
// The function receives the newer value first and the older second, so total = 5 + 10 = 15;
// without it the newer 5 would simply replace 10.
tool.PayloadMergingFunctions["points.total"] = (a, b) => (int)a + (int)b;
var merged = (Profile<Dictionary<string, object>>)tool.MergeProfiles(new[] { older, newer });

// Expect visits 4 + 2 = 6 and devices dev-1, dev-2, with the shared dev-1 listed once.
Console.WriteLine($"Name: {merged.Name}, visits: {merged.Visits}, devices: {string.Join(", ", merged.DeviceIds)}");
// The span runs from the older profile's FirstSeen to the newer one's LastSeen; City is Bergen
// from the newer profile, and Email is the older one's, since the newer has none.
Console.WriteLine($"Seen: {merged.FirstSeen:d} to {merged.LastSeen:d}, city: {merged.Info.City}, email: {merged.Info.Email}");
var points = (Dictionary<string, object>)merged.Payload["points"];
Console.WriteLine($"Payload: points.total = {points["total"]}, points.level = {points["level"]}, newsletter = {merged.Payload["newsletter"]}");
// Prints one clause per merged device id: "DeviceId eq dev-1 or DeviceId eq dev-2".
Console.WriteLine("Tracked-events filter: " + merged.CreateTrackedEventsFilter());
// Prints "DeviceIds eq dev-2", which matches the merged profile through its device list.
Console.WriteLine("Profile filter: " + new TrackedEvent { DeviceId = "dev-2" }.CreateProfileFilter());
