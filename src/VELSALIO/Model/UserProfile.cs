/*
 * Holds a user's game preferences as strings under their JSON names, and converts handedness,
 * difficulty and tee position between those strings and integer indexes. The converters take their
 * input as a parameter rather than reading the fields. Each falls back to a fixed value for
 * unrecognized input, so a string-to-int-to-string round trip turns anything unknown into that
 * fallback.
 */
using Newtonsoft.Json;
using System;

namespace VELSALIO.Model
{
    [Serializable]
    public class UserProfile
    {
        [JsonProperty("uuid")]
        public string uuid;

        [JsonProperty("nickname")]
        public string nickname;

        [JsonProperty("emoji")]
        public string emoji;

        [JsonProperty("handed")]
        public string handed;

        [JsonProperty("difficulty")]
        public string difficulty;

        [JsonProperty("teePosition")]
        public string teePosition;

        [JsonProperty("distance")]
        public string distance;

        [JsonProperty("settings")]
        public string settings;

        /// <summary>
        /// Guest defaults. Settings is never assigned here and stays null, and distance starts as
        /// an empty string.
        /// </summary>
        public UserProfile()
        {
            uuid = string.Empty;
            nickname = "Guest";
            emoji = "Guest";
            handed = "Right";
            difficulty = "Amateur";
            teePosition = "Front";
            distance = string.Empty;
        }

        /// <summary>
        /// Anything other than "Left", including null, maps to 0, the same as "Right".
        /// </summary>
        public int HandedToInt(string handed)
        {
			switch (handed) {
				case "Right":
				default:
					return 0;
				case "Left":
					return 1;
			}
        }

        public string HandedToString(int handed)
        {
			switch (handed) {
				case 0:
				default:
					return "Right";
				case 1:
					return "Left";
			}
        }

        /// <summary>
        /// Unrecognized levels map to 2, so LevelToString(LevelToInt("Expert")) gives
        /// "Professional".
        /// </summary>
        public int LevelToInt(string difficulty)
        {
            switch (difficulty)
            {
                case "Rookie":
                    return 0;
                case "Amateur":
                    return 1;
                default:
                case "Professional":
                    return 2;
            }
        }

        public string LevelToString(int level)
        {
			switch (level) {
				case 0:
					return "Rookie";
				case 1:
					return "Amateur";
				default:
				case 2:
					return "Professional";
			}
        }

        /// <summary>
        /// The order is Senior 0, Lady 1, Front 2, Back 3. Unknown input maps to 3, and TeeToString
        /// turns any int outside 0 to 2 into "Back".
        /// </summary>
        public int TeeToInt(string teePosition)
        {
            switch (teePosition)
            {
                case "Senior" :
                    return 0;
                case "Lady":
                    return 1;
                case "Front":
                    return 2;
                default:
                case "Back":
                    return 3;
            }
        }

        public string TeeToString(int tee)
        {
            switch (tee)
            {
                case 0:
                    return "Senior";
                case 1:
                    return "Lady";
                case 2:
                    return "Front";
                default:
                case 3:
                    return "Back";
            }
        }
    }
}
