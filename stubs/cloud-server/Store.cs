// Small working replacement for the program's cloud web API, for running and testing the program
// off-line. This file holds the server state, the reply envelope and the helpers the operations
// share.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer
{
    /// <summary>
    /// A failure reply with one of the client's error codes (E00001 and so on).
    /// </summary>
    class ApiError : Exception
    {
        public string Code { get; }

        public ApiError(string code) : base(code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// One request: the APINo, the body rows and, for authenticated calls, the caller.
    /// </summary>
    class Request
    {
        public string ApiNo { get; }
        public List<JsonObject> Rows { get; }
        public User Caller { get; set; } = null!;

        public Request(string apiNo, List<JsonObject> rows)
        {
            ApiNo = apiNo;
            Rows = rows;
        }

        /// <summary>
        /// The first body row, or an empty one.
        /// </summary>
        public JsonObject Row => Rows.Count > 0 ? Rows[0] : new JsonObject();

        /// <summary>
        /// A key of the first row as text ("" when absent or null).
        /// </summary>
        public string Text(string key) => Store.Text(Row, key) ?? "";
    }

    /// <summary>
    /// The reply envelope: exactly Status, Value and ErrCode, plus Result when there are rows.
    /// </summary>
    class Reply
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public string Status = "1";
        public string? Value;
        public string? ErrCode;
        public JsonArray? Result;

        public static Reply Ok(string? value = null, JsonArray? result = null) => new Reply { Value = value, Result = result };
        public static Reply Fail(string code) => new Reply { Status = "0", ErrCode = code };
        public static Reply Error() => new Reply { Status = "-1" };

        public string ToJson()
        {
            var envelope = new JsonObject { ["Status"] = Status, ["Value"] = Value, ["ErrCode"] = ErrCode };
            if (Result != null)
            {
                envelope["Result"] = Result;
            }
            return envelope.ToJsonString(Options);
        }
    }

    class User
    {
        public int Seq;
        public string Mail = "";
        public string Salt = "";
        public string Hash = "";
        public bool Deleted;
        /// <summary>
        /// Profile fields as UpdateUser sent them (company, user_name, upd_date, ...).
        /// </summary>
        public Dictionary<string, string?> Profile = new Dictionary<string, string?>();
    }

    /// <summary>
    /// One record table: rows kept as sent, each with its id, owner user_seq and upd_date.
    /// </summary>
    class Table
    {
        public int Next = 1;
        public List<Dictionary<string, string?>> Rows = new List<Dictionary<string, string?>>();
    }

    class Group
    {
        public int Seq;
        public string Name = "";
        public int Admin;
        public bool EachRead;
        public string Created = "";
    }

    class Member
    {
        public int Group;
        public int User;
        public string Joined = "";
    }

    class Invite
    {
        public int Seq;
        public int Group;
        public int User;
        public string Date = "";
    }

    /// <summary>
    /// Everything that is written to state.json.
    /// </summary>
    class State
    {
        public int NextUser = 1;
        public int NextGroup = 1;
        public int NextInvite = 1;
        public string LastStamp = "";
        public List<User> Users = new List<User>();
        public Dictionary<string, Table> Tables = new Dictionary<string, Table>();
        public Dictionary<string, Dictionary<string, string?>> Devices = new Dictionary<string, Dictionary<string, string?>>();
        public List<Group> Groups = new List<Group>();
        public List<Member> Members = new List<Member>();
        public List<Invite> Invites = new List<Invite>();
    }

    /// <summary>
    /// The whole server state under one lock (the caller locks this object), with the seed data,
    /// the outbox and the snapshot file.
    /// </summary>
    class Store
    {
        private static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly string? mFolder;

        public State State { get; }
        public JsonArray Industries { get; }
        public JsonArray Notices { get; }
        public string MinAppVersion { get; }

        public Store(string? folder, string minAppVersion)
        {
            mFolder = folder;
            MinAppVersion = minAppVersion;
            State = new State();
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, "state.json");
                if (File.Exists(path))
                {
                    State = JsonSerializer.Deserialize<State>(File.ReadAllText(path), FileOptions)!;
                }
            }
            Industries = Seed("industries.json");
            Notices = Seed("notices.json");
        }

        /// <summary>
        /// A seed file from the data folder, else the one shipped in seed/ beside the program.
        /// </summary>
        private JsonArray Seed(string name)
        {
            var path = mFolder != null ? Path.Combine(mFolder, name) : null;
            if (path == null || !File.Exists(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "seed", name);
            }
            return File.Exists(path) ? (JsonArray)JsonNode.Parse(File.ReadAllText(path))! : new JsonArray();
        }

        /// <summary>
        /// Writes the state to state.json through a temporary file (nothing in memory mode).
        /// </summary>
        public void Save()
        {
            if (mFolder == null)
            {
                return;
            }
            var path = Path.Combine(mFolder, "state.json");
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(State, FileOptions));
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>
        /// Sends mail: one JSON line appended to outbox.log (not in memory mode) and echoed to the
        /// console as "outbox {...}".
        /// </summary>
        public void Mail(string to, string kind, string text)
        {
            var line = new JsonObject { ["to"] = to, ["kind"] = kind, ["text"] = text, ["date"] = Now() }.ToJsonString(FileOptions);
            if (mFolder != null)
            {
                File.AppendAllText(Path.Combine(mFolder, "outbox.log"), line + Environment.NewLine);
            }
            Console.WriteLine("outbox " + line);
        }

        /// <summary>
        /// UTC now as yyyy-MM-dd HH:mm:ss.fff, strictly later than any stamp given before.
        /// </summary>
        public string Now()
        {
            var time = DateTime.UtcNow;
            var last = DateTime.TryParseExact(State.LastStamp, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : DateTime.MinValue;
            if (time <= last)
            {
                time = last.AddMilliseconds(1);
            }
            State.LastStamp = time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return State.LastStamp;
        }

        public Table Table(string name)
        {
            if (!State.Tables.TryGetValue(name, out var table))
            {
                table = new Table();
                State.Tables[name] = table;
            }
            return table;
        }

        public User? FindUser(int seq) => State.Users.FirstOrDefault(u => u.Seq == seq && !u.Deleted);

        public User? FindUser(string mail) => State.Users.FirstOrDefault(u => !u.Deleted && string.Equals(u.Mail, mail.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The caller named by the UserSeq and Password headers: E00001 for no such live user,
        /// E00003 for a wrong password.
        /// </summary>
        public User Authenticate(string userSeq, string password)
        {
            var user = int.TryParse(userSeq, out var seq) ? FindUser(seq) : null;
            if (user == null)
            {
                throw new ApiError("E00001");
            }
            if (!CheckPassword(user, password))
            {
                throw new ApiError("E00003");
            }
            return user;
        }

        public static void SetPassword(User user, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            user.Salt = Convert.ToBase64String(salt);
            user.Hash = Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32));
        }

        public static bool CheckPassword(User user, string password)
        {
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(user.Salt), 10000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(user.Hash));
        }

        /// <summary>
        /// A new random password for the user, mailed to the user's address.
        /// </summary>
        public void IssuePassword(User user)
        {
            const string letters = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var password = RandomNumberGenerator.GetString(letters, 8);
            SetPassword(user, password);
            Mail(user.Mail, "password", password);
        }

        /// <summary>
        /// A row value as text: strings as they are, numbers and booleans as their JSON text,
        /// nested arrays or objects as JSON, null as null.
        /// </summary>
        public static string? Text(JsonObject row, string key)
        {
            var node = row[key];
            if (node is JsonValue value && value.TryGetValue<string>(out var text))
            {
                return text;
            }
            return node?.ToJsonString();
        }

        /// <summary>
        /// Output form of a record: exactly the given keys, flags as "True"/"False", empty photo
        /// data as null (the client decodes any non-null photo value).
        /// </summary>
        public static JsonObject Project(IDictionary<string, string?> record, IEnumerable<string> keys)
        {
            var row = new JsonObject();
            foreach (var key in keys)
            {
                record.TryGetValue(key, out var value);
                if (key is "del_flg" or "send_flg" or "delete_flg" or "admin_flg" or "each_read_flg")
                {
                    value = value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ? "True" : "False";
                }
                else if (key.StartsWith("photo") && key.EndsWith("_value") && value == "")
                {
                    value = null;
                }
                row[key] = value;
            }
            return row;
        }

        /// <summary>
        /// The since-date rule of the *List calls: upd_date strictly later (ordinal) than the
        /// given date; empty or 2000-01-01 00:00:00.000 means everything.
        /// </summary>
        public static bool After(string? updateDate, string since)
        {
            return since == "" || since == "2000-01-01 00:00:00.000" || string.CompareOrdinal(updateDate ?? "", since) > 0;
        }
    }
}
