/*
 * Lets the user move selected measurement points into another measurement set. Move first checks
 * the selection, the network (skipped for guest users) and a confirmation. It then runs a sync, a
 * duplicate-name check, a save of the points with the new set, and a second sync. The controller
 * reports each sync through OnDatabaseSynchronizeFinished, and mIsSyncBeforeMoving says which
 * stage has finished. A progress window steps through 0, 10, 33, 66 and 100. On success the owner
 * gets the destination's index and the window closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace LumitesterSC
{
    public partial class SelectMeasurementSetWindow : Window, MeasurementPointController.MeasurementPointControllerDelegate
    {
        /// <summary>
        /// Implemented by the owner, which receives the destination set's position in Items once
        /// the move is done.
        /// </summary>
        public interface SelectMeasurementSetWindowDelegate
        {
            void OnCompletedMeasurementSetMoved(int selectedIndex);
        }

        private ProgressBarWindow mProgressBarWindow = null;
        private MeasurementPointController mController;
        private List<ViewPoint> mSelectedPoints;
        private string mSelectedSet;
        /// <summary>
        /// Must be set before a move finishes, since HandlePostMoveSyncCompleted calls it without a
        /// null check.
        /// </summary>
        public SelectMeasurementSetWindowDelegate Delegate;
        public ObservableCollection<string> Items { get; set; }
        /// <summary>
        /// True while waiting on the first sync and false for the second. Each request sets it
        /// first so the callback picks the right stage.
        /// </summary>
        private bool mIsSyncBeforeMoving;
        private readonly byte MOVING_PROGRESS_START = 0;
        private readonly byte MOVING_PROGRESS_SYNC_START = 10;
        private readonly byte MOVING_PROGRESS_SYNC_FINISH = 33;
        private readonly byte MOVING_PROGRESS_DB_UPDATE_FINISH = 66;
        private readonly byte MOVING_PROGRESS_MOVE_COMPLETE = 100;
        /// <summary>
        /// Points whose Deleteflag equals this value are treated as deleted and ignored by the
        /// duplicate check.
        /// </summary>
        private const int DELETE_CHECK_ON = 1;

        public SelectMeasurementSetWindow(List<string> pointSets, List<ViewPoint> selectedPoints)
        {
            InitializeComponent();
            mController = new MeasurementPointController();
            mController.Delegate = this;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Items = new ObservableCollection<string>(pointSets);
            mSelectedPoints = selectedPoints;
            // Setting DataContext to the window itself lets bindings in its markup reach Items.
            DataContext = this;
        }

        private void ButtonMove_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxMeasurementSet.SelectedItem == null)
            {
                HandleError(Common.GetResource("WD_ERR_61", null));
                return;
            }
            if (!UtilNetwork.IsNetworkConnected() && !AppPreferences.IsGuestUser())
            {
                HandleError(Common.GetResource("WD_ERR_05", null));
                return;
            }
            if (!Common.ShowInformationWithOption(Common.GetResource("WD_CHK_30", null)))
            {
                RestoreListBoxFocus();
                return;
            }

            // Saved here because the later sync callbacks, the save and the final index lookup all
            // read it.
            mSelectedSet = listBoxMeasurementSet.SelectedItem as string;
            StartMovingProcess();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartMovingProcess()
        {
            try
            {
                DisplayProgressBarDialog(true);
                mProgressBarWindow.SetProgressBar(MOVING_PROGRESS_START);
                // Set before the request so the completion callback goes to
                // HandlePreMoveSyncCompleted.
                mIsSyncBeforeMoving = true;
                mController.SynchronizeDBRequest();
                mProgressBarWindow.SetProgressBar(MOVING_PROGRESS_SYNC_START);
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
                HandleError();
            }
        }

        /// <summary>
        /// Collects the names of the login user's non-deleted points in the destination set into a
        /// hash set. It then reports whether any non-deleted selected point has one of those names.
        /// If the destination has A and B and the selection has B, the result is true.
        /// </summary>
        private bool IsPointNameDuplicateInDestination()
        {
            int userId = AppPreferences.GetLoginUserSeq();
            var destinationPoints = mController.GetMeasurePointList(userId, mSelectedSet, null)
                    .Where(p => p.Deleteflag != DELETE_CHECK_ON)
                    .Select(p => p.Point)
                    .ToHashSet();
            if (mSelectedPoints
                .Where(p => p.MeasurementPoint.Deleteflag != DELETE_CHECK_ON && destinationPoints.Contains(p.Point))
                .ToList()
                .Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after the first sync succeeds. A duplicate name or a failed save stops the move
        /// before the second sync.
        /// </summary>
        private void HandlePreMoveSyncCompleted()
        {
            mProgressBarWindow.SetProgressBar(MOVING_PROGRESS_SYNC_FINISH);
            if (IsPointNameDuplicateInDestination())
            {
                HandleError(Common.GetResource("WD_ERR_62", null));
                return;
            }
            if (!UpdateDatabase())
            {
                HandleError();
                return;
            }
            mProgressBarWindow.SetProgressBar(MOVING_PROGRESS_DB_UPDATE_FINISH);
            // The flag is cleared before the second request, so its callback goes to
            // HandlePostMoveSyncCompleted.
            mIsSyncBeforeMoving = false;
            mController.SynchronizeDBRequest();
        }

        private void HandlePostMoveSyncCompleted()
        {
            mProgressBarWindow.SetProgressBar(MOVING_PROGRESS_MOVE_COMPLETE);
            Dispatcher.Invoke(() =>
            {
                DisplayProgressBarDialog(false);
                // mSelectedSet came from the list selection, so it is normally found among Items.
                int selectedIndex = Items.IndexOf(mSelectedSet);
                Delegate.OnCompletedMeasurementSetMoved(selectedIndex);
                Close();
            });
        }

        /// <summary>
        /// Assigns the destination set to each selected point's own MeasurementPoint object before
        /// saving, so the caller's objects change even if the save later fails. An empty selection
        /// returns true without saving. An exception is logged and reported as false.
        /// </summary>
        private bool UpdateDatabase()
        {
            try
            {
                List<MeasurementPoint> selectedMeasurementPoints = new List<MeasurementPoint>();
                foreach (ViewPoint item in mSelectedPoints)
                {
                    item.MeasurementPoint.Set = mSelectedSet;
                    selectedMeasurementPoints.Add(item.MeasurementPoint);
                }
                if (selectedMeasurementPoints.Any())
                {
                    mController.SaveMeasurementPoint(selectedMeasurementPoints);
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
                return false;
            }
        }

        private void DisplayProgressBarDialog(bool isShow)
        {
            Dispatcher.Invoke(() =>
            {
                if (isShow)
                {
                    // Each show creates a new progress window, and hiding closes the most recent
                    // one.
                    mProgressBarWindow = new ProgressBarWindow();
                    mProgressBarWindow?.Show();
                }
                else
                {
                    mProgressBarWindow?.Close();
                }
            });
        }

        /// <summary>
        /// A null message falls back to the WD_ERR_18 text. Each error also closes the progress
        /// window, which ends the move.
        /// </summary>
        private void HandleError(string message = null)
        {
            Dispatcher.Invoke(() =>
            {
                RestoreListBoxFocus();
                Common.ShowError(message ?? Common.GetResource("WD_ERR_18", null), "");
                DisplayProgressBarDialog(false);
            });
        }

        private void RestoreListBoxFocus()
        {
            Activate();
            listBoxMeasurementSet.Focus();
        }

        /// <summary>
        /// On failure, the controller's own message, if any, is placed on a line above the
        /// WD_ERR_57 text.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            if (!result)
            {
                string msg = "";
                if (string.IsNullOrEmpty(errorMessage))
                {
                    msg = Common.GetResource("WD_ERR_57", null);
                }
                else
                {
                    msg = errorMessage + "\n" + Common.GetResource("WD_ERR_57", null);
                }
                HandleError(msg);
                return;
            }

            if (mIsSyncBeforeMoving)
            {
                HandlePreMoveSyncCompleted();
            }
            else
            {
                HandlePostMoveSyncCompleted();
            }
        }
    }
}
