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
          var n = prefix + bkey;
          if (PayloadMergingFunctions.ContainsKey(n))
          {
            a[bkey] = PayloadMergingFunctions[n].Invoke(a[bkey], b[bkey]);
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
    private dynamic MergePayload(List<dynamic> Payloads)
    {
      // Null payloads are dropped, and the cast throws for any payload that is not a
      // Dictionary<string, object>.
      var ps = Payloads.Where(p => p != null).Select(p => (Dictionary<string, object>)p).ToList();
      Dictionary<string, object> result = new Dictionary<string, object>();
      foreach (var p in ps)
      {
        MergeDictionaries("", result, p);
      }
      return result;
    }
    public IProfile MergeProfiles(IEnumerable<IProfile> list)
    {
      Profile<Dictionary<string, object>> lic = new Profile<Dictionary<string, object>>()
      {
        ContactInformation = list.SelectMany(p => p.ContactInformation).Distinct().ToList(),
        DeviceIds = list.SelectMany(p => p.DeviceIds).Distinct().ToList()
      };
      // Unset dates equal DateTime.MinValue and are excluded; if every profile is unset,
      // FirstOrDefault yields MinValue again.
      lic.FirstSeen = list.Where(l => l.FirstSeen != DateTime.MinValue).OrderBy(l => l.FirstSeen).Select(l => l.FirstSeen).FirstOrDefault();
      lic.LastSeen = list.Where(l => l.LastSeen != DateTime.MinValue).OrderByDescending(l => l.LastSeen).Select(l => l.LastSeen).FirstOrDefault();
      lic.Visits = list.Sum(l => l.Visits);
      // Marks when the merge ran, in local time, not the update time of any input profile.
      lic.UpdateTime = DateTime.Now;
      lic.VisitorGroups = list.SelectMany(p => p.VisitorGroups).Distinct().ToList();
      // Newest first, so PickBestBet and MergePayload favour the most recently updated profile's
      // values.
      var swlist = list.OrderByDescending(p => p.UpdateTime).ToList();
      lic.Name = PickBestBet<string>(swlist, p => p.Name);
      lic.Scope = this.Scope ?? PickBestBet<string>(swlist, p => p.Scope);
      lic.ProfileManager = PickBestBet<string>(swlist, p => p.ProfileManager);
      lic.Info = new UserInfo();
      lic.Info.City = PickBestBet<string>(swlist, p => p.Info.City);
      lic.Info.Company = PickBestBet<string>(swlist, p => p.Info.Company);
      lic.Info.Country = PickBestBet<string>(swlist, p => p.Info.Country);
      lic.Info.Email = PickBestBet<string>(swlist, p => p.Info.Email);
      lic.Info.InferredCountry = PickBestBet<string>(swlist, p => p.Info.InferredCountry);
      lic.Info.JobTitle = PickBestBet<string>(swlist, p => p.Info.JobTitle);
      lic.Info.Mobile = PickBestBet<string>(swlist, p => p.Info.Mobile);
      lic.Info.Phone = PickBestBet<string>(swlist, p => p.Info.Phone);
      lic.Info.Picture = PickBestBet<string>(swlist, p => p.Info.Picture);
      lic.Info.State = PickBestBet<string>(swlist, p => p.Info.State);
      lic.Info.StreetAddress = PickBestBet<string>(swlist, p => p.Info.StreetAddress);
      lic.Info.Website = PickBestBet<string>(swlist, p => p.Info.Website);
      lic.Info.ZipCode = PickBestBet<string>(swlist, p => p.Info.ZipCode);


      // Payloads are passed newest first, so for a key present in several profiles the newest
      // value is kept unless a merging function combines them.
      lic.Payload = MergePayload(swlist.Select(p => ((dynamic)p).Payload).ToList<dynamic>());
      return lic;
    }

  }
}
