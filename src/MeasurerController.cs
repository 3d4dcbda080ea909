/*
 * Controller for the login user's measurers: it lists them, saves them, tells whether the saved
 * current measurer is the administrator, and asks the server to synchronize the user and measurer
 * tables. The lists always begin with an administrator entry built from the login user (UserID as
 * name, AdminIcon as icon), followed by rows from the measurer database. Saving reverses this:
 * element 0's icon goes into the user information and the rest go to the measurer table.
 * Synchronization results come back from ServerDataSynchronize into OnDatabaseSynchronizeFinished,
 * which turns error codes into messages before passing them to Delegate if one is set.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
	//---------------------------------------------------------------------------
	// 計測者に関する処理制御
	//---------------------------------------------------------------------------
	class MeasurerController : ServerDataSynchronize.ServerDataSyncDelegate
	{
		//--- インターフェース定義
		public interface MeasurerControllerDelegate
		{
			void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
		}

		//--- メンバ変数
		private MeasurerDatabaseManager mMeasurerDBManager;
		private UserInformationController mUserInfoController;
		private UserInformationDatabaseManager mUserDBManager;
		private SavedMeasurerController mSavedMeasurerController;
		private ServerDataSynchronize mServerDataSync;
		public MeasurerControllerDelegate Delegate;

		//--- コンストラクタ
		public MeasurerController()
		{
			this.mMeasurerDBManager = new MeasurerDatabaseManager();
			this.mUserInfoController = new UserInformationController();
			this.mSavedMeasurerController = new SavedMeasurerController();
			this.mUserDBManager = new UserInformationDatabaseManager();
			this.mServerDataSync = new ServerDataSynchronize();
		}

		//--- データベース同期要求
		public void SynchronizeDBRequest()
		{
			// ネットワーク接続チェック
			if (UtilNetwork.IsNetworkConnected() == false || AppPreferences.IsGuestUser() == true)
			{
				// ネットワーク未接続
				Delegate.OnDatabaseSynchronizeFinished(true, "");
				return;
			}
			// Offline or guest users are reported as a success with an empty message through
			// Delegate, with no null check, so callers set Delegate before calling; only the
			// online path registers this object as the sync delegate.
			this.mServerDataSync.Delegate = this;
			// The two table flags are OR'd into a single byte mask so both tables are requested at
			// once.
			this.mServerDataSync.SyncRequest(
				(byte)(this.mServerDataSync.DB_USER | this.mServerDataSync.DB_MEASURER));
		}

		//--- 計測者一覧取得
		public List<Measurer> GetMeasurer()
		{
			UserInformation userInfo = mUserInfoController.GetLoginUserInformation();

			// ログインユーザーの[user _seq] 、[del_flg]をWHERE句にして計測者を取得
			String condition = SearchCondition.JoinWithAndCondition(
				new List<String>()
				{
					SearchCondition.Equal("del_flg", 0),
					SearchCondition.Equal("user_seq", userInfo.UserSeq)
				});
			// Only rows with del_flg 0 that belong to the login user are fetched.
			List<Measurer> measurerList = mMeasurerDBManager.GetMeasurer(condition);
			List<Measurer> resultList = new List<Measurer>();

			//DBから最新の[Measurer]を読み込み、先頭にUserInformationに保存されている管理者を追加する
			Measurer measurer = new Measurer();
			// The administrator entry is always added at index 0, so the list has one more item
			// than the query returns; for example, two stored measurers give a list of three.
			measurer.UserSeq = userInfo.UserSeq;
			measurer.MeasurerName = userInfo.UserID;
			measurer.MeasurerIcon = userInfo.AdminIcon;
			resultList.Add(measurer);

			if (measurerList.Count > 0)
			{
				foreach (Measurer tmpMeasurer in measurerList)
				{
					resultList.Add(tmpMeasurer);
				}
			}
			return resultList;
		}

		//--- 計測者を保存する。
		public bool SaveMeasurer(List<Measurer> measurerList)
		{
			if (measurerList == null)
			{
				// A null list is treated as nothing to save and counts as success.
				return true;
			}

			// 一覧から先頭の計測者を管理者として保存する。
			if (measurerList.Count > 0)
			{
				// Only element 0's icon is written to the user information; its name is not saved.
				UserInformation info = mUserInfoController.GetLoginUserInformation();
				info.AdminIcon = measurerList[0].MeasurerIcon;
				mUserDBManager.SaveUserInformation(info);
			}

			// 残りの計測者を保存する。
			if (measurerList.Count > 1)
			{
				// Elements from index 1 onward are copied; a list of three saves items 1 and 2. If
				// the list holds only the administrator entry, the result is true after saving the
				// user information.
				List<Measurer> inputList = new List<Measurer>();
				for (int i = 1; i < measurerList.Count; i++)
				{
					inputList.Add(measurerList[i]);
				}
				return mMeasurerDBManager.SaveInputMeasurer(inputList);
			}
			return true;
		}

		//--- 現在選択されている計測者が管理者かどうかを判断する
		public bool IsNowAdministrator()
		{
			UserInformation userInfo = mUserInfoController.GetLoginUserInformation();
			SavedMeasurer saveMeasurer =
				mSavedMeasurerController.GetSavedMeasurer(userInfo.UserSeq);
			// The saved measurer's name is compared with element 0's name, which is the login
			// user's UserID, so only the administrator entry counts.
			List<Measurer> resultList = this.GetMeasurer();
			if (resultList == null)
			{
				return false;
			}
			if (resultList.Count == 0)
			{
				return false;
			}
			// A saved measurer with no name is treated as not the administrator.
			if (saveMeasurer.MeasurerName != null)
			{
				if (saveMeasurer.MeasurerName.Equals(resultList[0].MeasurerName) == true)
				{
					return true;
				}
			}
			return false;
		}

		//--- 計測者一覧取得（削除された計測者も含む）
		public List<Measurer> GetMeasurerAll()
		{
			UserInformation userInfo = mUserInfoController.GetLoginUserInformation();

			// ログインユーザーの[user _seq] をWHERE句にして計測者を取得
			String condition = SearchCondition.JoinWithAndCondition(
				new List<String>()
				{
					SearchCondition.Equal("user_seq", userInfo.UserSeq)
				});
			// Same as GetMeasurer but without the del_flg filter, so deleted measurers are
			// included after the administrator entry.
			List<Measurer> measurerList = mMeasurerDBManager.GetMeasurer(condition);
			List<Measurer> resultList = new List<Measurer>();

			//DBから最新の[Measurer]を読み込み、先頭にUserInformationに保存されている管理者を追加する
			Measurer measurer = new Measurer();
			measurer.UserSeq = userInfo.UserSeq;
			measurer.MeasurerName = userInfo.UserID;
			measurer.MeasurerIcon = userInfo.AdminIcon;
			resultList.Add(measurer);

			if (measurerList.Count > 0)
			{
				foreach (Measurer tmpMeasurer in measurerList)
				{
					resultList.Add(tmpMeasurer);
				}
			}
			return resultList;
		}

		public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
		{
			if (result == true)
			{
				if (this.CheckDelegateMethodIsImplemented() == true)
				{
					Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
				}
				return;
			}
			// A failure code is turned into a message; if the lookup returns an empty string, the
			// generic WD_ERR_18 resource is passed instead. A success is forwarded with the
			// original code unchanged.
			string message = ApiManager.GetApiErrorMessage(apiErrorCode);
			if (message.Length > 0)
			{
				if (this.CheckDelegateMethodIsImplemented() == true)
				{
					Delegate.OnDatabaseSynchronizeFinished(result, message);
				}
				return;
			}
			if (this.CheckDelegateMethodIsImplemented() == true)
			{
				Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
			}
		}

		//--- メソッド実装確認
		public bool CheckDelegateMethodIsImplemented()
		{
			if (this.Delegate == null)
			{
				return false;
			}
			return true;
		}
	}
}
