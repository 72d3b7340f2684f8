/*
 * JSON model of one wallet in a User, with its type and integer balance.
 */
using Newtonsoft.Json;
using System;

namespace VELSALIO.Model
{
    [Serializable]
    public class UserWallet
    {
        [JsonProperty("uuid")]
        public string uuid;

        [JsonProperty("type")]
        public string type;

        [JsonProperty("balance")]
        public int balance;
    }
}
