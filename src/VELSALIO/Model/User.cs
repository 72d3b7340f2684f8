/*
 * JSON model of an account with nested profile and wallets; ToJson serializes it under the
 * JsonProperty names.
 */
using Newtonsoft.Json;

namespace VELSALIO.Model
{
    public class User
    {
        [JsonProperty("uuid")]
        public string uuid;

        [JsonProperty("deviceUuids")]
        public string[] deviceUuids;

        [JsonProperty("username")]
        public string username;

        [JsonProperty("email")]
        public string email;

        [JsonProperty("authenticated")]
        public bool authenticated;

        [JsonProperty("profile")]
        public UserProfile profile;

        [JsonProperty("wallets")]
        public UserWallet[] wallets;

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Builds a placeholder user with no uuid and authenticated left false. Profile and wallets
        /// are null, so code that reads them must handle null.
        /// </summary>
        public static User Guest()
        {
            return new User
            {
                username = "Guest",
                email = string.Empty,
                profile = null,
                wallets = null,
            };
        }
    }
}
