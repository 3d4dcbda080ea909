/*
 * Turns group-management requests from the UI into calls on GroupSettingDatabaseManager and
 * reports each outcome through this class's own events. Every public operation first hooks a
 * one-shot handler onto the database manager's event, then reads the login user and starts the
 * request. On the first callback the handler removes itself and translates the result, mapping API
 * error codes to display text with the generic WD_ERR_18 resource as fallback. On success,
 * deleting or leaving a group goes on to fetch the group users and then purges local measurement
 * points, measurement data and last-update rows that do not belong to the current group's users.
 * Group status comes from the first entry of the status list, and the resulting group name is
 * written back to the local login record.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC {

    /// <summary>
    /// One instance owns one GroupSettingDatabaseManager, so every handler attached below listens
    /// on that same manager's events. A handler reacts to the next event the manager raises,
    /// whichever request produced it.
    /// </summary>
    internal class GroupSettingController {

        /// <summary>
        /// Created per controller. Its OnResponseReceived and OnGetGroupStatusList events carry the
        /// results of every request started here.
        /// </summary>
        private GroupSettingDatabaseManager mGroupSettingDBManager;
        private ApiManager mApiManager;
        private UserInformationController mUserInformationController;

        /// <summary>
        /// Result of the classification in GetGroupStatusList. GET_STATUS_ERROR is only sent with a
        /// failed request; the other four values are chosen from the first entry of a successful
        /// list.
        /// </summary>
        public enum USER_GROUP_STATUS {
            GET_STATUS_ERROR = -1,
            ADMIN = 1,
            MEMBER = 0,
            NOT_JOIN_WITH_INVITATION = 2,
            NOT_JOIN_WITHOUT_INVITATION = 3
        }

        public GroupSettingController() {
            this.mGroupSettingDBManager = new GroupSettingDatabaseManager();
            this.mUserInformationController = new UserInformationController();
            this.mApiManager = ApiManager.SharedManager();
        }

        /// <summary>
        /// Shared completion event for every operation except GetGroupStatusList. The string is
        /// empty on success and a display message on failure. It is invoked directly, so a
        /// subscriber must be attached before any operation is started.
        /// </summary>
        public event Action<bool, string> OnResponseReceived;
        /// <summary>
        /// Carries the success flag, the raw API error code (not translated, unlike
        /// OnResponseReceived), the derived status and the sorted list. On failure the status is
        /// GET_STATUS_ERROR and the list is null.
        /// </summary>
        public event Action<bool, string, USER_GROUP_STATUS, List<GroupStatus>> OnGetGroupStatusListFinished;

        public void CreateGroup(string groupName) {
            // The handler variable starts null and is pointed at the lambda once the lambda
            // exists, so the lambda's -= removes itself. Without that assignment it would remove
            // null and stay subscribed, firing again on later responses.
            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {
                    OnResponseReceived(true, "");

                } else {
                    // A non-empty message from ApiManager.GetApiErrorMessage wins; an empty one
                    // falls back to the WD_ERR_18 resource text. Every handler below maps failures
                    // the same way.
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            // The handler is subscribed before the request starts, so a callback raised while the
            // call is still running cannot be missed.
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;

            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();
            // The group is created with eachReadFlag set to false. The database manager stores
            // groupName in the login record once the server reports success.
            this.mGroupSettingDBManager.CreateGroup(userInformation, groupName, false);
        }

        /// <summary>
        /// Same one-shot handler and error mapping as CreateGroup. Success is reported when the
        /// invitation API returns its success status for the given address.
        /// </summary>
        public void InviteUserToGroup(string inviteUserMailAddress) {
            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {
                    OnResponseReceived(true, "");

                } else {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;

            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();
            this.mGroupSettingDBManager.InviteGroup(userInformation, inviteUserMailAddress);
        }

        /// <summary>
        /// Asks the database manager for the status list and, on success, classifies the login user
        /// before raising OnGetGroupStatusListFinished.
        /// </summary>
        public void GetGroupStatusList() {
            Action<bool, string, List<GroupStatus>> unchangingMockForLinter = null;
            Action<bool, string, List<GroupStatus>> assignMock = (bool result, string apiErrorCode, List<GroupStatus> groupStatusList) => {
                this.mGroupSettingDBManager.OnGetGroupStatusList -= unchangingMockForLinter;
                if (result) {
                    USER_GROUP_STATUS groupStatus;
                    int userSeq = AppPreferences.GetLoginUserSeq();
                    string groupName = "";
                    // The database manager moves the entry whose member equals its admin to the
                    // front, so index 0 decides the status. With login seq 5: AdminUserSeq 5 gives
                    // ADMIN; AdminUserSeq 7 with InviteSeq "" gives MEMBER; AdminUserSeq 7 with
                    // InviteSeq "12" gives NOT_JOIN_WITH_INVITATION; an empty list gives
                    // NOT_JOIN_WITHOUT_INVITATION with an empty group name.
                    if (groupStatusList.Count > 0) {
                        groupName = groupStatusList[0].GroupName;
                        if (groupStatusList[0].AdminUserSeq == userSeq) {
                            groupStatus = USER_GROUP_STATUS.ADMIN;
                        } else if (groupStatusList[0].InviteSeq.Equals(string.Empty)) {
                            groupStatus = USER_GROUP_STATUS.MEMBER;
                        } else {
                            groupStatus = USER_GROUP_STATUS.NOT_JOIN_WITH_INVITATION;
                            // A pending invitation is not membership, so no group name is kept.
                            groupName = "";
                        }
                    }
                    else {
                        groupStatus = USER_GROUP_STATUS.NOT_JOIN_WITHOUT_INVITATION;
                    }
                    // Save in Login information
                    SaveGroupName(groupName);
                    // The local save runs before listeners are told. Its return value is not
                    // checked, so the request is reported as successful whether or not the save
                    // worked.
                    OnGetGroupStatusListFinished(true, "", groupStatus, groupStatusList);
                } else {
                    // On failure the untranslated API error code is passed on together with a null
                    // list.
                    OnGetGroupStatusListFinished(false, apiErrorCode, USER_GROUP_STATUS.GET_STATUS_ERROR, null);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnGetGroupStatusList += assignMock;

            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();
            this.mGroupSettingDBManager.GetGroupStatusList(userInformation);
        }

        /// <summary>
        /// Passes inviteSeq together with the address. The database manager sends both through the
        /// same invitation API that InviteUserToGroup uses.
        /// </summary>
        public void CancelUserInvitation(string inviteSeq, string inviteUserMailAddress) {
            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {
                    OnResponseReceived(true, "");
                }
                else {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;


            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();
            this.mGroupSettingDBManager.CancelInvitation(userInformation, inviteSeq, inviteUserMailAddress);
        }

        /// <summary>
        /// Sends the new name and eachReadFlag to the server. After the server reports success, the
        /// database manager also saves the name locally and reports failure if that save fails.
        /// </summary>
        public void ChangeGroupInformation(string groupName, bool eachReadFlag) {
            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {
                    OnResponseReceived(true, "");
                } else {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;

            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();
            this.mGroupSettingDBManager.ChangeGroupInformation(userInformation, groupName, eachReadFlag);
        }

        /// <summary>
        /// Works in two stages: the server-side delete, then, on success, a fresh
        /// GroupUserDatabaseManager fetches the group users and DeleteGroupUserData purges local
        /// rows. OnResponseReceived is raised once, by whichever stage ends the chain.
        /// </summary>
        public void DeleteGroup(string groupName, bool eachReadFlag) {
            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();

            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {
                    // Get group user list
                    GroupUserDatabaseManager groupUserDBManager = new GroupUserDatabaseManager();

                    Action<bool, string, List<GroupUser>> getGroupUnchangingMockForLinter = null;
                    // The inner handler removes itself the same way as the outer one. A failed
                    // fetch or purge reports only the WD_ERR_18 text, because no API code is
                    // mapped at this stage.
                    Action<bool, string, List<GroupUser>> getGroupAssignMock = (bool getGroupResult, string getGroupApiErrorCode, List<GroupUser> groupStatusList) => {
                        groupUserDBManager.OnGetGroupUserListFinished -= getGroupUnchangingMockForLinter;
                        if (getGroupResult) {
                            // Delete group user data
                            if (this.DeleteGroupUserData()) {
                                OnResponseReceived(true, "");
                            }
                            else {
                                OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                            }
                        }
                        else {
                            OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                        }
                    };

                    getGroupUnchangingMockForLinter = getGroupAssignMock;
                    groupUserDBManager.OnGetGroupUserListFinished += getGroupAssignMock;

                    // This fetch starts only after the server reported success, so local data is
                    // purged only when the first stage succeeded.
                    groupUserDBManager.GetGroupUserList();
                } else {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;

            this.mGroupSettingDBManager.DeleteGroupInformation(userInformation, groupName, eachReadFlag);
        }

        /// <summary>
        /// Forwards groupStatus, whose InviteSeq is what the database manager sends, and isJoin to
        /// the join API. The result is handled as in CreateGroup.
        /// </summary>
        public void JoinGroup(GroupStatus groupStatus, bool isJoin) {
            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {
                    OnResponseReceived(true, "");
                }
                else {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;

            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();
            this.mGroupSettingDBManager.JoinGroup(userInformation, groupStatus, isJoin);
        }

        /// <summary>
        /// Same two-stage chain as DeleteGroup, with the unsubscribe API in the first stage.
        /// unsubscribeUserSeq is passed to that API unchanged.
        /// </summary>
        public void UnsubscribeGroup(int unsubscribeUserSeq) {
            UserInformation userInformation = this.mUserInformationController.GetLoginUserInformation();

            Action<bool, string> unchangingMockForLinter = null;
            Action<bool, string> assignMock = (bool result, string apiErrorCode) => {
                this.mGroupSettingDBManager.OnResponseReceived -= unchangingMockForLinter;
                if (result) {

                    // Get group user list
                    GroupUserDatabaseManager groupUserDBManager = new GroupUserDatabaseManager();

                    Action<bool, string, List<GroupUser>> getGroupUnchangingMockForLinter = null;
                    Action<bool, string, List<GroupUser>> getGroupAssignMock = (bool getGroupResult, string getGroupApiErrorCode, List<GroupUser> groupStatusList) => {
                        groupUserDBManager.OnGetGroupUserListFinished -= getGroupUnchangingMockForLinter;
                        if (getGroupResult) {
                            // Delete group user data
                            if (this.DeleteGroupUserData()) {
                                OnResponseReceived(true, "");
                            }
                            else {
                                OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                            }
                        }
                        else {
                            OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                        }
                    };

                    getGroupUnchangingMockForLinter = getGroupAssignMock;
                    groupUserDBManager.OnGetGroupUserListFinished += getGroupAssignMock;

                    groupUserDBManager.GetGroupUserList();
                } else {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage.Length > 0) {
                        OnResponseReceived(false, errorMessage);
                    } else {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };

            unchangingMockForLinter = assignMock;
            this.mGroupSettingDBManager.OnResponseReceived += assignMock;

            this.mGroupSettingDBManager.UnsubscribeGroup(userInformation, unsubscribeUserSeq);
        }

        /// <summary>
        /// Builds one filter that keeps the rows of the current group's users and deletes all other
        /// rows from measurement points and measurement data, then clears last-update rows the same
        /// way. Example: group users 3 and 8 give the conditions user_seq not null or empty,
        /// user_seq != 3 and user_seq != 8, joined by AND, so only the rows of users 3 and 8
        /// survive. The steps stop at the first failure, and deletions already done stay done.
        /// </summary>
        public bool DeleteGroupUserData() {
            // Measurement Point
            int loginUserSeq = AppPreferences.GetLoginUserSeq();
            GroupUserDatabaseManager groupUserDBManager = new GroupUserDatabaseManager();
            List<GroupUser> groupUsers = groupUserDBManager.GetGroupUsers(loginUserSeq);
            List<string> whereArgs = new List<string>();
            whereArgs.Add(SearchCondition.NotNullOrEmpty("user_seq"));
            if (groupUsers.Count > 0) {
                foreach (GroupUser groupUser in groupUsers) {
                    whereArgs.Add(SearchCondition.NotEqual("user_seq", groupUser.UserSeq));
                }
            } else {
                // With no group users, only the login user's own rows are kept.
                whereArgs.Add(SearchCondition.NotEqual("user_seq", loginUserSeq));
            }
            string whereConditions = null;
            if (whereArgs.Count > 0) {
                if (whereArgs.Count == 1) {
                    whereConditions = whereArgs[0];
                }
                else {
                    whereConditions = SearchCondition.JoinWithAndCondition(whereArgs);
                }
            }
            MeasurementPointDatabaseManager mpManager = new MeasurementPointDatabaseManager();
            // Points are deleted before data, using the same filter.
            if (!mpManager.DeleteMeasurementPoint(whereConditions)) {
                return false;
            }

            // Measurement Data
            MeasurementDataDatabaseManager mdDBManager = new MeasurementDataDatabaseManager();
            if (!mdDBManager.DeleteMeasurementData(whereConditions)) {
                return false;
            }
            
            // Last update
            if (this.DeleteGroupUserLastUpdateData(groupUsers, loginUserSeq) == false) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same keep-list idea to last-update rows, keyed by group_user_seq. A row
        /// matches only when user_seq and group_user_seq are both non-empty and group_user_seq
        /// belongs to none of the kept users; with an empty list, the login user is kept instead.
        /// </summary>
        private bool DeleteGroupUserLastUpdateData(List<GroupUser> groupUserList, int loginUserSeq) {
            List<string> whereArgs = new List<string>();
            whereArgs.Add(SearchCondition.NotNullOrEmpty("user_seq"));
            whereArgs.Add(SearchCondition.NotNullOrEmpty("group_user_seq"));
            if (groupUserList.Count > 0) {
                foreach (GroupUser groupUser in groupUserList) {
                    whereArgs.Add(SearchCondition.NotEqual("group_user_seq", groupUser.UserSeq));
                }
            } else {
                whereArgs.Add(SearchCondition.NotEqual("group_user_seq", loginUserSeq));
            }
            string whereConditions = null;
            if (whereArgs.Count > 0) {
                if (whereArgs.Count == 1) {
                    whereConditions = whereArgs[0];
                }
                else {
                    whereConditions = SearchCondition.JoinWithAndCondition(whereArgs);
                }
            }
            LastUpdateDatabaseManager luDBManager = new LastUpdateDatabaseManager();
            if (luDBManager.DeleteLastUpdate(whereConditions) == false) {
                return false;
            }
            return true;
        }
            
        /// <summary>
        /// Returns false when there is no login user. Otherwise it sets GroupName, where an empty
        /// string clears it, and returns the result of the local database update.
        /// </summary>
        private bool SaveGroupName(string groupName) {
            UserInformation loginUserInfo = this.mUserInformationController.GetLoginUserInformation();
            if (loginUserInfo == null) {
                return false;
            }
            loginUserInfo.GroupName = groupName;
            return this.mUserInformationController.UpdateLocalDBUserInformation(loginUserInfo);
        }

    }

}
