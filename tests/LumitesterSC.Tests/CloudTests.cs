/*
 * Runs the program's account, group, notice and sync jobs end to end against the cloud server that
 * CloudServerProcess started, each test waiting on the events the controllers and managers raise.
 * Each asynchronous call is paired with a TaskCompletionSource from Expect, whose handler is
 * attached before the call starts and whose task is awaited with the shared WAIT, so a missing
 * event fails as a timeout instead of hanging. Register, LogIn, Group, GroupStatus and FormGroup
 * build the states the tests need, and mails the server sends are read back through
 * CloudServerProcess.TakeMail, keyed by the unique addresses NewMail makes. The login user in
 * AppPreferences, the current Database user and the single ApiManager are shared by all tests,
 * which is why LogIn clears them before each login. Being in the Program collection keeps these
 * tests from running in parallel with the others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// The account and cloud-sync jobs, through the program's controllers and managers, against the
    /// cloud replacement in stubs/cloud-server (CloudServerProcess). Every test makes its own users.
    /// Where a job passes through a class or method that names a WPF type, the test starts at the
    /// next call the program makes from there.
    /// </summary>
    [Collection("Program")]
    public class CloudTests
    {
        /// <summary>
        /// Upper bound for every awaited event: WaitAsync throws TimeoutException once it passes,
        /// which fails the test.
        /// </summary>
        private static readonly TimeSpan WAIT = TimeSpan.FromSeconds(30);

        /// <summary>
        /// xUnit builds a new instance for each test, so this check runs before every test.
        /// </summary>
        public CloudTests()
        {
            // When the server did not start, each test fails here with the recorded reason as its
            // message, instead of timing out on calls to an address that was never set.
            Assert.True(CloudServerProcess.StartError == null, CloudServerProcess.StartError);
        }

        // The industry list for the form, registration, then the mailed password certified.
        [Fact]
        public async Task RegisteredUserIsCertifiedWithTheIssuedPassword()
        {
            var controller = new UserInformationController();
            var industries = Expect<(bool ok, string message, List<Industry> list)>();
            // The handler is attached before GetIndusrtyList sends the request, so even a reply
            // raised at once reaches the task. TrySetResult ignores any later call.
            controller.OnGetIndustryFinished += (ok, message, list) => industries.TrySetResult((ok, message, list));
            controller.GetIndusrtyList();
            var industry = await industries.Task.WaitAsync(WAIT);
            Assert.True(industry.ok, industry.message);
            // The list must hold the industry that NewProfile uses (IndustryKbn 2), with a
            // non-empty name.
            Assert.Contains(industry.list, i => i.IndustryKbn == 2 && i.IndustryType != "");

            UserInformation user = await Register("owner");

            // The saved login user is the seq the server assigned at registration.
            Assert.Equal(user.UserSeq, AppPreferences.GetLoginUserSeq());
            UserInformation local = controller.GetLoginUserInformation();
            // The local record must hold the mailed password that certification used, and not only
            // the address.
            Assert.Equal((user.MailAddress, user.Password), (local.MailAddress, local.Password));
            UserInformation server = await ServerProfile(user);
            // The server's copy keeps the company and industry from NewProfile and the user id
            // passed to Register.
            Assert.Equal(("Kitchen Ltd", "owner", 2), (server.Company, server.UserID, server.IndustryKbn));
        }

        // On a PC without the user's data the login fetches the profile; a wrong password
        // is refused and nobody stays logged in.
        [Fact]
        public async Task LoginFetchesTheProfileAndAWrongPasswordIsRefused()
        {
            // This user exists only on the server, so the successful login below must fetch the
            // profile.
            UserInformation user = await RegisterElsewhere("travel");

            // Appending "x" makes the password wrong for certain. The login reports failure with
            // the WD_ERR_01 resource text and false as its third value.
            Assert.Equal((false, Common.GetResource("WD_ERR_01"), false), await LogIn(user.MailAddress, user.Password + "x"));
            // LogIn saved NO_USER before the attempt, so any other value here could only have come
            // from the refused login.
            Assert.Equal(Common.NO_USER, AppPreferences.GetLoginUserSeq());

            // The right password succeeds with an empty message and true as the third value.
            Assert.Equal((true, "", true), await LogIn(user.MailAddress, user.Password));
            Assert.Equal(user.UserSeq, AppPreferences.GetLoginUserSeq());
            UserInformation local = new UserInformationController().GetLoginUserInformation();
            // The fetched profile is now stored locally, together with the password used to log
            // in.
            Assert.Equal(("travel", "Kitchen Ltd", user.Password), (local.UserID, local.Company, local.Password));
            // Exactly one account row exists for this address after the fetch.
            Assert.Single(new AccountController().GetAccount(SearchCondition.Equal("mail_addr", user.MailAddress)));
        }

        // A reissued password replaces the old one, then the user changes it
        // (SettingController, a WPF window, hands both to UserInformationDatabaseManager).
        [Fact]
        public async Task ReissuedPasswordLogsInAndCanBeChanged()
        {
            UserInformation user = await Register("forgetful");
            // The reissue runs from a logged-out state, as it would for a user who forgot the
            // password.
            LogOut();

            var manager = new UserInformationDatabaseManager();
            // Outcome attaches to OnResponseReceived before ReissuePassword runs. Success comes
            // back as (true, "").
            Assert.Equal((true, ""), await Outcome(h => manager.OnResponseReceived += h, () => manager.ReissuePassword(user.MailAddress)));
            // Register already took the registration mail and TakeMail marks each mail it returns,
            // so this call gets the newly issued password.
            string issued = CloudServerProcess.TakeMail(user.MailAddress, "password");
            // After the reissue, the local record for this address holds an empty password.
            Assert.Equal("", manager.GetUserInformation(SearchCondition.Equal("mail_addr", user.MailAddress)).Password);
            // The registration password no longer logs in.
            Assert.False((await LogIn(user.MailAddress, user.Password)).ok);
            Assert.True((await LogIn(user.MailAddress, issued)).ok);
            UserInformation login = manager.GetLoginUserInformation();
            // The login stores the issued password as the logged-in user's password.
            Assert.Equal(issued, login.Password);

            // ChangePassword receives the login record as it stands now (with the issued password)
            // and the new password.
            Assert.Equal((true, ""), await Outcome(h => manager.OnResponseReceived += h, () => manager.ChangePassword(login, "chosen-1")));
            Assert.Equal("chosen-1", manager.GetLoginUserInformation().Password);
            // Once the password is changed, the issued one is refused as well, leaving only
            // "chosen-1".
            Assert.False((await LogIn(user.MailAddress, issued)).ok);
            Assert.True((await LogIn(user.MailAddress, "chosen-1")).ok);
        }

        // The edited profile is sent, then kept locally (SettingController's two steps).
        [Fact]
        public async Task EditedProfileReachesTheServer()
        {
            UserInformation user = await Register("before");
            var manager = new UserInformationDatabaseManager();
            // Edits the local copy of the logged-in profile, changing three fields at once through
            // a tuple assignment.
            UserInformation edit = manager.GetLoginUserInformation();
            (edit.UserID, edit.Department, edit.IndustryKbn) = ("after", "Quality", 5);

            // UpdateUser only sends the profile. Its OnUpdateUserFinished event reports the
            // server's answer.
            Assert.Equal((true, ""), await Outcome(h => manager.OnUpdateUserFinished += h, () => manager.UpdateUser(edit)));
            // The local save is a separate call that returns true once the record is stored.
            Assert.True(manager.SaveUserInformation(edit));

            UserInformation server = await ServerProfile(user);
            // The server's copy shows all three edits.
            Assert.Equal(("after", "Quality", 5), (server.UserID, server.Department, server.IndustryKbn));
            Assert.Equal("after", manager.GetLoginUserInformation().UserID);
        }

        // The login sync brings down the user's and a group member's points and
        // results; the sync button then sends up local results, measurers, tags and test courses.
        // Points reach the server from the users' other devices: the program's point upload
        // (Icons.GetPointIconPhotoString) needs WPF.
        [Fact]
        public async Task SyncDownloadsTheMembersChangesAndUploadsLocalData()
        {
            // FormGroup ends with the member logged in, so the steps up to the admin's login act
            // as the member.
            var (admin, member) = await FormGroup();
            // Each user's point goes to the server through the API directly, and the returned ids
            // are server ids.
            int memberPointId = await PostPoint(member, "Line 2", "Conveyor");
            int pointId = await PostPoint(admin, "Kitchen", "Sink");
            // The member's result carries the server id of the member's point. The point object is
            // built here, not read from the local database.
            AddResult(member, new MeasurementPoint { Set = "Line 2", Point = "Conveyor", ServerID = memberPointId }, 1234);
            // The member's sync sends this result up, where the admin's login sync can find it.
            Assert.Equal((true, ""), await Sync(s => new MeasurementDataController { Delegate = s }.SynchronizeDBRequest()));

            await LogIn(admin.MailAddress, admin.Password);
            // The login sync run as the admin must bring down the group member's data as well as
            // the admin's own.
            Assert.Equal((true, ""), await Sync(s => new UserInformationController { Delegate = s }.SynchronizeLogin()));
            var points = new MeasurementPointController();
            // Exactly one point is stored locally for the member: the one posted as the member,
            // with the same set, name and server id.
            MeasurementPoint memberPoint = points.GetMeasurementPointListAll(member.UserSeq).Single();
            Assert.Equal(("Line 2", "Conveyor", memberPointId), (memberPoint.Set, memberPoint.Point, memberPoint.ServerID));
            MeasurementData memberResult = Results(member.UserSeq).Single();
            // The downloaded result keeps its value and the point's server id, and its PointRowID
            // is linked to the local row of the downloaded point.
            Assert.Equal((1234f, memberPointId, memberPoint.RowID), (memberResult.Value, memberResult.PointID, memberResult.PointRowID));

            MeasurementPoint point = points.GetMeasurementPointListAll(admin.UserSeq).Single();
            // The admin's own posted point also came down, with its server id.
            Assert.Equal(pointId, point.ServerID);
            // The rows added from here on are local-only and wait for the sync button's upload.
            AddResult(admin, point, 321);
            var measurers = new MeasurerController();
            // The new measurer is appended to the list GetMeasurer returns, and the whole list is
            // passed to SaveMeasurer.
            List<Measurer> team = measurers.GetMeasurer();
            team.Add(new Measurer { UserSeq = admin.UserSeq, MeasurerName = "Bob", MeasurerIcon = "ic_cook.png" });
            Assert.True(measurers.SaveMeasurer(team));
            Assert.True(new TagController().SaveTagList(new List<Tag> { new Tag { UserSeq = admin.UserSeq, TagName = "#morning" } }));
            // The course holds one point, referenced both by the downloaded point and by its
            // server id, with SendFlag and AdminFlag set to 1.
            var course = new TestCourse
            {
                Name = "Morning round", DisplayName = "MORNING", UserSeqNo = admin.UserSeq, SendFlag = 1, AdminFlag = 1, MeasurerSeqNo = admin.UserSeq,
                MeasurementPointList = new List<TestCoursePoint> { new TestCoursePoint { Point = point, PointSeqNo = point.ServerID } }
            };
            // updateTestCourseList returns an empty string on success.
            Assert.Equal("", new TestCourseController().updateTestCourseList(new List<TestCourse> { course }));
            // This sync run sends the result, the measurer, the tag and the course up.
            Assert.Equal((true, ""), await Sync(s => new MeasurementDataController { Delegate = s }.SynchronizeDBRequest()));

            // Each uploaded row has received a positive server id from the sync.
            Assert.True(Results(admin.UserSeq).Single().ServerID > 0);
            Assert.True(measurers.GetMeasurerAll().Single(m => m.MeasurerName == "Bob").ServerID > 0);
            Assert.True(new TagController().GetTagAllList().Single().ServerID > 0);
            TestCourse uploaded = new TestCourseController().GetTestCourseListAll().Single();
            Assert.True(uploaded.TestCourseSeqNo > 0);
            // After the upload, the course's point still refers to the admin's point by its server
            // id.
            Assert.Equal(pointId, uploaded.MeasurementPointList.Single().PointSeqNo);
        }

        // Create a group, invite a user, who accepts, is listed, and leaves.
        [Fact]
        public async Task InvitedUserJoinsIsListedAndLeaves()
        {
            // The member registers first. The admin registers last and so stays logged in for the
            // group steps.
            UserInformation member = await Register("cook");
            UserInformation admin = await Register("chef");
            // The group is created for the logged-in admin, as the ADMIN status checked below
            // shows.
            Assert.Equal((true, ""), await Group(c => c.CreateGroup("Kitchen team")));
            Assert.Equal((true, ""), await Group(c => c.InviteUserToGroup(member.MailAddress)));
            // The invitation mail to the member names the group.
            Assert.Contains("Kitchen team", CloudServerProcess.TakeMail(member.MailAddress, "invitation"));
            var (adminView, adminRows) = await GroupStatus();
            Assert.Equal(GroupSettingController.USER_GROUP_STATUS.ADMIN, adminView);
            // The admin's view lists two rows in order: the admin with JoinFlag "1", and the
            // invited member with an empty JoinFlag because the member has not joined yet.
            Assert.Equal(new[] { (admin.UserSeq, "1"), (member.UserSeq, "") }, adminRows.Select(r => (r.MemberUserSeq, r.JoinFlag)));
            // The group name is also stored in the admin's local profile.
            Assert.Equal("Kitchen team", new UserInformationController().GetLoginUserInformation().GroupName);

            await LogIn(member.MailAddress, member.Password);
            // As the member, the status is NOT_JOIN_WITH_INVITATION, and the single row is the
            // invitation to accept.
            var (invited, invitation) = await GroupStatus();
            Assert.Equal(GroupSettingController.USER_GROUP_STATUS.NOT_JOIN_WITH_INVITATION, invited);
            // Passing true to JoinGroup accepts the invitation.
            Assert.Equal((true, ""), await Group(c => c.JoinGroup(invitation.Single(), true)));
            Assert.Equal(GroupSettingController.USER_GROUP_STATUS.MEMBER, (await GroupStatus()).status);

            var manager = new GroupUserDatabaseManager();
            var listed = Expect<(bool ok, string code, List<GroupUser> users)>();
            // The list comes back through GroupUserDatabaseManager's own event, with a code string
            // used as the failure message.
            manager.OnGetGroupUserListFinished += (ok, code, users) => listed.TrySetResult((ok, code, users));
            manager.GetGroupUserList();
            var list = await listed.Task.WaitAsync(WAIT);
            Assert.True(list.ok, list.code);
            // Sorted by AuthorityKbn, the member has 0 and the admin 1, and each user name is the
            // user id given to Register.
            Assert.Equal(new[] { (member.UserSeq, 0, "cook"), (admin.UserSeq, 1, "chef") },
                list.users.Select(u => (u.UserSeq, u.AuthorityKbn, u.UserName)).OrderBy(u => u.AuthorityKbn));

            // The member, still logged in, leaves by passing the member's own seq.
            Assert.Equal((true, ""), await Group(c => c.UnsubscribeGroup(member.UserSeq)));
            // After leaving, no invitation is left, so the status is NOT_JOIN_WITHOUT_INVITATION.
            Assert.Equal(GroupSettingController.USER_GROUP_STATUS.NOT_JOIN_WITHOUT_INVITATION, (await GroupStatus()).status);
        }

        // Notices come with the notice sync; reading one takes it off the new count.
        [Fact]
        public async Task NoticesArriveAndAreMarkedRead()
        {
            // A user must be logged in before the notice sync runs.
            await Register("reader");
            var controller = new NoticeController();
            // The controller is kept in a variable because it is used both to run the sync and to
            // read the notices afterward.
            Assert.Equal((true, ""), await Sync(s => { controller.Delegate = s; controller.SynchronizeDBRequest(); }));

            // The notices from the server must include one titled "Off-line server" in the list
            // GetDisplayNotice(false) returns.
            Notice notice = controller.GetDisplayNotice(false).Single(n => n.Title == "Off-line server");
            // The notice's language code arrives as 2.
            Assert.Equal(2, notice.LangKbn);
            int unread = controller.GetNewNoticeCount();
            Assert.True(controller.MarkReadFlag(notice));
            // Marking the notice read lowers the new count by exactly one, which shows it had been
            // counted as unread.
            Assert.Equal(unread - 1, controller.GetNewNoticeCount());
        }

        // The server's minimum version (0.0.0.0 here) lets the login go on. The comparison
        // in UserInformationDatabaseManager.CheckAppVersion reads typeof(App), a WPF type, so this
        // starts at the API call it makes and compares the same way.
        [Fact]
        public async Task AppVersionCheckPassesAgainstTheServersMinimum()
        {
            UserInformation user = await Register("version");
            var api = ApiManager.SharedManager();
            var answered = Expect<(int status, string version)>();
            // Only the status and the version are kept, and the code argument is ignored.
            api.OnCheckAppVersion += (status, code, version) => answered.TrySetResult((status, version));
            api.CheckAppVersionApi(user.UserSeq, user.Password);
            var answer = await answered.Task.WaitAsync(WAIT);

            // The status is compared with the SUCCESS value of the same ApiManager instance.
            Assert.Equal(api.SUCCESS, answer.status);
            // The program's version is the file version of the assembly that holds ApiManager,
            // read from its file on disk.
            var app = new Version(FileVersionInfo.GetVersionInfo(typeof(ApiManager).Assembly.Location).FileVersion);
            Assert.True(app.CompareTo(new Version(answer.version)) >= 0);
        }

        // Cloud enablement as CloudEnablementPage runs it (register, certify, re-key the local
        // data, send the profile, complete), after the guest set-up of
        // LoginPage.CreateUserInformation: logged in with the new account, the guest's data goes
        // up, its plan among it. The guest's measurement point is marked as sent: its upload
        // needs WPF (see the sync test).
        [Fact]
        public async Task GuestDataBecomesTheNewCloudAccountsData()
        {
            var controller = new UserInformationController();
            // A guest profile with seq 0 and an empty address. Its UpdateDate uses the format with
            // milliseconds.
            var guest = new UserInformation
            {
                UserSeq = 0, MailAddress = "", UserID = "guest", AdminIcon = "ic_not_selected_measurer.png",
                UpdateDate = UtilDate.GetGregorianUtcNowString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF)
            };
            // LocalRegisterUser returns an empty string on success.
            Assert.Equal("", controller.LocalRegisterUser(guest));
            AppPreferences.SaveLoginUserSeq(Common.GUEST_USER);
            // Both the saved login seq and the database's current user switch to GUEST_USER, so
            // the rows below are stored as the guest's.
            Database.ChangeUser(Common.GUEST_USER);
            var measurers = new MeasurerController();
            List<Measurer> team = measurers.GetMeasurer();
            team.Add(new Measurer { UserSeq = Common.GUEST_USER, MeasurerName = "Ann", MeasurerIcon = "ic_nurse.png" });
            Assert.True(measurers.SaveMeasurer(team));
            // The guest's result refers to a point built here, with no server id set.
            AddResult(controller.GetGuestUserInformation(), new MeasurementPoint { Set = "Ward", Point = "Bed rail" }, 77);
            // A point row is stored locally for the guest. Its RowID links the course point and is
            // checked at the end.
            MeasurementPoint rail = new MeasurementPointDatabaseManager().AddMeasurementPoint(new MeasurementPoint { UserSeq = Common.GUEST_USER, Set = "Ward", Point = "Bed rail", DisplayName = "Rail" });
            var rounds = new TestCourse { Name = "Rounds", DisplayName = "ROUNDS", UserSeqNo = Common.GUEST_USER, AdminFlag = 1, MeasurerSeqNo = Common.GUEST_USER };
            // The course point is linked to the point by its local RowID only.
            rounds.MeasurementPointList.Add(new TestCoursePoint { Point = rail, PointRowId = rail.RowID });
            Assert.Equal("", new TestCourseController().updateTestCourseList(new List<TestCourse> { rounds }));

            UserInformation user = controller.GetLoginUserInformation();
            (user.MailAddress, user.Company, user.Department, user.IndustryKbn, user.CloudEnabledFlg) = (NewMail(), "Kitchen Ltd", "Hygiene", 2, 1);
            controller.UpdateLocalDBUserInformation(user);
            // A saved measurer named after the guest's user id.
            new SavedMeasurerController().SaveMeasurer(new SavedMeasurer { MeasurerName = user.UserID, UserSeq = Common.GUEST_USER });
            var phases = new CloudEnablementPhaseController();
            var registered = Expect<(bool ok, string message, UserInformation info)>();
            controller.OnRegisterUserFinished += (ok, message, info) => registered.TrySetResult((ok, message, info));
            // A clone is sent, and the seq the server assigned is copied into user from the event
            // below.
            controller.RegisterUserEnableCloud(user.Clone());
            var registration = await registered.Task.WaitAsync(WAIT);
            Assert.True(registration.ok, registration.message);
            user.UserSeq = registration.info.UserSeq;
            // The phases are recorded in order: registered, certified, completed. Each takes the
            // address and the seq, and the last two also take the password.
            phases.UpdateToRegisteredPhase(user.MailAddress, user.UserSeq);

            // The mailed password becomes the account's password for certification and for the
            // later login.
            user.Password = CloudServerProcess.TakeMail(user.MailAddress, "password");
            Assert.Equal((true, ""), await Outcome(h => controller.OnResponseReceived += h, () => controller.NewUserPasswordCertifyEnableCloud(user)));
            phases.UpdateToCertifiedPhase(user.MailAddress, user.UserSeq, user.Password);
            // From here on, the guest's rows are expected under user.UserSeq, which is where the
            // final checks read them.
            phases.UpdateUserSeq(user);
            var lastUpdates = new LastUpdateDatabaseManager();
            // Saves a last-update entry for the measurement point table, with the new user's seq
            // in both seq arguments and the current UTC time.
            lastUpdates.SaveLastUpdate(user.UserSeq, user.UserSeq, lastUpdates.SERVER_TABLE_MEASUREMENT_POINT, "", UtilDate.GetGregorianUtcNowString());
            // CloudStatus is set to 0 before the profile is sent.
            user.CloudStatus = 0;
            Assert.Equal((true, ""), await Outcome(h => controller.OnResponseReceived += h, () => controller.UpdateUserInformationCloudEnable(user)));
            phases.UpdateToCompletedPhase(user.MailAddress, user.UserSeq, user.Password);
            // Once the completed phase is recorded, no phase is left to load.
            Assert.Null(phases.LoadCloudEnablementPhase());

            Assert.True((await LogIn(user.MailAddress, user.Password)).ok);
            // The login sync run as the new account uploads the guest's data.
            Assert.Equal((true, ""), await Sync(s => new UserInformationController { Delegate = s }.SynchronizeLogin()));
            Measurer ann = new MeasurerController().GetMeasurerAll().Single(m => m.MeasurerName == "Ann");
            MeasurementData result = Results(user.UserSeq).Single();
            // The measurer Ann and the guest's result both received server ids.
            Assert.True(ann.ServerID > 0 && result.ServerID > 0);
            // The guest's course received a server seq.
            Assert.True(new TestCourseController().GetTestCourseListAll().Single().TestCourseSeqNo > 0);
            // The single local point of the new account is the guest's rail row, with the same
            // RowID.
            Assert.Equal(rail.RowID, new MeasurementPointController().GetMeasurementPointListAll(user.UserSeq).Single().RowID);
            // The server's profile keeps the guest's user id and the company set above. Each
            // ServerProfile call is a separate fetch.
            Assert.Equal(("guest", "Kitchen Ltd"), ((await ServerProfile(user)).UserID, (await ServerProfile(user)).Company));
        }

        // Error codes of the account requests as the callers receive them: mapped to messages by
        // UserInformationController; handed on as codes by UserInformationDatabaseManager, whose
        // caller SettingController (a WPF window) maps them.
        [Fact]
        public async Task RefusedAccountRequestsReportTheServersError()
        {
            UserInformation user = await Register("taken");
            var controller = new UserInformationController();
            // A new profile that reuses the registered address, so its registration must be
            // refused.
            UserInformation copy = NewProfile("copy");
            copy.MailAddress = user.MailAddress;
            var again = Expect<(bool, string)>();
            controller.OnRegisterUserFinished += (ok, message, info) => again.TrySetResult((ok, message));
            controller.RegisterUser(copy);
            // UserInformationController maps the refusal to the WD_ERR_03 message.
            Assert.Equal((false, Common.GetResource("WD_ERR_03")), await again.Task.WaitAsync(WAIT));

            UserInformation guess = user.Clone();
            guess.Password = "guessed";
            // Certifying with a guessed password is refused with the WD_CHK_12 message.
            Assert.Equal((false, Common.GetResource("WD_CHK_12")), await Outcome(h => controller.OnResponseReceived += h, () => controller.NewUserPasswordCertify(guess)));
            // A seq 100000 above the registered user's is expected to be unknown to the server,
            // which gives the WD_ERR_21 message.
            Assert.Equal((false, Common.GetResource("WD_ERR_21")), await Outcome(h => controller.OnCheckUserExists += h, () => controller.CheckUserExists(user.UserSeq + 100000)));

            var manager = new UserInformationDatabaseManager();
            // The manager passes on the raw code E00009 for a reissue to an address that was never
            // registered.
            Assert.Equal((false, "E00009"), await Outcome(h => manager.OnResponseReceived += h, () => manager.ReissuePassword(NewMail())));
            // Registering "other" makes that user the logged-in one, so the edit below is other's
            // profile.
            UserInformation other = await Register("other");
            UserInformation edit = manager.GetLoginUserInformation();
            edit.MailAddress = user.MailAddress;
            // Changing other's address to an address already taken is refused with the code
            // E00002.
            Assert.Equal((false, "E00002"), await Outcome(h => manager.OnUpdateUserFinished += h, () => manager.UpdateUser(edit)));
            // The refused update left other's address on the server unchanged.
            Assert.Equal(other.MailAddress, (await ServerProfile(other)).MailAddress);
        }

        // Error codes of the group requests, mapped to messages by GroupSettingController.
        [Fact]
        public async Task RefusedInvitationsReportTheServersError()
        {
            UserInformation outsider = await Register("outsider");
            // The admin registers last, so the admin is logged in when the group is created.
            UserInformation admin = await Register("lead");
            Assert.Equal((true, ""), await Group(c => c.CreateGroup("Solo")));
            // Inviting an address that no user registered gives the WD_ERR_26 message.
            Assert.Equal((false, Common.GetResource("WD_ERR_26")), await Group(c => c.InviteUserToGroup(NewMail())));
            // Inviting the logged-in admin's own address gives the WD_ERR_23 message.
            Assert.Equal((false, Common.GetResource("WD_ERR_23")), await Group(c => c.InviteUserToGroup(admin.MailAddress)));

            await LogIn(outsider.MailAddress, outsider.Password);
            // The outsider never joined or created a group, and an invitation sent by the outsider
            // gives the WD_ERR_24 message.
            Assert.Equal((false, Common.GetResource("WD_ERR_24")), await Group(c => c.InviteUserToGroup(admin.MailAddress)));
        }

        // A refused step ends the sync run at once, with the server's error as the message.
        [Fact]
        public async Task SyncAfterThePasswordChangedElsewhereStopsWithTheServersError()
        {
            UserInformation user = await Register("stale");
            // A local result that the sync would upload.
            AddResult(user, new MeasurementPoint { Set = "Bar", Point = "Tap" }, 5);
            // The password is changed on the server directly, authenticated with the old one. The
            // local record still holds the old password.
            await CloudServerProcess.Post("ChangePassword", user.UserSeq, user.Password, "[{\"NewPassword\":\"elsewhere\"}]");

            // The sync run is refused with the WD_ERR_02 message.
            Assert.Equal((false, Common.GetResource("WD_ERR_02")), await Sync(s => new MeasurementDataController { Delegate = s }.SynchronizeDBRequest()));
            // The result was never sent, so its ServerID is still 0.
            Assert.Equal(0, Results(user.UserSeq).Single().ServerID);
        }

        // ---------------------------------------------------------------------------------------

        /// <summary>The end of a sync run, as the pages that start one receive it.</summary>
        private sealed class SyncResult : MeasurementDataController.MeasurementDataControllerDelegate,
            NoticeController.NoticeControllerDelegate, UserInformationController.UserInformationControllerDelegate
        {
            /// <summary>
            /// Completed once, by whichever sync-end callback arrives first.
            /// </summary>
            public readonly TaskCompletionSource<(bool, string)> Done = Expect<(bool, string)>();

            public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
            {
                // Repeated callbacks leave the first result in place, because TrySetResult ignores
                // them.
                Done.TrySetResult((result, errorMessage));
            }

            /// <summary>
            /// Present for the UserInformationController delegate. It does nothing because the
            /// tests wait only for the end of the sync.
            /// </summary>
            public void OnLocalLoginFinished(bool result, string errorMessage)
            {
            }
        }

        private static TaskCompletionSource<T> Expect<T>()
        {
            // With RunContinuationsAsynchronously, the awaiting test code does not run inline on
            // the thread that calls TrySetResult, so the program's callback returns first.
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>Starts a call and waits for the (result, message) its event reports.</summary>
        private static async Task<(bool, string)> Outcome(Action<Action<bool, string>> attach, Action call)
        {
            var done = Expect<(bool, string)>();
            // The handler is attached before the call runs, so an event raised during the call
            // itself is still caught.
            attach((ok, message) => done.TrySetResult((ok, message)));
            call();
            return await done.Task.WaitAsync(WAIT);
        }

        private static async Task<(bool, string)> Sync(Action<SyncResult> start)
        {
            var synced = new SyncResult();
            // start must pass the SyncResult as the Delegate before starting the run, or Done
            // never completes and the wait times out.
            start(synced);
            return await synced.Done.Task.WaitAsync(WAIT);
        }

        private static string NewMail()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
        }

        private static UserInformation NewProfile(string userId)
        {
            // A complete profile without a password or seq. Those come from registration.
            return new UserInformation
            {
                MailAddress = NewMail(), Company = "Kitchen Ltd", Department = "Hygiene", UserID = userId,
                CountryKbn = 1, AreaKbn = 3, IndustryKbn = 2, AdminIcon = Icons.GetNotSelectedMeasurerIconFile(),
                UpdateDate = UtilDate.GetGregorianUtcNowString()
            };
        }

        /// <summary>
        /// Registration as the register page and the password window run it: RegistUser, then the
        /// mailed password certified (CanLogin + UpdateUser). Leaves the new user logged in.
        /// </summary>
        private static async Task<UserInformation> Register(string userId)
        {
            var controller = new UserInformationController();
            UserInformation user = NewProfile(userId);
            var registered = Expect<(bool ok, string message, UserInformation info)>();
            // Attached before RegisterUser, so a reply raised during the call is still caught.
            controller.OnRegisterUserFinished += (ok, message, info) => registered.TrySetResult((ok, message, info));
            controller.RegisterUser(user);
            var registration = await registered.Task.WaitAsync(WAIT);
            Assert.True(registration.ok, registration.message);

            // Registration only mails the password, which is then taken from the outbox and set on
            // the profile.
            user.Password = CloudServerProcess.TakeMail(user.MailAddress, "password");
            // Certification uses the mailed password on the same controller.
            Assert.Equal((true, ""), await Outcome(h => controller.OnResponseReceived += h, () => controller.NewUserPasswordCertify(user)));
            return user;
        }

        /// <summary>A user registered from another PC: nothing of it is stored on this one.</summary>
        private static async Task<UserInformation> RegisterElsewhere(string userId)
        {
            // The shared ApiManager keeps its handlers across tests, so each handler attached here
            // is removed after use.
            var api = ApiManager.SharedManager();
            UserInformation user = NewProfile(userId);
            var registered = Expect<(int status, int seq)>();
            Action<int, string, int> onRegistered = (status, code, seq) => registered.TrySetResult((status, seq));
            api.OnRegisterUserFinished += onRegistered;
            // Registers through the API only, so nothing is written to this PC's local database.
            await api.RegisterUserApi(user.MailAddress, 0);
            var registration = await registered.Task.WaitAsync(WAIT);
            api.OnRegisterUserFinished -= onRegistered;
            Assert.Equal(api.SUCCESS, registration.status);
            (user.UserSeq, user.Password) = (registration.seq, CloudServerProcess.TakeMail(user.MailAddress, "password"));

            var updated = Expect<int>();
            Action<int, string> onUpdated = (status, code) => updated.TrySetResult(status);
            api.OnUpdateUserFinished += onUpdated;
            // Sends the full profile with the assigned seq and the mailed password.
            await api.UpdateUserApi(user);
            Assert.Equal(api.SUCCESS, await updated.Task.WaitAsync(WAIT));
            // Removed so that later tests' events do not reach this completed task.
            api.OnUpdateUserFinished -= onUpdated;
            return user;
        }

        /// <summary>The profile the server holds, fetched as the user sync fetches it.</summary>
        private static async Task<UserInformation> ServerProfile(UserInformation user)
        {
            var api = ApiManager.SharedManager();
            var fetched = Expect<UserInformation>();
            Action<int, string, UserInformation> handler = (status, code, info) => fetched.TrySetResult(info);
            api.OnGetUserInfoFinished += handler;
            // Fetches with the user's seq and password, the same way the user sync does.
            await api.GetUserInfoApi(user.UserSeq, user.Password);
            UserInformation profile = await fetched.Task.WaitAsync(WAIT);
            api.OnGetUserInfoFinished -= handler;
            // A null profile from the server fails the test here.
            Assert.NotNull(profile);
            return profile;
        }

        /// <summary>SettingController.Logout's body (that class is a WPF window).</summary>
        private static void LogOut()
        {
            // Resets the database's current user before clearing the saved login seq.
            Database.ResetUser();
            AppPreferences.SaveLoginUserSeq(Common.NO_USER);
        }

        /// <summary>The login from a logged-out state, as the login page starts it.</summary>
        private static async Task<(bool ok, string message, bool local)> LogIn(string mail, string password)
        {
            // Each login starts from a logged-out state, whatever the earlier steps left behind.
            LogOut();
            var controller = new UserInformationController();
            var finished = Expect<(bool, string, bool)>();
            // The handler's third value is passed on as the local flag of the result.
            controller.OnLoginFinished += (ok, message, local) => finished.TrySetResult((ok, message, local));
            controller.Login(mail, password);
            return await finished.Task.WaitAsync(WAIT);
        }

        private static async Task<(bool, string)> Group(Action<GroupSettingController> call)
        {
            // A new controller for each call, so handlers from earlier calls never fire again.
            var controller = new GroupSettingController();
            return await Outcome(h => controller.OnResponseReceived += h, () => call(controller));
        }

        private static async Task<(GroupSettingController.USER_GROUP_STATUS status, List<GroupStatus> rows)> GroupStatus()
        {
            var controller = new GroupSettingController();
            var finished = Expect<(bool ok, string code, GroupSettingController.USER_GROUP_STATUS status, List<GroupStatus> rows)>();
            // Attached before GetGroupStatusList, so a quick reply is still caught.
            controller.OnGetGroupStatusListFinished += (ok, code, status, rows) => finished.TrySetResult((ok, code, status, rows));
            controller.GetGroupStatusList();
            var result = await finished.Task.WaitAsync(WAIT);
            // A failed status request fails the test, with the code as its message.
            Assert.True(result.ok, result.code);
            return (result.status, result.rows);
        }

        /// <summary>An admin and a member who accepted the admin's invitation; the member is logged in.</summary>
        private static async Task<(UserInformation admin, UserInformation member)> FormGroup()
        {
            UserInformation member = await Register("member");
            UserInformation admin = await Register("admin");
            // The admin, registered last, is the logged-in user who creates the group and sends
            // the invitation.
            Assert.Equal((true, ""), await Group(c => c.CreateGroup("Team")));
            Assert.Equal((true, ""), await Group(c => c.InviteUserToGroup(member.MailAddress)));
            await LogIn(member.MailAddress, member.Password);
            // The member's only row is the admin's invitation.
            GroupStatus invitation = (await GroupStatus()).rows.Single();
            Assert.Equal((true, ""), await Group(c => c.JoinGroup(invitation, true)));
            return (admin, member);
        }

        /// <summary>A measurement point the user adds on another device; returns its server id.</summary>
        private static async Task<int> PostPoint(UserInformation user, string set, string name)
        {
            // Builds the one-row JSON body by concatenation. set and name are inserted without
            // escaping, so they must not contain quotes or backslashes. The display name is the
            // point name in upper case.
            string row = "[{\"id\":\"\",\"user_seq\":\"" + user.UserSeq + "\",\"set_place\":\"" + set + "\",\"point\":\"" + name
                + "\",\"photo\":\"ic_tank.png\",\"photo_value\":\"\",\"ref_value1\":\"200\",\"ref_value2\":\"400\",\"upd_date\":\""
                + UtilDate.GetGregorianUtcNowString() + "\",\"del_flg\":\"0\",\"display_name\":\"" + name.ToUpperInvariant() + "\"}]";
            // Sent as the user's other device would send it, with the user's seq and password in
            // the headers.
            var reply = await CloudServerProcess.Post("ExecPoint", user.UserSeq, user.Password, row);
            // The server id comes back as a string in the first row of Result. For example, "17"
            // gives 17.
            return int.Parse(reply.GetProperty("Result")[0].GetProperty("id").GetString());
        }

        /// <summary>A result as a device import stores it (MeasurementDataController.AddMeasurementData).</summary>
        private static void AddResult(UserInformation user, MeasurementPoint point, float value)
        {
            // The point's set, name, RowID, server id and reference values are copied onto the
            // result, and the user's id is used as the measurer.
            var result = new MeasurementData
            {
                UserSeq = user.UserSeq, Set = point.Set, Point = point.Point, PointRowID = point.RowID, PointID = point.ServerID,
                Value = value, RefValue1 = point.RefValue1, RefValue2 = point.RefValue2, Result = "0", Measurer = user.UserID,
                MeasureDate = UtilDate.GetGregorianUtcNowString(), SerialNo = "SN0001"
            };
            // AddMeasurementData returns a non-null value when the row is stored.
            Assert.NotNull(new MeasurementDataController().AddMeasurementData(result));
        }

        private static List<MeasurementData> Results(int userSeq)
        {
            // Reads every result stored for this user seq, whichever point it belongs to.
            return new MeasurementDataController().GetMeasurementData(null, SearchCondition.Equal("user_seq", userSeq));
        }
    }
}
