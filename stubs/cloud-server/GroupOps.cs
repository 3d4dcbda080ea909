// Small working replacement for the program's cloud web API, for running and testing the program
// off-line. This file holds the groups: one admin, members who joined by invitation, and the
// pending invitations. A user is in at most one group.
using System.Text.Json.Nodes;

namespace CloudServer
{
    static class GroupOps
    {
        /// <summary>
        /// Create (the caller administers no group yet), rename / set each_read_flg (the caller
        /// administers one), or delete with del_flg "1".
        /// </summary>
        public static Reply RegistGroup(Store store, Request request)
        {
            var caller = request.Caller.Seq;
            var group = store.State.Groups.FirstOrDefault(g => g.Admin == caller);
            if (request.Text("del_flg") == "1")
            {
                Dissolve(store, group ?? throw new ApiError("E00005"));
                return Reply.Ok();
            }
            if (group == null)
            {
                if (GroupOf(store, caller) != null)
                {
                    throw new ApiError("E00005");
                }
                group = new Group { Seq = store.State.NextGroup++, Admin = caller, Created = store.Now() };
                store.State.Groups.Add(group);
                store.State.Invites.RemoveAll(i => i.User == caller);
            }
            group.Name = request.Text("group_name");
            group.EachRead = request.Text("each_read_flg") == "1";
            return Reply.Ok();
        }

        /// <summary>
        /// invite_seq "" invites the user with mail_addr (the invitation is mailed); an existing
        /// invite_seq cancels that invitation. Only the admin may do either.
        /// </summary>
        public static Reply InviteGroup(Store store, Request request)
        {
            var admin = request.Caller;
            var group = store.State.Groups.FirstOrDefault(g => g.Admin == admin.Seq) ?? throw new ApiError("E00005");
            var inviteSeq = request.Text("invite_seq");
            if (inviteSeq != "")
            {
                if (store.State.Invites.RemoveAll(i => i.Seq.ToString() == inviteSeq && i.Group == group.Seq) == 0)
                {
                    throw new ApiError("E00005");
                }
                return Reply.Ok();
            }
            var mail = request.Text("mail_addr").Trim();
            if (mail == "")
            {
                throw new ApiError("E00010");
            }
            var invitee = store.FindUser(mail) ?? throw new ApiError("E00009");
            if (invitee.Seq == admin.Seq || GroupOf(store, invitee.Seq) != null
                || store.State.Invites.Any(i => i.Group == group.Seq && i.User == invitee.Seq))
            {
                throw new ApiError("E00010");
            }
            store.State.Invites.Add(new Invite { Seq = store.State.NextInvite++, Group = group.Seq, User = invitee.Seq, Date = store.Now() });
            store.Mail(invitee.Mail, "invitation", Name(store, admin.Seq) + " <" + admin.Mail + "> invites you to the group \"" + group.Name + "\".");
            return Reply.Ok();
        }

        /// <summary>
        /// Answers one of the caller's invitations: join_flg "1" joins (other invitations are
        /// dropped), "0" declines.
        /// </summary>
        public static Reply GroupJoin(Store store, Request request)
        {
            var caller = request.Caller.Seq;
            var invite = store.State.Invites.FirstOrDefault(i => i.Seq.ToString() == request.Text("invite_seq") && i.User == caller)
                         ?? throw new ApiError("E00005");
            if (request.Text("join_flg") == "1")
            {
                if (GroupOf(store, caller) != null)
                {
                    throw new ApiError("E00005");
                }
                store.State.Members.Add(new Member { Group = invite.Group, User = caller, Joined = store.Now() });
                store.State.Invites.RemoveAll(i => i.User == caller);
            }
            else
            {
                store.State.Invites.Remove(invite);
            }
            return Reply.Ok();
        }

        /// <summary>
        /// Removes the member in user_seq: the member itself leaving, or the admin removing it.
        /// The admin cannot leave (it deletes the group instead).
        /// </summary>
        public static Reply UnsubscribeGroup(Store store, Request request)
        {
            var caller = request.Caller.Seq;
            var group = GroupOf(store, caller);
            int.TryParse(request.Text("user_seq"), out var target);
            var member = group == null ? null : store.State.Members.FirstOrDefault(m => m.Group == group.Seq && m.User == target);
            if (member == null || (caller != target && caller != group!.Admin))
            {
                throw new ApiError("E00005");
            }
            store.State.Members.Remove(member);
            return Reply.Ok();
        }

