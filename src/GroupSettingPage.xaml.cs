/*
 * Shows the logged-in user's group on a WPF page and sends every change to the group server.
 * GetGroupStatusData fetches the member status list, CreateDisplayData turns it into list rows,
 * and ChangeDisplayStyle picks the layout for the user's role (administrator, member, invited, or
 * no group). Every server action follows the same steps: a yes/no dialog, a network check, a
 * processing window with the page disabled, and a one-shot handler on a GroupSettingController
 * event. The request then runs on Task.Run, and the reply goes back through the Dispatcher to
 * close the window and either reload the list or show the error. mLoginUserGroupStatus is written
 * only by a successful reload and decides which branches and styles apply. mGroupName and
 * mEachReadFlag hold the values sent to the server, and mProcessingWindow always refers to the
 * most recently opened waiting window.
 */
using LumitesterSC;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LumitesterSC
{
    public partial class GroupSettingPage : Page
    {
        /// <summary>
        /// Holds the rows bound to listViewGroupSetting. CreateDisplayData clears and refills
        /// DataSource after each successful reload, and every action handler indexes into it with
        /// the list's SelectedIndex.
        /// </summary>
        private ViewModelGroupSetting mViewModel;
        /// <summary>
        /// Starts as false. Each press of the rename button or of Return in the name box flips it,
        /// and ChangeEditButtonStyle treats the change back to false as the commit step that saves
        /// or creates the group name.
        /// </summary>
        private bool mIsEditMode;

        //Login user group status
        private int mLoginUserGroupStatus;

        //Controller to control get/put user information
        private UserInformationController mUserController;

        //Controller to control invite and join group
        private GroupSettingController mGroupSettingController;

        //Group name
        private string mGroupName;

        //Each read flag
        private bool mEachReadFlag;
        /// <summary>
        /// Reads and writes the backing field directly. Setting it sends nothing to the server; the
        /// flag only reaches the server through a later UpdateGroup, ChangeGroupInformation or
        /// DeleteGroup call that reads mEachReadFlag.
        /// </summary>
        public bool EachReadFlag
        {
            get { return mEachReadFlag; }
            set { mEachReadFlag = value;}
        }

        //Display processing window
        private ProcessingWindow mProcessingWindow;

        //User group status
        private enum USER_GROUP_STATUS
        {
            //Administrator
            ADMIN = 1,

            //Member
            MEMBER = 0,

            //Data received from the invitation
            NOT_JOIN_WITH_INVITATION = 2,

            //Create
            NOT_JOIN_WITHOUT_INVITATION = 3,
        };

        //Approved
        private const string APPROVED = "1";

        //unapproved
        private const int UNAPPROVED = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupSettingPage()
        {
            // Creates the named controls from the XAML. Every handler and helper below touches
            // those controls, so they must exist before any event can fire.
            InitializeComponent();

            // Controller to control get/put user information
            mUserController = new UserInformationController();

            // Controller to control invite and join group
            mGroupSettingController = new GroupSettingController();

            // Create ViewModel
            mViewModel = new ViewModelGroupSetting();
        }

        /// <summary>
        /// Page load completion event
        /// </summary>
        /// <param name="sender">Sender Of Event</param>
        /// <param name="e">Event</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //Display group setting
            DisplayGroupSetting();
            // DisplayGroupSetting only starts an asynchronous fetch, so these three calls set the
            // layout shown until the reply arrives: list hidden, authority panel and buttons
            // hidden. At this point mLoginUserGroupStatus still holds its default 0, which equals
            // MEMBER. With that value ChangeEditButtonStyle(false) skips both the administrator
            // and create branches, so no dialog appears on load.
            ChangeEditButtonStyle(mIsEditMode);
            SetListViewVisible(false);
            IsDisplayControls(Visibility.Hidden, Visibility.Hidden, Visibility.Hidden);
        }

        /// <summary>
        /// Mouse-up for trash box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageTrash_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Assumes the row under the trash icon is already the selected row. SelectedIndex is
            // -1 when nothing is selected, and that value indexes DataSource directly here.
            int listIndex = listViewGroupSetting.SelectedIndex;
            string status = mViewModel.DataSource[listIndex].Status;
            // Compares against the same resource texts that CreateDisplayData writes into Status.
            // WD_h5_08 marks rows whose JoinFlag is empty and leads to cancelling the invitation.
            // WD_h5_07 marks rows whose JoinFlag is "1" and leads to removing the member. Any
            // other status, including the administrator row's WD_h5_06 or an empty one, does
            // nothing.
            if (status.Equals(Common.GetResource("WD_h5_08")))
            {
                //Cancel the invitation
                CancelInviteGroup();
            }
            //If the user is a member
            else if (status.Equals(Common.GetResource("WD_h5_07")))
            {
                //Leave the group
                LeaveToGroup();
            }
        }

        /// <summary>
        /// Cancel the invitation
        /// </summary>
        private void CancelInviteGroup()
        {
            // The index is captured before the dialog and read again inside the background task.
            // This works because DataSource is only rebuilt once a reply comes back.
            int listIndex = listViewGroupSetting.SelectedIndex;
            string message = Common.GetResource("WD_CHK_17");
            string department = mViewModel.DataSource[listIndex].Department;
            string newMessage = "";

            // Puts the row's Department into the confirmation text. The lowercase placeholder is
            // tried first, then the uppercase one, and a text with neither is shown unchanged. For
            // example, "Cancel xxx?" with Department "Sales" becomes "Cancel Sales?". If both
            // forms appear, only the lowercase one is replaced.
            if (message.Contains("xxx"))
            {
                newMessage = message.Replace("xxx", department);
            }
            else if (message.Contains("XXX"))
            {
                newMessage = message.Replace("XXX", department);
            }
            else
            {
                newMessage = message;
            }

            //If yes/no dialog return yes
            if (Common.ShowInformationWithOption(newMessage))
            {
                //Confirm the network connection status.
                if (!UtilNetwork.IsNetworkConnected())
                {
                    // Returns before any window opens or any handler is registered, so the page
                    // stays enabled and nothing is left subscribed.
                    Common.ShowError(Common.GetResource("WD_ERR_05"));
                    return;
                }

                //Display processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // Called from a UI event, so Dispatcher.Invoke runs this at once on
                            // the same thread. The page is disabled before the waiting window is
                            // shown.
                            Common.SetPageEnable(this, false);
                            //Create waiting screen
                            mProcessingWindow = null;
                            // Replaces any earlier reference. The reply handler below closes
                            // whichever window this field points to when it runs.
                            mProcessingWindow = new ProcessingWindow();
                            mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                        })
                        );

                AppPreferences.GetLoginUserSeq();

                // The delegate is declared as null first so the lambda can refer to itself and
                // unsubscribe. This makes it a one-shot listener for the next OnResponseReceived.
                Action<bool, string> handler = null;
                // Runs on the thread that raises the controller event. It removes itself first so
                // responses to later actions do not call it again, then moves all UI work onto the
                // Dispatcher.
                handler = (result, errorMessage) => {

                    //Unregister event delegate
                    mGroupSettingController.OnResponseReceived -= handler;

                    //Close processing window
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                // Enables the page and closes the window only when one was
                                // created. The same pair of calls undoes the disable step done
                                // before the request.
                                if (null != mProcessingWindow)
                                {
                                    Common.SetPageEnable(this, true);
                                    mProcessingWindow.CloseWindow();
                                }

                                //If Success
                                if (result)
                                {
                                    // On success the whole list is fetched again. That opens a new
                                    // processing window, and the new data replaces the cancelled
                                    // row.
                                    DisplayGroupSetting();
                                }

                                //If failed
                                else
                                {
                                    // The message comes from the controller exactly as given and
                                    // is shown without any resource lookup.
                                    Common.ShowError(errorMessage);
                                }
                            })
                        );
                };

                //Event Registration
                mGroupSettingController.OnResponseReceived += handler;

                //Call the cancellation process of the invitation
                Task.Run(() =>
                {
                    //Group Status
                    string inviteSeq = mViewModel.DataSource[listIndex].GroupStatus.InviteSeq;

                    //Email address of the member 
                    string memberMailAddress = mViewModel.DataSource[listIndex].GroupStatus.MemberMailAddress;

                    // Sends the invite sequence and the invited member's address from the selected
                    // row's GroupStatus, both read on the worker thread.
                    mGroupSettingController.CancelUserInvitation(inviteSeq, memberMailAddress);
                });
             }
        }

        /// <summary>
        ///Leaving group
        /// </summary>
        private void LeaveToGroup()
        {
            // Same flow as CancelInviteGroup but with confirmation text WD_CHK_05. It removes the
            // member in the selected row, which only the administrator layout makes reachable
            // through the trash icon.
            int listIndex = listViewGroupSetting.SelectedIndex;
            string message = Common.GetResource("WD_CHK_05");
            string department = mViewModel.DataSource[listIndex].Department;
            string newMessage = "";

            // Same placeholder rule as in CancelInviteGroup: "xxx" first, then "XXX", otherwise
            // the text is used unchanged.
            if (message.Contains("xxx"))
            {
                newMessage = message.Replace("xxx", department);
            }
            else if (message.Contains("XXX"))
            {
                newMessage = message.Replace("XXX", department);
            }
            else
            {
                newMessage = message;
            }

            //If yes/no dialog return yes
            if (Common.ShowInformationWithOption(newMessage))
            {
                //Confirm the network connection status.
                if (!UtilNetwork.IsNetworkConnected())
                {
                    // Offline check comes after the user confirms, so the dialog is still shown
                    // without a network.
                    Common.ShowError(Common.GetResource("WD_ERR_05"));
                    return;
                }

                //Display processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // Disables the page and shows the waiting text while the removal
                            // request is pending.
                            Common.SetPageEnable(this, false);
                            //Create waiting screen
                            mProcessingWindow = null;
                            mProcessingWindow = new ProcessingWindow();
                            mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                        })
                        );

                AppPreferences.GetLoginUserSeq();

                Action<bool, string> handler = null;
                // One-shot reply handler, built the same way as the one in CancelInviteGroup.
                handler = (result, errorMessage) => {

                    //Unregister event delegate
                    mGroupSettingController.OnResponseReceived -= handler;

                    //Close processing window
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                if (null != mProcessingWindow)
                                {
                                    Common.SetPageEnable(this, true);
                                    mProcessingWindow.CloseWindow();
                                }

                                //If Success
                                if (result)
                                {
                                    // A successful removal reloads the list from the server
                                    // instead of deleting the row locally.
                                    DisplayGroupSetting();
                                }

                                //If failed
                                else
                                {
                                    Common.ShowError(errorMessage);
                                }
                            })
                        );
                };

                //Event Registration
                mGroupSettingController.OnResponseReceived += handler;

                //Call updating subscribe group process
                Task.Run(() =>
                {
                    //Group Status
                    int memberUserSeq = mViewModel.DataSource[listIndex].GroupStatus.MemberUserSeq;

                    // Removes the selected row's member by MemberUserSeq. DeleteOrUnsubscribeGroup
                    // calls the same method with the login user's own row when a member leaves.
                    mGroupSettingController.UnsubscribeGroup(memberUserSeq);
                });
            }
        }

        /// <summary>
        /// Edit the group name
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event</param>
        private void OnClickReNameButton(object sender, RoutedEventArgs e)
        {
            // The first click enters edit mode and the second click commits through
            // ChangeEditButtonStyle(false).
            mIsEditMode = !mIsEditMode;
            ChangeEditButtonStyle(mIsEditMode);
        }

        /// <summary>
        /// Call the process of declining to join the group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickNotJoinButton(object sender, RoutedEventArgs e)
        {
            // The invitation row of the button becomes the selected one.
            listViewGroupSetting.SelectedItem = ((FrameworkElement)sender).DataContext;
            // NotJoinGroup reads SelectedIndex, so the selection must be set from the clicked
            // button's row before this call.
            NotJoinGroup();
        }
        /// <summary>
        /// Declines the invitation in the selected row. Its flow matches JoinGroup except for
        /// confirmation text WD_CHK_10 and the false flag passed to the controller.
        /// </summary>
        private void NotJoinGroup()
        {
            // No placeholder replacement here; the confirmation text is used as it is.
            int listIndex = listViewGroupSetting.SelectedIndex;
            string newMessage = Common.GetResource("WD_CHK_10");

            //If yes/no dialog return yes
            if (Common.ShowInformationWithOption(newMessage))
            {
                //Confirm the network connection status.
                if (!UtilNetwork.IsNetworkConnected())
                {
                    // Shown and left before any processing window, so the page stays usable.
                    Common.ShowError(Common.GetResource("WD_ERR_05"));
                    return;
                }

                //Display processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // Same disable-and-wait step as the other server actions.
                            Common.SetPageEnable(this, false);
                            //Create waiting screen
                            mProcessingWindow = null;
                            mProcessingWindow = new ProcessingWindow();
                            mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                        })
                        );

                //Define a function handler
                Action<bool, string> handler = null;
                // Unsubscribes itself, closes the waiting window, then reloads on success or shows
                // the controller's message on failure.
                handler = (result, errorMessage) => {

                    //Unregister event delegate
                    mGroupSettingController.OnResponseReceived -= handler;

                    //Close processing window
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                if (null != mProcessingWindow)
                                {
                                    Common.SetPageEnable(this, true);
                                    mProcessingWindow.CloseWindow();
                                }

                                //If Success
                                if (result)
                                {
                                    DisplayGroupSetting();
                                }

                                //If failed
                                else
                                {
                                    Common.ShowError(errorMessage);
                                }
                            })
                        );
                };

                //Event Registration
                mGroupSettingController.OnResponseReceived += handler;

                // Passes the whole GroupStatus of the selected invitation row. The false argument
                // marks this as declining rather than joining.
                Task.Run(() =>
                {
                    //Call the group join process
                    mGroupSettingController.JoinGroup(mViewModel.DataSource[listIndex].GroupStatus, false);
                });

            }
        }

        /// <summary>
        /// Call the JoinGroup process
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event</param>
        private void OnClickJoinButton(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row item, so selecting it makes SelectedIndex in
            // JoinGroup point at the clicked invitation.
            listViewGroupSetting.SelectedItem = ((FrameworkElement)sender).DataContext;
            JoinGroup();
        }

        /// <summary>
        /// Accepts the invitation in the selected row. It then redraws the current layout at once,
        /// before the reply arrives.
        /// </summary>
        private void JoinGroup()
        {
            // Captured before the dialog and later read on the worker thread to pick the
            // GroupStatus to send.
            int listIndex = listViewGroupSetting.SelectedIndex;
            string newMessage = Common.GetResource("WD_CHK_09");

            //If yes/no dialog return yes
            if (Common.ShowInformationWithOption(newMessage))
            {
                //Confirm the network connection status.
                if (!UtilNetwork.IsNetworkConnected())
                {
                    // No request is made and the invitation row stays as it is.
                    Common.ShowError(Common.GetResource("WD_ERR_05"));
                    return;
                }

                //Display processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // The page is disabled until the join reply arrives.
                            Common.SetPageEnable(this, false);
                            //Create waiting screen
                            mProcessingWindow = null;
                            mProcessingWindow = new ProcessingWindow();
                            mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                        })
                        );

                //Define a function handler
                Action<bool, string> handler = null;
                // On success DisplayGroupSetting refreshes mLoginUserGroupStatus from the server,
                // so the page moves to the member layout only then.
                handler = (result, errorMessage) => {

                    //Unregister event delegate
                    mGroupSettingController.OnResponseReceived -= handler;

                    //Close processing window
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                if (null != mProcessingWindow)
                                {
                                    Common.SetPageEnable(this, true);
                                    mProcessingWindow.CloseWindow();
                                }

                                //If Success
                                if (result)
                                {
                                    DisplayGroupSetting();
                                }

                                //If failed
                                else
                                {
                                    Common.ShowError(errorMessage);
                                }
                            })
                        );
                };

                //Event Registration
                mGroupSettingController.OnResponseReceived += handler;

                // The true argument marks this as accepting, in contrast to NotJoinGroup.
                Task.Run(() =>
                {
                    //Call the group join process
                    mGroupSettingController.JoinGroup(mViewModel.DataSource[listIndex].GroupStatus, true);
                });

                // The layout keeps the current status until the reply. On success, the reply's
                // DisplayGroupSetting then rebuilds the list and layout from the server.
                ChangeDisplayStyle(mLoginUserGroupStatus);
                // Any exception from refreshing the item views is only logged, and the method ends
                // normally.
                try
                {
                    listViewGroupSetting.Items.Refresh();
                }
                catch(Exception e1)
                {
                    Common.Log(e1.ToString());
                }
                

            }
        }
      
        /// <summary>
        /// Call the deleting the group or unsubscribe from the group process
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event</param>
        private void OnClickUnsubscribeGroupButton(object sender, RoutedEventArgs e)
        {
            // The confirmation text and the request both depend on mLoginUserGroupStatus, which is
            // read inside DeleteOrUnsubscribeGroup.
            DeleteOrUnsubscribeGroup();
        }

        /// <summary>
        /// Deleting the group or unscribe the group
        /// </summary>
        private void DeleteOrUnsubscribeGroup()
        {
            // Stays empty for the two not-joined statuses. In those cases the dialog is shown with
            // an empty text and, if confirmed, the task below sends no request.
            string messageShowWindow = "";
            // The administrator is asked about dissolving the group with WD_CHK_04. A member is
            // asked about leaving with WD_CHK_15.
            switch (mLoginUserGroupStatus)
            {
                case (int)USER_GROUP_STATUS.ADMIN:
                    {
                        //Dissolving group
                        messageShowWindow = Common.GetResource("WD_CHK_04");
                        break;
                    }
                case (int)USER_GROUP_STATUS.MEMBER:
                    {
                        //Leave from group
                        messageShowWindow = Common.GetResource("WD_CHK_15");
                        break;
                    }
                case (int)USER_GROUP_STATUS.NOT_JOIN_WITH_INVITATION:
                    {
                        break;
                    }
                case (int)USER_GROUP_STATUS.NOT_JOIN_WITHOUT_INVITATION:
                    {
                        break;
                    }
            }

            //If yes/no dialog return yes
            if (Common.ShowInformationWithOption(messageShowWindow))
            {
                //Confirm the network connection status.
                if (!UtilNetwork.IsNetworkConnected())
                {
                    // Leaves before the waiting window and handler are set up.
                    Common.ShowError(Common.GetResource("WD_ERR_05"));
                    return;
                }

                //Display processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // Same disable step as the other actions, with the waiting text
                            // WD_COMM_STATE_09.
                            Common.SetPageEnable(this, false);
                            mProcessingWindow = null;
                            //Create waiting screen
                            mProcessingWindow = new ProcessingWindow();
                            mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                        })
                        );

                //Define handler function
                Action<bool, string> handler = null;
                // Shared reply handler for both dissolving and leaving. Either success reloads the
                // list, which shows the state the server now reports.
                handler = (result, errorMessage) => {

                    //Unregister event delegate
                    mGroupSettingController.OnResponseReceived -= handler;

                    //Close processing window
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                if (null != mProcessingWindow)
                                {
                                    Common.SetPageEnable(this, true);
                                    mProcessingWindow.CloseWindow();
                                }

                                //If Success
                                if (result)
                                {
                                    DisplayGroupSetting();
                                }

                                //If failed
                                else
                                {
                                    Common.ShowError(errorMessage);
                                }
                            })
                        );
                };

                //Event Registration
                mGroupSettingController.OnResponseReceived += handler;

              Task.Run(() =>
              {
                  // The status is read again on the worker thread when the task runs, not at the
                  // time of the dialog.
                  if (mLoginUserGroupStatus == (int)USER_GROUP_STATUS.ADMIN)
                  {
                      // Dissolving sends the current group name and each-read flag held in the
                      // page fields.
                      mGroupSettingController.DeleteGroup(mGroupName, mEachReadFlag);
                  }
                  else if (mLoginUserGroupStatus == (int)USER_GROUP_STATUS.MEMBER)
                  {
                      //Get Login User Index
                      int index = GetLoginUserIndex();

                      //Group Status
                      int memberUserSeq = mViewModel.DataSource[index].GroupStatus.MemberUserSeq;

                      // The row comes from GetLoginUserIndex, which matches MemberUserSeq against
                      // the locally stored login UserSeq. With no match it falls back to row 0.
                      mGroupSettingController.UnsubscribeGroup(memberUserSeq);
                  }

              });
               
            }
        }

        /// <summary>
        /// Call the invite group process
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event</param>
        private void OnClickInviteButton(object sender, RoutedEventArgs e)
        {
            InviteGroup();
        }

        /// <summary>
        /// Opens the invitation window modally. The reload below runs whether the window sent
        /// invitations or not.
        /// </summary>
        private void InviteGroup()
        {
            InviteToGroupWindow inviteToGroupWindow = new InviteToGroupWindow();     // Display invitation window.
            try
            {
                // ShowDialog blocks until the window closes. Any exception is logged and the
                // reload still follows.
                inviteToGroupWindow.ShowDialog(); // Display invitation window and wait until closed.
            }
            catch(Exception e)
            {
                Common.Log(e.ToString());
            }

            //Refresh group setting display data.
            try
            {
                // Reloads unconditionally so newly invited members appear as rows with status
                // WD_h5_08. Exceptions are logged, not shown.
                DisplayGroupSetting();
            }
            catch (Exception e1)
            {
                Common.Log(e1.ToString());
            }
        }

        //Display group setting
        private void DisplayGroupSetting()
        //Group information obtain process
        {
            // Only forwards to GetGroupStatusData, which is the single path for filling the list.
            GetGroupStatusData();
        }

        //Group information obtain process
        private void GetGroupStatusData()
        {
            //Display processing window
            this.Dispatcher.Invoke(
                new Action(
                    () => {
                        // Disables the page before the fetch. When an action's reply handler calls
                        // this, that handler has already closed its own window just before.
                        Common.SetPageEnable(this, false);
                        //Create stand-by screen
                        mProcessingWindow = null;
                        mProcessingWindow = new ProcessingWindow();
                        mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                    })
                    );

            //Define a function handler
            Action<bool, string, GroupSettingController.USER_GROUP_STATUS, System.Collections.Generic.List<GroupStatus>> handler = null;
            // Receives the success flag, an API error code, the login user's role and the status
            // list. Like the other handlers, it removes itself on the first call.
            handler = (result, apiErrorCode, loginUserGroupStatus, groupStatusList) => {

                //Unregister event delegate
                mGroupSettingController.OnGetGroupStatusListFinished -= handler;

                //Close processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            if (null != mProcessingWindow)
                            {
                                Common.SetPageEnable(this, true);
                                mProcessingWindow.CloseWindow();
                            }

                            //if success
                            if (result == true)
                            {
                                // Stored before CreateDisplayData because that method and
                                // ChangeDisplayStyle both switch on this field. The controller's
                                // enum is cast to int and compared with the page's own enum
                                // values.
                                mLoginUserGroupStatus = (int)loginUserGroupStatus;
                                CreateDisplayData(groupStatusList);
                            }

                            //if failed
                            else
                            {
                                //Get error dialog message form API error code. 
                                string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                                // Falls back to the generic text WD_ERR_36 when the code maps to
                                // an empty message. mLoginUserGroupStatus and the list keep their
                                // previous state.
                                if (0 < errorMessage.Length)
                                {
                                    //Display error dialog
                                    Common.ShowError(errorMessage);
                                }
                                else
                                {
                                    //Display error dialog
                                    Common.ShowError(Common.GetResource("WD_ERR_36"));
                                }
                            }

                        })
                    );
            };

            //Event Registration
            mGroupSettingController.OnGetGroupStatusListFinished += handler;

            //Group status obtain process call
            Task.Run(() =>
            {
                //Obtain group member status
                mGroupSettingController.GetGroupStatusList();
            });
        }

        /// <summary>
        /// ViewModel structure generation
        /// </summary>
        /// <param name="groupStatusList">Group member status list</param>
        private void CreateDisplayData(System.Collections.Generic.List<GroupStatus> groupStatusList)
        {
            //Clear display data
            if (mViewModel.DataSource.Count > 0)
            {
                // Empties the bound collection before rows are added, so one reload never keeps
                // rows from the previous one.
                mViewModel.DataSource.Clear();
            }

            //Index of the administrator row
            int i = 0;
            // Each branch creates a fresh instance before filling it. Reusing one object would add
            // the same reference repeatedly to DataSource.
            ViewGroupSetting viewGroupSetting = new ViewGroupSetting();

            //Reset group name
            mGroupName = "";

            // An empty list adds no rows and leaves the list's DataContext as it was. The group
            // name box is still cleared below and the layout is still switched by role.
            if (groupStatusList.Count > 0)
            {
                switch (mLoginUserGroupStatus)
                {
                    //In the case of an administrator
                    case (int)USER_GROUP_STATUS.ADMIN:
                        // Name and flag come from entry 0 only. All entries are taken as
                        // describing the same group.
                        mGroupName = groupStatusList[0].GroupName;
                        mEachReadFlag = groupStatusList[0].EachReadFlag;
                        // Only the administrator branch syncs the toggle from the server; the
                        // member branch leaves the toggle as it is.
                        toggleButtonWithLabel.IsChecked = mEachReadFlag;
                        // With i fixed at 0, the administrator row is added once, before entry 0's
                        // member row. Example: entries {admin only, member A, member B} produce
                        // rows admin, A, B. If entry 0 also carries a member, the rows are admin,
                        // member0, and so on.
                        for (int j = 0; j < groupStatusList.Count; j++)
                        {
                            if (j == i)
                            {
                                viewGroupSetting = new ViewGroupSetting();
                                viewGroupSetting.GroupStatus = groupStatusList[j];
                                viewGroupSetting.Department = groupStatusList[j].AdminUserName;
                                viewGroupSetting.InvitationDate = "";
                                viewGroupSetting.MailAddress = groupStatusList[j].AdminMailAddress;
                                // The administrator row has no trash icon and no invitation date.
                                // Its status is WD_h5_06, which the trash handler ignores.
                                viewGroupSetting.TrashVisible = Visibility.Hidden;
                                viewGroupSetting.Status = Common.GetResource("WD_h5_06");
                                mViewModel.DataSource.Add(viewGroupSetting);
                            }
                            // Entries without a member address add no member row. This is how an
                            // entry that only carries the administrator is skipped after the first
                            // row.
                            if (!string.IsNullOrEmpty(groupStatusList[j].MemberMailAddress))
                            {
                                viewGroupSetting = new ViewGroupSetting();
                                viewGroupSetting.GroupStatus = groupStatusList[j];
                                viewGroupSetting.Department = groupStatusList[j].MemberUserName;
                                // InviteDate is passed through UtilDate.AddTimeZone before it is
                                // shown.
                                viewGroupSetting.InvitationDate = UtilDate.AddTimeZone(groupStatusList[j].InviteDate);
                                viewGroupSetting.MailAddress = groupStatusList[j].MemberMailAddress;
                                viewGroupSetting.TrashVisible = Visibility.Visible;
                                // JoinFlag "" becomes WD_h5_08, which the trash handler treats as
                                // an open invitation. "1" becomes WD_h5_07, a joined member. Any
                                // other value gets an empty status that the trash handler ignores.
                                if (groupStatusList[j].JoinFlag.Equals(string.Empty))
                                {
                                    viewGroupSetting.Status = Common.GetResource("WD_h5_08");
                                }
                                else if (groupStatusList[j].JoinFlag.Equals(APPROVED))
                                {
                                    viewGroupSetting.Status = Common.GetResource("WD_h5_07");
                                }
                                else viewGroupSetting.Status = "";

                                mViewModel.DataSource.Add(viewGroupSetting);
                            }
                        }
                        break;

                    //In the case of a member
                    case (int)USER_GROUP_STATUS.MEMBER:
                        // A member sees every member entry and no administrator row. Status is not
                        // set here, so none of the trash handler's branches match these rows.
                        mGroupName = groupStatusList[0].GroupName;
                        mEachReadFlag = groupStatusList[0].EachReadFlag;
                        for (int j = 0; j < groupStatusList.Count; j++)
                        {
                            viewGroupSetting = new ViewGroupSetting();
                            viewGroupSetting.GroupStatus = groupStatusList[j];
                            viewGroupSetting.Department = groupStatusList[j].MemberUserName;
                            viewGroupSetting.InvitationDate = UtilDate.AddTimeZone(groupStatusList[j].InviteDate);
                            viewGroupSetting.MailAddress = groupStatusList[j].MemberMailAddress;
                            viewGroupSetting.TrashVisible = Visibility.Visible;
                            mViewModel.DataSource.Add(viewGroupSetting);
                        }
                        break;

                    //In the csae of not joining (a certificated user)
                    case (int)USER_GROUP_STATUS.NOT_JOIN_WITH_INVITATION:
                        // An invited user has no group of their own yet, so the name box is
                        // emptied.
                        mGroupName = "";
                        for (int j = 0; j < groupStatusList.Count; j++)
                        {
                            viewGroupSetting = new ViewGroupSetting();
                            viewGroupSetting.GroupStatus = groupStatusList[j];
                            // Each entry is one invitation, shown by the inviting administrator's
                            // name and address. The row's GroupStatus is what JoinGroup and
                            // NotJoinGroup send back.
                            viewGroupSetting.Department = groupStatusList[j].AdminUserName;
                            viewGroupSetting.InvitationDate = UtilDate.AddTimeZone(groupStatusList[j].InviteDate);
                            viewGroupSetting.MailAddress = groupStatusList[j].AdminMailAddress;
                            viewGroupSetting.TrashVisible = Visibility.Hidden;
                            viewGroupSetting.Status = Common.GetResource("WD_h5_06");
                            // Tag keeps the row's position in the server list, for example 0, 1, 2
                            // for three invitations.
                            viewGroupSetting.Tag = j;
                            mViewModel.DataSource.Add(viewGroupSetting);
                        }
                        break;


                    //In the csae of not joining (a temporary user)
                    case (int)USER_GROUP_STATUS.NOT_JOIN_WITHOUT_INVITATION: 
                        // A user without a group or invitation gets no rows. The layout then hides
                        // the list and offers only the name box for creating a group.
                        mGroupName = "";
                        break;
                }
                
                //Specifies the ViewModel as a binding source
                listViewGroupSetting.DataContext = mViewModel;
            }

            //Set group name to text box group name
            textBoxGroupName.Text = mGroupName;

            //Set group setting display style
            ChangeDisplayStyle(mLoginUserGroupStatus);

        }

        //Change edit button style
        private void ChangeEditButtonStyle(bool isEditMode)
        {
            // Get user information from local database
            UserInformationController userInfoController = new UserInformationController();
            // Read from the local database once per call. The closures below use this same object,
            // to roll the name back or to save the new name after success.
            UserInformation userInformation = userInfoController.GetLoginUserInformation();

            // Entering edit mode enables the name box and disables the other controls, so nothing
            // else is sent while the name is being edited.
            if (isEditMode)
            {
                buttonEdit.Style = this.FindResource("buttonEditStyle") as Style;
                textBoxGroupName.IsEnabled = true;
                // SetDisplayEnable(false) covers the dissolve, invite, toggle and list controls;
                // the commit paths turn them back on.
                SetDisplayEnable(false);
            }

            else
            {
                buttonEdit.Style = this.FindResource("buttonNotEditStyle") as Style;
                textBoxGroupName.IsEnabled = false;

                // An empty box leaves mGroupName at its previous value; the role checks below then
                // report the empty name.
                if (!string.IsNullOrEmpty(textBoxGroupName.Text))
                {
                    mGroupName = textBoxGroupName.Text;
                }
                //Administrator
                if (mLoginUserGroupStatus == (int)USER_GROUP_STATUS.ADMIN)
                {
                    //Check whether or not group name is rewrite
                    if (string.IsNullOrEmpty(textBoxGroupName.Text))
                    {
                        //Display error dialog
                        Common.ShowError(Common.GetResource("WD_ERR_28"));
                        // The administrator's empty-name error re-enables the controls but leaves
                        // the box empty and edit mode off.
                        SetDisplayEnable(true);
                    }
                    else
                    {
                        //If yes/no dialog return yes
                        if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_18")))
                        {
                            //Confirm the network connection status.
                            if (!UtilNetwork.IsNetworkConnected())
                            {
                                // When offline, the text goes back to the locally stored name,
                                // nothing is sent and the controls are enabled again.
                                Common.ShowError(Common.GetResource("WD_ERR_05"));
                                // Offline: the locally stored name is put back in both the box and
                                // mGroupName, nothing is sent, and the controls are enabled again.
                                textBoxGroupName.Text = userInformation.GroupName;
                                mGroupName = userInformation.GroupName;
                                SetDisplayEnable(true);
                                return;
                            }

                            //Display processing window
                            this.Dispatcher.Invoke(
                                new Action(
                                    () => {
                                        Common.SetPageEnable(this, false);
                                        //Create standby screen
                                        mProcessingWindow = null;
                                        mProcessingWindow = new ProcessingWindow();
                                        mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                                    })
                                    );

                            //Define a function handler
                            Action<bool, string> handler = null;
                            handler = (result, errorMessage) => {

                                //Unregister event delegate
                                mGroupSettingController.OnResponseReceived -= handler;
                                
                                //Close processing window
                                this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            // Controls are re-enabled before the result is
                                            // checked, so they return on both success and failure.
                                            // On failure the edited text stays in the box.
                                            SetDisplayEnable(true);
                                            
                                            if (null != mProcessingWindow)
                                            {
                                                Common.SetPageEnable(this, true);
                                                mProcessingWindow.CloseWindow();
                                            }

                                            //If Success
                                            if (result)
                                            {
                                                //Update local database 
                                                userInformation.GroupName = mGroupName;
                                                // The local database copy is updated only after the
                                                // server accepts the change, so offline or failed
                                                // edits do not reach it.
                                                userInfoController.UpdateLocalDBUserInformation(userInformation);

                                                // Re-applies the flag that was sent together with
                                                // the name, before the reload redraws the list.
                                                toggleButtonWithLabel.IsChecked = mEachReadFlag;
                                                DisplayGroupSetting();
                                            }

                                            //If failed
                                            else
                                            {
                                                Common.ShowError(errorMessage);
                                            }
                                        })
                                    );
                            };

                            //Event Registration
                            mGroupSettingController.OnResponseReceived += handler;

                            Task.Run(() =>
                            {
                                //Call ChangeGroup process
                                mGroupSettingController.ChangeGroupInformation(mGroupName, mEachReadFlag);
                            });
                        }
                        else
                        {
                            // Choosing "no" in the dialog puts back the stored name and re-enables
                            // the controls, as the offline path does.
                            textBoxGroupName.Text = userInformation.GroupName;
                            mGroupName = userInformation.GroupName;
                            SetDisplayEnable(true);
                        }
                    }
                }

                //Creating group (not joining temporary user)
                else if (mLoginUserGroupStatus == (int)USER_GROUP_STATUS.NOT_JOIN_WITHOUT_INVITATION)
                {
                    //Check whether or not group name is rewrite
                    if (string.IsNullOrEmpty(textBoxGroupName.Text))
                    {
                        //Display error dialog
                        Common.ShowError(Common.GetResource("WD_ERR_28"));
                    }
                    else
                    {
                        //If yes/no dialog return yes
                        if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_16")))
                        {
                            //Confirm the network connection status.
                            if (!UtilNetwork.IsNetworkConnected())
                            {
                                // Returns before any request when offline.
                                Common.ShowError(Common.GetResource("WD_ERR_05"));
                                return;
                            }

                            //Display processing window
                            this.Dispatcher.Invoke(
                                new Action(
                                    () => {
                                        // Disables the page while the group is being created.
                                        Common.SetPageEnable(this, false);
                                        //Create stand-by screen
                                        mProcessingWindow = null;
                                        mProcessingWindow = new ProcessingWindow();
                                        mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));

                                    })
                                    );

                            //Define a function handler
                            Action<bool, string> handler = null;
                            handler = (result, errorMessage) => {

                                //Unregister event delegate
                                mGroupSettingController.OnResponseReceived -= handler;

                                //Close processing window
                                this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            if (null != mProcessingWindow)
                                            {
                                                Common.SetPageEnable(this, true);
                                                mProcessingWindow.CloseWindow();
                                            }

                                            // Re-enables the controls for both outcomes of the
                                            // create request.
                                            SetDisplayEnable(true);


                                                //If Success
                                                if (result)
                                            {
                                                //Update local database
                                                userInformation.GroupName = mGroupName;
                                                // The new name is stored locally. The reload that
                                                // follows should then report this user as
                                                // administrator and switch the layout.
                                                userInfoController.UpdateLocalDBUserInformation(userInformation);

                                                DisplayGroupSetting();
                                            }

                                            //If failed
                                            else
                                            {
                                                Common.ShowError(errorMessage);
                                                // A failed create clears the box. A later commit
                                                // with the empty box then stops at the WD_ERR_28
                                                // check.
                                                textBoxGroupName.Text = "";
                                            }
                                        })
                                    );
                            };

                            //Event Registration
                            mGroupSettingController.OnResponseReceived += handler;

                            // Creates the group with the name taken from the box when editing was
                            // committed.
                            Task.Run(() =>
                            {
                                //Call CreateGroup process
                                mGroupSettingController.CreateGroup(mGroupName);
                            });
                        }
                        else
                        {
                            // Choosing "no" keeps the typed name in the box and only re-enables
                            // the controls.
                            SetDisplayEnable(true);
                        }
                    }
                }
            }
        }

        //Group status (administrator, member, and not join)
        private void ChangeDisplayStyle(int groupStatus)
        {
            // Each role gets its own row and header styles, control visibility and name editing. A
            // value outside the four enum members changes nothing.
            switch (groupStatus)
            {
                //In the case of an administrator
                case (int)USER_GROUP_STATUS.ADMIN:
                    SetListViewVisible(true);
                    listViewGroupSetting.ItemContainerStyle = this.FindResource("listViewCreatorStyle") as Style;
                    gridViewHeader.ColumnHeaderContainerStyle = this.FindResource("gridViewColumnHeaderCreatorStyle") as Style;
                    // The administrator sees the authority panel, the dissolve button and the
                    // invite button, and may rename the group.
                    IsDisplayControls(Visibility.Visible, Visibility.Visible, Visibility.Visible);
                    IsEditGroupName(true);
                    break;

                //In the case of a member
                case (int)USER_GROUP_STATUS.MEMBER:
                    SetListViewVisible(true);
                    listViewGroupSetting.ItemContainerStyle = this.FindResource("listViewMemberStyle") as Style;
                    gridViewHeader.ColumnHeaderContainerStyle = this.FindResource("gridViewColumnHeaderMemberStyle") as Style;
                    // A member only gets the dissolve button, relabelled with WD_BTN_31. The same
                    // click handler then leaves the group, because DeleteOrUnsubscribeGroup
                    // chooses its action by status.
                    IsDisplayControls(Visibility.Hidden, Visibility.Visible, Visibility.Hidden);
                    IsEditGroupName(false);
                    //Change button dissolve content
                    SetButtonDissolveContent(Common.GetResource("WD_BTN_31"));
                    break;

                //In the case of a certificated user
                case (int)USER_GROUP_STATUS.NOT_JOIN_WITH_INVITATION:
                    // An invited user sees the invitation rows, styled with their join and decline
                    // buttons, and none of the group controls.
                    SetListViewVisible(true);
                    listViewGroupSetting.ItemContainerStyle = this.FindResource("listViewNotJoinStyle") as Style;
                    gridViewHeader.ColumnHeaderContainerStyle = this.FindResource("gridViewColumnHeaderNotJoinStyle") as Style;
                    IsEditGroupName(false);
                    IsDisplayControls(Visibility.Hidden, Visibility.Hidden, Visibility.Hidden);
                    break;

                //In the case of a temporary user
                case (int)USER_GROUP_STATUS.NOT_JOIN_WITHOUT_INVITATION:
                    // No list; the only action left is typing a name and committing it, which goes
                    // to the create branch of ChangeEditButtonStyle.
                    SetListViewVisible(false);
                    IsEditGroupName(true);
                    IsDisplayControls(Visibility.Hidden, Visibility.Hidden, Visibility.Hidden);               
                    break;            
            }
        }

        //Update group information
        private void UpdateGroup()
        {
            // Get user information from local database
            UserInformationController userInfoController = new UserInformationController();
            // Read here so the success handler can write the current mGroupName into the local
            // database.
            UserInformation userInformation = userInfoController.GetLoginUserInformation();

            //Display processing window
            this.Dispatcher.Invoke(
            new Action(
                () =>
                {
                    // Disables the page until the update reply arrives.
                    Common.SetPageEnable(this, false);
                    //Create standby screen
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_09"));
                })
                );

            //Define a function handler
            Action<bool, string> handler = null;
            // One-shot handler. On success it stores the name locally and reloads; on failure it
            // only shows the error.
            handler = (result, errorMessage) => {

                //Unregister event delegate
                mGroupSettingController.OnResponseReceived -= handler;

                //Close processing window
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            if (null != mProcessingWindow)
                            {
                                Common.SetPageEnable(this, true);
                                mProcessingWindow.CloseWindow();
                            }

                            //If Success
                            if (result)
                            {
                                //Update local database 
                                userInformation.GroupName = mGroupName;
                                // Writes mGroupName, unchanged by the toggle path, back to the
                                // local copy before the reload.
                                userInfoController.UpdateLocalDBUserInformation(userInformation);
                                DisplayGroupSetting();
                            }

                            //If failed
                            else
                            {
                                Common.ShowError(errorMessage);
                            }
                        })
                    );
            };

            //Event Registration
            mGroupSettingController.OnResponseReceived += handler;

            // Sends the current name together with the each-read flag that the toggle just
            // changed.
            Task.Run(() =>
            {
                //Call ChangeGroup process
                mGroupSettingController.ChangeGroupInformation(mGroupName, mEachReadFlag);
            });
        }
        //Get login user index
        private int GetLoginUserIndex()
        {
            // Get user information from local database
            UserInformationController userInfoController = new UserInformationController();
            UserInformation loginUserInformation = userInfoController.GetLoginUserInformation();

            // Linear search that returns the first row whose MemberUserSeq equals the locally
            // stored login UserSeq.
            for (int i = 0; i < mViewModel.DataSource.Count; i++)
            {
                if (mViewModel.DataSource[i].GroupStatus.MemberUserSeq == loginUserInformation.UserSeq)
                {
                    return i;
                }
            }

            // With no match the first row is returned. Its MemberUserSeq is then what the leave
            // request sends.
            return 0;
        }

        //Hide or display buttons 
        private void IsDisplayControls(Visibility authority, Visibility dissolve, Visibility invite)
        {
            // Takes the three visibilities in order: authority panel, dissolve button, invite
            // button.
            stackPanelAuthority.Visibility = authority;
            buttonDissolve.Visibility = dissolve;
            buttonInvite.Visibility = invite;
        }

        //Hide or display button for edit group name
        private void IsEditGroupName(bool isEdit)
        {
            if (isEdit)
            {
                // Visible or Collapsed, so when hidden the edit button gives up its layout space.
                buttonEdit.Visibility = Visibility.Visible;
            }
            else
            {
                buttonEdit.Visibility = Visibility.Collapsed;
            }
            // The box becomes read-only whenever the edit button is removed, independent of the
            // IsEnabled toggling done by ChangeEditButtonStyle.
            textBoxGroupName.IsReadOnly = !isEdit;
        }

        //Set dissolve button content 
        private void SetButtonDissolveContent(string content)
        {
            buttonDissolve.Content = content;
        }

        //Set list view visible on group setting page
        private void SetListViewVisible(bool isVisible)
        {
            // Uses Hidden rather than Collapsed, so the list keeps its space even when invisible.
            if (isVisible)
            {
                listViewGroupSetting.Visibility = Visibility.Visible;
            }
            else
            {
                listViewGroupSetting.Visibility = Visibility.Hidden;
            }
        }

        //Set display setting enable while change setting
        private void SetDisplayEnable(bool isEnabled)
        {
            // Covers the dissolve and invite buttons, the each-read toggle and the list. The name
            // box and edit button are handled separately by ChangeEditButtonStyle.
            buttonDissolve.IsEnabled = isEnabled;
            buttonInvite.IsEnabled = isEnabled;
            toggleButtonWithLabel.IsEnabled = isEnabled;
            listViewGroupSetting.IsEnabled = isEnabled;
        }

        //When the user toggles change in the toggle button
        private void OnClickedToggleButton(object sender, MouseButtonEventArgs e)
        {
            //Confirm the network connection status.
            if (!UtilNetwork.IsNetworkConnected())
            {
                // When offline the flag and the toggle stay unchanged and nothing is sent.
                Common.ShowError(Common.GetResource("WD_ERR_05"));
                return;
            }

            //The toggle is on
            if ((sender as ToggleButtonWithLabelControl).IsChecked)
            {
                // The new flag is the opposite of the control's IsChecked at the time of the
                // click. For example, IsChecked true gives a flag of false, which is then written
                // back to the toggle.
                mEachReadFlag = false;
            }

            //Th toggle is off
            else
            {
                mEachReadFlag = true;
            }
            // The toggle now shows the value that UpdateGroup is about to send.
            toggleButtonWithLabel.IsChecked = mEachReadFlag;

            // Sends the flag together with the current group name. On failure only the error is
            // shown and the toggle keeps its new position.
            UpdateGroup();
        }

        //When the user click enter in group name text box
        private void TextBoxGroupName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return is ignored while the box is empty, so the commit path is never reached with
            // an empty name from the keyboard.
            if (!String.IsNullOrEmpty(textBoxGroupName.Text))
            {
                // Return acts the same as the rename button: it flips edit mode and lets
                // ChangeEditButtonStyle commit or re-enter editing.
                if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
                {
                    mIsEditMode = !mIsEditMode;
                    ChangeEditButtonStyle(mIsEditMode);
                }
            }
        }
    }

}
