// Stand-in for the game's web server: accounts, profiles, points, wallets, coupons and activities, kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Profile { public string uuid, nickname, emoji = "Guest", handed = "Right", difficulty = "Amateur", teePosition = "Front", distance, settings; }

class Account
{
    public string Uuid, Username, Password, Email;
    public bool Session;
    public int Credit, Point;
    public Profile Profile = new Profile();
    public List<string> Coupons = new List<string>();
}

class State
{
    public List<Account> Users = new List<Account>();
    public List<JObject> Activities = new List<JObject>();
}

class Accounts
{
    // Error codes shown by the client as "APIError.<code>": 600 missing field, 601 unknown user, 602 wrong password,
    // 603 username taken, 604 email taken, 605 previous session open, 606 unknown coupon, 607 coupon already used,
    // 608 not enough credits, 609 store not available, 610 no account with that e-mail.
    static readonly Dictionary<string, int> KnownCoupons = new Dictionary<string, int> { ["WELCOME100"] = 100 };
    readonly string file;
    readonly State s;

    public Accounts(string file)
    {
        this.file = file;
        s = File.Exists(file) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(file)) : new State();
    }

    public (int, JToken)? Handle(string m, string p, Dictionary<string, string> f)
    {
        lock (s)
        {
            var r = Route(m, p, f);
            if (r != null && m != "GET") File.WriteAllText(file, JsonConvert.SerializeObject(s, Formatting.Indented));
            return r;
        }
    }

    static (int, JToken) E(int status, string code) => (status, new JObject { ["code"] = code });
    static (int, JToken) Ok(int status = 200) => (status, new JObject());

    static JObject UserJson(Account u) => new JObject
    {
        ["uuid"] = u.Uuid, ["deviceUuids"] = new JArray(), ["username"] = u.Username, ["email"] = u.Email, ["authenticated"] = true,
        ["profile"] = JObject.FromObject(u.Profile),
        ["wallets"] = new JArray(
            new JObject { ["uuid"] = u.Uuid + "-credit", ["type"] = "Credit", ["balance"] = u.Credit },
            new JObject { ["uuid"] = u.Uuid + "-point", ["type"] = "Point", ["balance"] = u.Point })
    };

    static JObject Catalogue()
    {
        var o = new JObject();
        int[] credits = { 10, 30, 50, 100, 200 };
        for (int i = 0; i < 10; i++)
        {
            int c = credits[i % 5];
            string store = i < 5 ? "GooglePlay" : "AppleAppStore";
            o[i.ToString()] = new JObject
            {
                ["definitionId"] = $"credit_{c}_{(i < 5 ? "google" : "apple")}", ["credits"] = c, ["uuid"] = $"product-{store}-{c}",
                ["store"] = store, ["popular"] = c == 50, ["bestprice"] = c == 200
            };
        }
        return o;
    }

    (int, JToken)? Route(string m, string p, Dictionary<string, string> f)
    {
        string Field(string k) => f.TryGetValue(k, out var v) ? v : null;
        Account ByUuid(string k) => s.Users.Find(x => x.Uuid == Field(k));
        Account ByName() => s.Users.Find(x => x.Username == Field("username"));
        Account u;
        int n;
        switch (p)
        {
            case "auth/signin":
                if ((u = ByName()) == null) return E(401, "601");
                if (u.Password != Field("password")) return E(401, "602");
                if (u.Session) { u.Session = false; return E(409, "605"); }
                u.Session = true;
                return (200, new JObject { ["uuid"] = u.Uuid });
            case "auth/signout":
                if ((u = ByName()) == null) return E(404, "601");
                u.Session = false;
                return Ok();
            case "auth/resendToken":
            case "idInquiry":
            case "pwInquiry":
                if (string.IsNullOrEmpty(Field("email"))) return E(400, "600");
                return s.Users.Exists(x => x.Email == Field("email") && (string.IsNullOrEmpty(Field("username")) || x.Username == Field("username"))) ? Ok() : E(404, "610");
            case "usernameCheck":
                if (string.IsNullOrEmpty(Field("username"))) return E(400, "600");
                return ByName() != null ? E(406, "603") : Ok();
            case "emailCheck":
                if (string.IsNullOrEmpty(Field("email"))) return E(400, "600");
                return s.Users.Exists(x => x.Email == Field("email")) ? E(406, "604") : Ok();
            case "user" when m == "GET":
                return (u = ByUuid("uuid")) == null ? E(404, "601") : (200, UserJson(u));
            case "user" when m == "POST":
                if (string.IsNullOrEmpty(Field("username")) || string.IsNullOrEmpty(Field("password")) || string.IsNullOrEmpty(Field("email"))) return E(400, "600");
                if (ByName() != null) return E(406, "603");
                if (s.Users.Exists(x => x.Email == Field("email"))) return E(406, "604");
                u = new Account { Uuid = Guid.NewGuid().ToString(), Username = Field("username"), Password = Field("password"), Email = Field("email") };
                u.Profile.uuid = Guid.NewGuid().ToString();
                u.Profile.nickname = u.Username;
                s.Users.Add(u);
                return (201, new JObject { ["uuid"] = u.Uuid });
            case "user":
                if ((u = ByUuid("uuid")) == null) return E(404, "601");
                if (u.Password != Field("password")) return E(403, "602");
                if (Field("email") != null && s.Users.Exists(x => x != u && x.Email == Field("email"))) return E(406, "604");
                u.Password = Field("new_password") ?? u.Password;
                u.Email = Field("email") ?? u.Email;
                return Ok();
            case "user/retire":
                if ((u = ByName()) == null) return E(404, "601");
                if (u.Password != Field("password")) return E(401, "602");
                s.Users.Remove(u);
                return Ok();
            case "profile":
                if ((u = ByUuid("userUuid")) == null) return E(404, "601");
                var pr = u.Profile;
                pr.nickname = Field("nickname") ?? pr.nickname;
                pr.emoji = Field("emoji") ?? pr.emoji;
                pr.teePosition = Field("teePosition") ?? pr.teePosition;
                pr.difficulty = Field("difficulty") ?? pr.difficulty;
                pr.handed = Field("handed") ?? pr.handed;
                if (Field("distance") != null) pr.distance = Field("distance") == "" ? null : Field("distance");
                if (Field("settings") != null) pr.settings = Field("settings") == "" ? null : Field("settings");
                return Ok();
            case "activity":
                if ((u = ByUuid("uuid")) == null) return E(404, "601");
                if (string.IsNullOrEmpty(Field("content"))) return E(400, "600");
                JToken content;
                try { content = JToken.Parse(Field("content")); } catch { content = Field("content"); }
                s.Activities.Add(new JObject { ["uuid"] = u.Uuid, ["received"] = DateTime.UtcNow.ToString("o"), ["content"] = content });
                return Ok(201);
            case "point/earn":
                if ((u = ByUuid("userUuid")) == null) return E(404, "601");
                if (!int.TryParse(Field("amount"), out n)) return E(400, "600");
                u.Point += n;
                return Ok();
            case "point" when m == "GET":
                return (u = ByUuid("uuid")) == null ? E(404, "601") : (200, new JObject { ["balance"] = u.Point });
            case "point":
                if ((u = ByUuid("uuid")) == null) return E(404, "601");
                if (!int.TryParse(Field("number"), out n)) return E(400, "600");
                u.Point += n;
                return Ok();
            case "coupon/register":
                if ((u = ByUuid("userUuid")) == null) return E(404, "601");
                string code = (Field("couponSerialNumber") ?? "").Replace("-", "").Trim().ToUpperInvariant();
                if (!KnownCoupons.TryGetValue(code, out n)) return E(404, "606");
                if (u.Coupons.Contains(code)) return E(409, "607");
                u.Coupons.Add(code);
                u.Credit += n;
                return Ok();
            case "wallet":
                return (u = ByUuid("userUuid")) == null ? E(404, "601") : (200, new JObject { ["userCreditWallet"] = new JObject { ["balance"] = u.Credit } });
            case "credit/use":
                if ((u = ByUuid("userUuid")) == null) return E(404, "601");
                if (!int.TryParse(Field("amount"), out n) || n < 0) return E(400, "600");
                if (u.Credit < n) return E(402, "608");
                u.Credit -= n;
                return Ok();
            case "iap":
                return (200, Catalogue());
            case "purchase":
            case "receipt":
                return E(402, "609");
        }
        return null;
    }
}
