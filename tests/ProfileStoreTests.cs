/*
 * Tests of the library's three jobs, merging profiles and building the two filters, and of the
 * merge rules they rest on.
 */
using EvneBex.Episerver.ProfileStoreSDK;
using EvneBex.Episerver.ProfileStoreSDK.Models;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using Xunit;

namespace EvneBex.Episerver.ProfileStoreSDK.Tests
{
    public class ProfileStoreTests
    {
        /// <summary>
        /// A fixed base day, so every date in the tests is an offset from it and the asserts can
        /// compare exact values.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 1, 10);

        [Fact]
        public void MergeProfiles_JoinsTwoProfilesFavouringTheNewest()
        {
            var older = new Profile<object>
            {
                Name = "Old", UpdateTime = Day, Visits = 2, DeviceIds = { "a", "b" },
                FirstSeen = Day.AddDays(-9), LastSeen = Day.AddDays(-1),
                Info = new UserInfo { City = "Oslo" },
                Payload = new Dictionary<string, object> { ["color"] = "red" }
            };
            var newer = new Profile<object>
            {
                Name = "New", UpdateTime = Day.AddDays(1), Visits = 3, DeviceIds = { "b", "c" },
                FirstSeen = Day.AddDays(-5), LastSeen = Day,
                Payload = new Dictionary<string, object> { ["size"] = 4 }
            };

            // The merge returns a Profile<Dictionary<string, object>> even though the inputs are
            // Profile<object>, so the cast lets the payload be read by key.
            var merged = (Profile<Dictionary<string, object>>)new ProfileMergeTool().MergeProfiles(new[] { older, newer });

            // Name comes from the profile with the later UpdateTime, here "New", one day after
            // "Old".
            Assert.Equal("New", merged.Name);
            // Visits are added, not chosen: 2 + 3 = 5.
            Assert.Equal(5, merged.Visits);
            // Device ids are joined in order with the shared "b" kept once.
            Assert.Equal(new[] { "a", "b", "c" }, merged.DeviceIds);
            // FirstSeen takes the earliest value across the profiles (minus nine days) and
            // LastSeen the latest, not the newest profile's values.
            Assert.Equal(Day.AddDays(-9), merged.FirstSeen);
            Assert.Equal(Day, merged.LastSeen);
            // The newer profile sets no City, so the older one's Oslo survives.
            Assert.Equal("Oslo", merged.Info.City);
            // Payload keys present in only one profile are carried over.
            Assert.Equal("red", merged.Payload["color"]);
            Assert.Equal(4, merged.Payload["size"]);
        }

        [Fact]
        public void CreateTrackedEventsFilter_JoinsOneClausePerDeviceId()
        {
            var profile = new Profile<object> { DeviceIds = { "a", "b" } };

            // Each device id becomes one clause and the clauses are joined with " or "; a profile
            // with no ids yields an empty string.
            Assert.Equal("DeviceId eq a or DeviceId eq b", profile.CreateTrackedEventsFilter());
            Assert.Equal("", new Profile<object>().CreateTrackedEventsFilter());
        }

        [Fact]
        public void CreateProfileFilter_MatchesTheEventsDeviceId()
        {
            // The profile side of the link filters on the DeviceIds list, while the tracked-events
            // filter uses DeviceId.
            Assert.Equal("DeviceIds eq d1", new TrackedEvent { DeviceId = "d1" }.CreateProfileFilter());
        }

        [Fact]
        public void MergeProfiles_SkipsNullUndefinedAndUnsetValues()
        {
            var older = new Profile<object>
            {
                Name = "Old", UpdateTime = Day, Info = new UserInfo { Email = "old@x" }
            };
            var newer = new Profile<object>
            {
                Name = "undefined", UpdateTime = Day.AddDays(1), FirstSeen = Day, LastSeen = Day
            };

            var merged = new ProfileMergeTool().MergeProfiles(new[] { older, newer });

            // "undefined" counts as unset, so the older Name wins despite the newer UpdateTime.
            Assert.Equal("Old", merged.Name);
            Assert.Equal("old@x", merged.Info.Email);
            // A field set in no profile stays null.
            Assert.Null(merged.Info.Phone);
            // The older profile's unset FirstSeen and LastSeen are skipped rather than taken as
            // earliest, so both ends come from the newer profile's Day.
            Assert.Equal(Day, merged.FirstSeen);
            Assert.Equal(Day, merged.LastSeen);
        }

        [Fact]
        public void MergeProfiles_ScopeOnTheToolOverridesTheProfiles()
        {
            var profiles = new[]
            {
                new Profile<object> { Scope = "old", UpdateTime = Day },
                new Profile<object> { Scope = "new", UpdateTime = Day.AddDays(1) }
            };

            // Without a tool Scope, the newest profile's Scope wins; a Scope set on the tool
            // replaces it.
            Assert.Equal("new", new ProfileMergeTool().MergeProfiles(profiles).Scope);
            Assert.Equal("site", new ProfileMergeTool { Scope = "site" }.MergeProfiles(profiles).Scope);
        }

        [Fact]
        public void MergeProfiles_MergesNestedPayloadsWithFunctionsByDottedPath()
        {
            var older = new Profile<object>
            {
                UpdateTime = Day,
                Payload = new Dictionary<string, object>
                {
                    ["tier"] = "gold",
                    ["address"] = new Dictionary<string, object> { ["city"] = "Oslo", ["zip"] = "0150" }
                }
            };
            var newer = new Profile<object>
            {
                UpdateTime = Day.AddDays(1),
                Payload = new Dictionary<string, object>
                {
                    ["tier"] = "silver",
                    ["address"] = new Dictionary<string, object> { ["city"] = "Bergen" }
                }
            };
            var tool = new ProfileMergeTool();
            // The key is a dotted path to a nested value; "Bergen/Oslo" below shows that the newer
            // value arrives as the first argument.
            tool.PayloadMergingFunctions["address.city"] = (a, b) => a + "/" + b;

            var merged = tool.MergeProfiles(new[] { older, newer });
            var payload = ((Profile<Dictionary<string, object>>)merged).Payload;
            var address = (Dictionary<string, object>)payload["address"];

            // Without a function, the newer profile's value replaces the older one.
            Assert.Equal("silver", payload["tier"]);
            Assert.Equal("Bergen/Oslo", address["city"]);
            // The nested key present only in the older profile survives, so nested dictionaries
            // merge key by key rather than being replaced whole.
            Assert.Equal("0150", address["zip"]);

            // A merged result can be merged again, and it still outranks the older profile, so
            // tier stays silver.
            var again = (Profile<Dictionary<string, object>>)tool.MergeProfiles(new[] { merged, older });
            Assert.Equal("silver", again.Payload["tier"]);
        }

        [Fact]
        public void MergeProfiles_ThrowsForAPayloadThatIsNotADictionary()
        {
            var profiles = new[] { new Profile<object> { Payload = "text" } };

            // A string payload cannot be handled as a dictionary, and the merge fails with the
            // runtime binder's exception from dynamic binding.
            Assert.Throws<RuntimeBinderException>(() => new ProfileMergeTool().MergeProfiles(profiles));
        }
    }
}
