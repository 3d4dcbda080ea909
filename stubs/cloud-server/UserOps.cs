// Small working replacement for the program's cloud web API, for running and testing the program
// off-line. This file holds the user operations: registration, login, passwords and profile.
using System.Text.Json.Nodes;

namespace CloudServer
{
    static class UserOps
    {
        /// <summary>
        /// Profile keys UpdateUser stores, besides mail_addr and del_flg.
        /// </summary>
        private static readonly string[] ProfileKeys =
        {
            "company", "department", "country_kbn", "area_kbn", "user_name", "measurer_kbn", "admin_icon",
            "cloud_status", "upd_date", "industry_kbn"
        };

        /// <summary>
        /// New user by mail; the issued password goes to the outbox. Value = user_seq.
        /// </summary>
        public static Reply RegistUser(Store store, Request request)
        {
            var mail = request.Text("mail_addr").Trim();
            if (mail == "")
            {
                throw new ApiError("E00006");
            }
            if (store.FindUser(mail) != null)
            {
                throw new ApiError("E00002");
            }
            var user = new User { Seq = store.State.NextUser++, Mail = mail };
            user.Profile["cloud_enabled_flg"] = request.Text("cloud_enabled_flg");
            user.Profile["upd_date"] = store.Now();
            store.State.Users.Add(user);
            store.IssuePassword(user);
            return Reply.Ok(user.Seq.ToString());
        }

        /// <summary>
        /// Checks mail and password from the body. Value = user_seq.
        /// </summary>
        public static Reply CanLogin(Store store, Request request)
        {
            var user = store.FindUser(request.Text("mail_addr"));
            if (user == null || !Store.CheckPassword(user, request.Text("password")))
            {
                throw new ApiError("E00004");
            }
            return Reply.Ok(user.Seq.ToString());
        }

        public static Reply ReissuePassword(Store store, Request request)
        {
            var user = store.FindUser(request.Text("mail_addr")) ?? throw new ApiError("E00009");
            store.IssuePassword(user);
            return Reply.Ok();
        }

        public static Reply ChangePassword(Store store, Request request)
        {
            var password = request.Text("NewPassword");
            if (password == "")
            {
                throw new ApiError("E00006");
            }
            Store.SetPassword(request.Caller, password);
            return Reply.Ok();
        }

        /// <summary>
        /// Stores the profile; del_flg "1" withdraws the account (its group is dissolved, its
        /// memberships and invitations dropped, and the mail address may register again).
        /// </summary>
        public static Reply UpdateUser(Store store, Request request)
        {
            var user = request.Caller;
            var mail = request.Text("mail_addr").Trim();
            if (request.Rows.Count == 0 || mail == "")
            {
                throw new ApiError("E00006");
            }
            var other = store.FindUser(mail);
            if (other != null && other != user)
            {
                throw new ApiError("E00002");
            }
            user.Mail = mail;
            foreach (var key in ProfileKeys)
            {
                user.Profile[key] = request.Text(key);
            }
            if (user.Profile["upd_date"] == "")
            {
                user.Profile["upd_date"] = store.Now();
            }
            if (request.Text("del_flg") == "1")
            {
                user.Deleted = true;
                GroupOps.Withdraw(store, user);
            }
            return Reply.Ok();
        }

        public static Reply GetUserInfo(Store store, Request request)
        {
            var user = request.Caller;
            var row = new JsonObject { ["mail_addr"] = user.Mail };
            foreach (var key in new[] { "company", "department", "country_kbn", "area_kbn", "user_name", "measurer_kbn", "admin_icon", "upd_date" })
            {
                user.Profile.TryGetValue(key, out var value);
                row[key] = value ?? (key.EndsWith("_kbn") ? "0" : "");
            }
            row["del_flg"] = user.Deleted ? "True" : "False";
            row["industry_kbn"] = user.Profile.GetValueOrDefault("industry_kbn") ?? "0";
            return Reply.Ok(null, new JsonArray(row));
        }

        public static Reply CheckUserExists(Store store, Request request)
        {
            if (!int.TryParse(request.Text("user_seq"), out var seq) || store.FindUser(seq) == null)
            {
                throw new ApiError("E00001");
            }
            return Reply.Ok();
        }

        /// <summary>
        /// Value = the minimum app version (--min-app-version, default 0.0.0.0).
        /// </summary>
        public static Reply CheckAppVersion(Store store, Request request)
        {
            return Reply.Ok(store.MinAppVersion);
        }
    }
}
