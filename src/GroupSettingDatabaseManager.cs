/*
 * Wraps the group calls of ApiManager. Each method attaches a one-shot handler to the matching
 * ApiManager completion event, awaits the API call, and forwards the outcome through
 * OnResponseReceived or OnGetGroupStatusList. Creating, changing and deleting a group also rewrite
 * GroupName in the local user record after the server reports success. The status list is
 * reordered so that the entry where member and admin coincide comes first, which
 * GroupSettingController relies on. The methods are async void, so callers learn results only
 * through these events.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC {

    internal class GroupSettingDatabaseManager {

        /// <summary>
        /// Local user store. Only the create, change and delete handlers write to it.
        /// </summary>
        private UserDatabase mUserDB;
        /// <summary>
        /// Source of the completion events and of the SUCCESS value that every handler compares the
        /// status against.
        /// </summary>
        private ApiManager mWebAPIManager;

        public GroupSettingDatabaseManager() {
            this.mUserDB = new UserDatabase();
            this.mWebAPIManager = ApiManager.SharedManager();
        }

        /// <summary>
        /// Raised with the success flag and, on failure, the raw API error code, which the
        /// controller maps to text.
        /// </summary>
        public event Action<bool, string> OnResponseReceived;
        public event Action<bool, string, List<GroupStatus>> OnGetGroupStatusList;

        /// <summary>
        /// Listens on OnChangeGroupFinished, the same event that ChangeGroupInformation and
        /// DeleteGroupInformation use. The handler removes itself through the captured variable, as
        /// in the controller.
        /// </summary>
        public async void CreateGroup(UserInformation userInformation, string groupName, bool eachReadFlag) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnChangeGroupFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    userInformation.GroupName = groupName;
                    // OnResponseReceived is raised for success only after the local record has
                    // been saved.
                    if (this.mUserDB.UpdateDBUserInformation(userInformation, false)) {
                        this.OnResponseReceived(true, "");
                    }
                } else {
                    this.OnResponseReceived(false, apiErrorCode);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnChangeGroupFinished += assignMock;

            await mWebAPIManager.CreateGroupApi(userInformation, groupName, eachReadFlag);
        }

        public async void InviteGroup(UserInformation userInformation, string inviteUserMailAddress) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnInviteGroupFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    this.OnResponseReceived(true, "");
                }
                else {
                    this.OnResponseReceived(false, apiErrorCode);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnInviteGroupFinished += assignMock;

            // An empty invitation sequence is sent here. CancelInvitation calls the same API with
            // a real sequence, and both listen on OnInviteGroupFinished.
            await mWebAPIManager.InviteGroupApi(userInformation, "", inviteUserMailAddress);
        }

        public async void GetGroupStatusList(UserInformation userInformation) {
            Action<int, string, List<GroupStatus>> unchangingMockForLinter = null;
            Action<int, string, List<GroupStatus>> assignMock = (int status, string apiErrorCode, List<GroupStatus> groupStatusList) => {
                this.mWebAPIManager.OnInviteListFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    List<GroupStatus> tmpGroupStatusList = new List<GroupStatus>();
                    // Sort group status by member == administrator
                    for (int i = 0; i < groupStatusList.Count; i++){
                        if (groupStatusList[i].MemberUserSeq == groupStatusList[i].AdminUserSeq) {
                            tmpGroupStatusList.Add(groupStatusList[i]);
                            break;
                        }
                    }
                    // Other members
                    for (int i = 0; i < groupStatusList.Count; i++) {
                        if (groupStatusList[i].MemberUserSeq != groupStatusList[i].AdminUserSeq) {
                            tmpGroupStatusList.Add(groupStatusList[i]);
                        }
                    }
                    this.OnGetGroupStatusList(true, apiErrorCode, tmpGroupStatusList);
                } else {
                    // On failure the API's list is passed through unsorted.
                    this.OnGetGroupStatusList(false, apiErrorCode, groupStatusList);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnInviteListFinished += assignMock;
            await mWebAPIManager.InviteListApi(userInformation);
        }

        public async void CancelInvitation(UserInformation userInformation, string inviteSeq, string inviteUserMailAddress) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnInviteGroupFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    this.OnResponseReceived(true, "");
                } else {
                    this.OnResponseReceived(false, apiErrorCode);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnInviteGroupFinished += assignMock;

            // inviteSeq is already a string, so ToString returns the same value.
            await mWebAPIManager.InviteGroupApi(userInformation, inviteSeq.ToString(), inviteUserMailAddress);
        }

        public async void ChangeGroupInformation(UserInformation userInformation, string groupName, bool eachReadFlag) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnChangeGroupFinished -= unchangingMockForLinter;

                if (status == this.mWebAPIManager.SUCCESS) {
                    userInformation.GroupName = groupName;
                    if (this.mUserDB.UpdateDBUserInformation(userInformation, false)) {
                        this.OnResponseReceived(true, "");
                        return;
                    }
                }
                // If the local save fails after a successful status, execution falls through to
                // this failure report with the apiErrorCode that came with that status.
                this.OnResponseReceived(false, apiErrorCode);
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnChangeGroupFinished += assignMock;

            await mWebAPIManager.UpdateGroupApi(userInformation, groupName, eachReadFlag);
        }

        public async void DeleteGroupInformation(UserInformation userInformation, string groupName, bool eachReadFlag) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnChangeGroupFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    // Deleting clears the locally stored group name. The same fallthrough applies
                    // when the save fails.
                    userInformation.GroupName = "";
                    if (this.mUserDB.UpdateDBUserInformation(userInformation, false)) {
                        this.OnResponseReceived(true, "");
                        return;
                    }
                }
                this.OnResponseReceived(false, apiErrorCode);
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnChangeGroupFinished += assignMock;

            await mWebAPIManager.DeleteGroupApi(userInformation, groupName, eachReadFlag);
        }

        public async void JoinGroup(UserInformation userInformation, GroupStatus groupStatis, bool isJoin) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnGroupJoinFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    this.OnResponseReceived(true, "");
                }
                else {
                    this.OnResponseReceived(false, apiErrorCode);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnGroupJoinFinished += assignMock;

            // Only the InviteSeq of groupStatis is sent, together with isJoin.
            await mWebAPIManager.GroupJoinApi(userInformation, groupStatis.InviteSeq, isJoin);
        }

        /// <summary>
        /// Listens on OnUnsubsribeGroupFinished and reports the API outcome without touching the
        /// local record.
        /// </summary>
        public async void UnsubscribeGroup(UserInformation userInformation, int unsubscribeUserSeq) {
            Action<int, string> unchangingMockForLinter = null;
            Action<int, string> assignMock = (int status, string apiErrorCode) => {
                this.mWebAPIManager.OnUnsubsribeGroupFinished -= unchangingMockForLinter;
                if (status == this.mWebAPIManager.SUCCESS) {
                    this.OnResponseReceived(true, "");
                }
                else {
                    this.OnResponseReceived(false, apiErrorCode);
                }
            };

            unchangingMockForLinter = assignMock;
            this.mWebAPIManager.OnUnsubsribeGroupFinished += assignMock;

            await mWebAPIManager.UnsubscribeGroupApi(userInformation, unsubscribeUserSeq);
        }
    }
}
