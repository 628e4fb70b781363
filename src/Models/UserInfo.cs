/*
 * The personal and contact details of a visitor profile.
 */
namespace EvneBex.Episerver.ProfileStoreSDK.Models
{
    /// <summary>
    /// Each property is a plain string merged on its own: the newest profile's value wins when set,
    /// and a null lets an older profile's value through, as the tests show for City and Email.
    /// </summary>
    public class UserInfo
    {
        public string City { get; set; }
        public string Company { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string InferredCountry { get; set; }
        public string JobTitle { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
        public string Picture { get; set; }
        public string State { get; set; }
        public string StreetAddress { get; set; }
        public string Website { get; set; }
        public string ZipCode { get; set; }
    }
}