        /// <summary>
        /// Value = the group name ("" when in none); rows = the users whose data the caller syncs,
        /// the caller included.
        /// </summary>
        public static Reply GroupUserList(Store store, Request request)
        {
            var group = GroupOf(store, request.Caller.Seq);
            var result = new JsonArray();
            foreach (var seq in Visible(store, request.Caller))
            {
                result.Add(new JsonObject { ["authority_kbn"] = seq == group!.Admin ? "1" : "0", ["user_seq"] = seq.ToString(), ["user_name"] = Name(store, seq) });
            }
            return Reply.Ok(group?.Name ?? "", result);
        }

        /// <summary>
        /// The group status screen. In a group: the admin's own row (mail_addr "" for the admin
        /// itself), then one row per member, and for the admin one per pending invitation. Not in
        /// a group: one row per invitation to the caller. Otherwise no rows.
        /// </summary>
        public static Reply InviteList(Store store, Request request)
        {
            var user = request.Caller;
            var group = GroupOf(store, user.Seq);
            var result = new JsonArray();
            if (group != null)
            {
                var admin = UserOf(store, group.Admin);
                result.Add(StatusRow(store, group, "", admin, group.Admin == user.Seq ? "" : admin.Mail, group.Created, "1"));
                foreach (var member in store.State.Members.Where(m => m.Group == group.Seq))
                {
                    var joined = UserOf(store, member.User);
                    result.Add(StatusRow(store, group, "", joined, joined.Mail, member.Joined, "1"));
                }
                foreach (var invite in store.State.Invites.Where(i => i.Group == group.Seq && group.Admin == user.Seq))
                {
                    var invitee = UserOf(store, invite.User);
                    result.Add(StatusRow(store, group, invite.Seq.ToString(), invitee, invitee.Mail, invite.Date, ""));
                }
            }
            else
            {
                foreach (var invite in store.State.Invites.Where(i => i.User == user.Seq))
                {
                    var invited = store.State.Groups.First(g => g.Seq == invite.Group);
                    result.Add(StatusRow(store, invited, invite.Seq.ToString(), user, user.Mail, invite.Date, ""));
                }
            }
            return Reply.Ok(null, result);
        }

        /// <summary>
        /// The users in the caller's group user list: the admin, then the members (only the
        /// caller among them when each_read_flg is off and the caller is not the admin).
        /// </summary>
        public static List<int> Visible(Store store, User user)
        {
            var group = GroupOf(store, user.Seq);
            var seqs = new List<int>();
            if (group != null)
            {
                seqs.Add(group.Admin);
                seqs.AddRange(store.State.Members
                    .Where(m => m.Group == group.Seq && (group.EachRead || group.Admin == user.Seq || m.User == user.Seq))
                    .Select(m => m.User));
            }
            return seqs;
        }

        /// <summary>
        /// Account withdrawal: the user's group is dissolved, memberships and invitations drop.
        /// </summary>
        public static void Withdraw(Store store, User user)
        {
            var group = store.State.Groups.FirstOrDefault(g => g.Admin == user.Seq);
            if (group != null)
            {
                Dissolve(store, group);
            }
            store.State.Members.RemoveAll(m => m.User == user.Seq);
            store.State.Invites.RemoveAll(i => i.User == user.Seq);
        }

        private static void Dissolve(Store store, Group group)
        {
            store.State.Members.RemoveAll(m => m.Group == group.Seq);
            store.State.Invites.RemoveAll(i => i.Group == group.Seq);
            store.State.Groups.Remove(group);
        }

        /// <summary>
        /// The group the user administers or has joined, or null.
        /// </summary>
        private static Group? GroupOf(Store store, int user)
        {
            var seq = store.State.Groups.FirstOrDefault(g => g.Admin == user)?.Seq
                      ?? store.State.Members.FirstOrDefault(m => m.User == user)?.Group;
            return store.State.Groups.FirstOrDefault(g => g.Seq == seq);
        }

        private static User UserOf(Store store, int seq) => store.State.Users.First(u => u.Seq == seq);

        private static string Name(Store store, int seq) => UserOf(store, seq).Profile.GetValueOrDefault("user_name") ?? "";

        private static JsonObject StatusRow(Store store, Group group, string inviteSeq, User invitee, string mail, string date, string join)
        {
            var admin = UserOf(store, group.Admin);
            return new JsonObject
            {
                ["invite_seq"] = inviteSeq,
                ["group_seq"] = group.Seq.ToString(),
                ["group_name"] = group.Name,
                ["user_seq"] = admin.Seq.ToString(),
                ["user_name"] = Name(store, admin.Seq),
                ["admin_mail_addr"] = admin.Mail,
                ["invitees_seq"] = invitee.Seq.ToString(),
                ["invitees_name"] = Name(store, invitee.Seq),
                ["mail_addr"] = mail,
                ["invite_date"] = date,
                ["join_flg"] = join,
                ["each_read_flg"] = group.EachRead ? "True" : "False"
            };
        }
    }
}
