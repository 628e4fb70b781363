/*
 * Merges several profiles into one new profile. List fields are joined without duplicates, visits
 * are summed, and first and last seen take the earliest and latest set dates. Single-value fields
 * take the first usable value from the most recently updated profile. Payloads are dictionaries
 * merged key by key, recursing into nested dictionaries and applying any function registered under
 * a dotted key path. Scope, when set, overrides the merged scope, and merging functions must be
 * added before MergeProfiles runs.
 */
using EvneBex.Episerver.ProfileStoreSDK.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneBex.Episerver.ProfileStoreSDK
{
  public class ProfileMergeTool
  {
    /// <summary>
    /// The scope to override in the merged profile
    /// If not set it will try to get it from other profiles
    /// </summary>
    public string Scope { get; set; }
    /// <summary>
    /// The merging functions that will be applied to properties on the Payload.
    /// Each string key should be a full path from the root of Payload separated by a dot.
    /// The function signature is as follows
    /// returnObject = dynamic func(object firstVersion, object secondVersion)
    /// All this is very dynamic so you'll need to cast the parameters and return object to whatever type they are.
    /// If the function doesn't find any matching path it will merge the objects as is or with their members if the member is a dictionary
    /// which means that if you have the same object on a dictionary in two profiles and that object contains key value pair then they will be merged as well.
    /// </summary>
    public Dictionary<string, Func<object, object, object>> PayloadMergingFunctions { get; set; }
    public ProfileMergeTool()
    {
      PayloadMergingFunctions = new Dictionary<string, Func<object, object, object>>();
    }
    /// <summary>
    /// Returns the first value in list order that is neither null nor the text "undefined", so
    /// callers pass the list newest first; if none qualifies it returns the type's default, which
    /// is null for strings.
    /// </summary>
    private T PickBestBet<T>(List<IProfile> lst, Func<IProfile, T> f)
    {
      foreach (var p in lst)
      {
        var value = f(p);
        if (value != null && value.ToString() != "undefined")
          return value;
      }
      return default(T);
    }
    /// <summary>
    /// Changes a in place. Keys only in b are copied across, nested dictionaries as copies so that b
    /// is never changed, and a registered function combines
    /// values under a path such as "address.city". Two nested dictionaries are merged recursively
    /// with the extended prefix; otherwise a's value is kept, so the first merged dictionary wins.
    /// </summary>
    private void MergeDictionaries(string prefix, Dictionary<string, object> a, Dictionary<string, object> b)
    {
      foreach (var bkey in b.Keys)
      {
        if (a.ContainsKey(bkey))
        {
          var path = prefix + bkey;
          if (PayloadMergingFunctions.ContainsKey(path))
          {
            a[bkey] = PayloadMergingFunctions[path].Invoke(a[bkey], b[bkey]);
          }
          else if (a[bkey] != null && b[bkey] != null && a[bkey].GetType() == b[bkey].GetType() && a[bkey].GetType() == typeof(Dictionary<string, object>))
          {
            MergeDictionaries(prefix + bkey + ".", (Dictionary<string, object>)a[bkey], (Dictionary<string, object>)b[bkey]);
          }
        }
        else if (b[bkey]?.GetType() == typeof(Dictionary<string, object>))
        {
          a.Add(bkey, new Dictionary<string, object>());
          MergeDictionaries(prefix + bkey + ".", (Dictionary<string, object>)a[bkey], (Dictionary<string, object>)b[bkey]);
        }
        else
        {
          a.Add(bkey, b[bkey]);
        }
      }
    }
    private dynamic MergePayload(List<dynamic> payloads)
    {
      // Null payloads are dropped, and the cast throws for any payload that is not a
      // Dictionary<string, object>.
      var ps = payloads.Where(p => p != null).Select(p => (Dictionary<string, object>)p).ToList();
      Dictionary<string, object> result = new Dictionary<string, object>();
      foreach (var p in ps)
      {
        MergeDictionaries("", result, p);
      }
      return result;
    }
    public IProfile MergeProfiles(IEnumerable<IProfile> list)
    {
      Profile<Dictionary<string, object>> merged = new Profile<Dictionary<string, object>>()
      {
        ContactInformation = list.SelectMany(p => p.ContactInformation).Distinct().ToList(),
        DeviceIds = list.SelectMany(p => p.DeviceIds).Distinct().ToList()
      };
      // Unset dates equal DateTime.MinValue and are excluded; if every profile is unset,
      // FirstOrDefault yields MinValue again.
      merged.FirstSeen = list.Where(l => l.FirstSeen != DateTime.MinValue).OrderBy(l => l.FirstSeen).Select(l => l.FirstSeen).FirstOrDefault();
      merged.LastSeen = list.Where(l => l.LastSeen != DateTime.MinValue).OrderByDescending(l => l.LastSeen).Select(l => l.LastSeen).FirstOrDefault();
      merged.Visits = list.Sum(l => l.Visits);
      // Marks when the merge ran, in local time, not the update time of any input profile.
      merged.UpdateTime = DateTime.Now;
      merged.VisitorGroups = list.SelectMany(p => p.VisitorGroups).Distinct().ToList();
      // Newest first, so PickBestBet and MergePayload favour the most recently updated profile's
      // values.
      var newestFirst = list.OrderByDescending(p => p.UpdateTime).ToList();
      merged.Name = PickBestBet<string>(newestFirst, p => p.Name);
      merged.Scope = this.Scope ?? PickBestBet<string>(newestFirst, p => p.Scope);
      merged.ProfileManager = PickBestBet<string>(newestFirst, p => p.ProfileManager);
      merged.Info = new UserInfo();
      merged.Info.City = PickBestBet<string>(newestFirst, p => p.Info.City);
      merged.Info.Company = PickBestBet<string>(newestFirst, p => p.Info.Company);
      merged.Info.Country = PickBestBet<string>(newestFirst, p => p.Info.Country);
      merged.Info.Email = PickBestBet<string>(newestFirst, p => p.Info.Email);
      merged.Info.InferredCountry = PickBestBet<string>(newestFirst, p => p.Info.InferredCountry);
      merged.Info.JobTitle = PickBestBet<string>(newestFirst, p => p.Info.JobTitle);
      merged.Info.Mobile = PickBestBet<string>(newestFirst, p => p.Info.Mobile);
      merged.Info.Phone = PickBestBet<string>(newestFirst, p => p.Info.Phone);
      merged.Info.Picture = PickBestBet<string>(newestFirst, p => p.Info.Picture);
      merged.Info.State = PickBestBet<string>(newestFirst, p => p.Info.State);
      merged.Info.StreetAddress = PickBestBet<string>(newestFirst, p => p.Info.StreetAddress);
      merged.Info.Website = PickBestBet<string>(newestFirst, p => p.Info.Website);
      merged.Info.ZipCode = PickBestBet<string>(newestFirst, p => p.Info.ZipCode);


      // Payloads are passed newest first, so for a key present in several profiles the newest
      // value is kept unless a merging function combines them.
      merged.Payload = MergePayload(newestFirst.Select(p => ((dynamic)p).Payload).ToList());
      return merged;
    }

  }
}
