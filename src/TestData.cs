/*
 * Fills the local stores with sample data and logs UtilDate results. TestUserDB is the entry
 * point: it stores a login user sequence in preferences and saves the user record, then runs the
 * measurer, measurement point, group user and notice seeders, which read that sequence back from
 * AppPreferences. The plan and bulk point methods build larger sets of points and a 200-point test
 * course and are not run by TestUserDB. Neither are the instance methods for saved measurers,
 * accounts and the date utility log.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
	/// <summary>
	/// テスト用データを生成
	/// </summary>
	class TestData : UserInformationController
	{
		/// <summary>
		/// ローカルDBにテストデータを作成する
		/// </summary>
		public static void TestUserDB()
		{
			UserInformationController userController = new UserInformationController();
			
			UserInformation user = new UserInformation();

			user.MailAddress = "testuser@sample.example";
			user.UserID = "関西工場";
			user.GroupName = "国内旗艦工場";
			user.DeleteFlag = 0;

			user.Company = "サンプル商事";
			user.Department = "関西カンパニー";
			user.CountryKbn = 5;

			// This fixed sequence number becomes the login user sequence that every later seeder
			// reads.
			user.UserSeq = 10004;
			user.Password = "PASSWORD_PLACEHOLDER";
			
			// This is stored before the database write and before the other seeders run, because
			// each of them calls AppPreferences.GetLoginUserSeq to tag its rows.
			AppPreferences.SaveLoginUserSeq(user.UserSeq);


			UserInformationDatabaseManager dbManager = new UserInformationDatabaseManager();
			// The follow-up seeders run whether or not this save succeeds; only the log line
			// depends on it.
			bool isSaved = dbManager.SaveUserInformation(user);
			if (isSaved)
			{
				Common.Log("ローカルDB：ユーザー情報更新");
				SavedMeasurerController measurerController = new SavedMeasurerController();
				SavedMeasurer measurer = new SavedMeasurer();
				measurer.UserSeq = user.UserSeq;
				measurer.MeasurerName = Common.GetResource("WD_r5_02");
			}

			// Order matters for TestGroupUserDB, which loads the login user record saved above and
			// reads its UserSeq and UserID.
			TestMeasurerDB();
			TestMeasurementPointDB();

			TestGroupUserDB();

			TestNoticeDB();
		}

		/// <summary>
		/// 連続測定者にテストデータ追加
		/// </summary>
		public static void TestMeasurerDB()
		{
			MeasurerController controller = new MeasurerController();
			List<Measurer> measurers = new List<Measurer>();
			UserInformationController userInfoController = new UserInformationController();
			userInfoController.GetLoginUserInformation();
			// Every measurer belongs to the login user sequence set by TestUserDB.
			int loginUserSeq = AppPreferences.GetLoginUserSeq();
			Measurer measurer = new Measurer();
			measurer.UserSeq = loginUserSeq;
			measurer.MeasurerName = "バイトA";
			measurer.MeasurerIcon = "ic_factoryworker.png";
			measurer.DeleteFlag = 0;
			// Six entries go into one SaveMeasurer call: three names, each added twice with the
			// same icon.
			measurers.Add(measurer);

			measurer = new Measurer();
			measurer.UserSeq = loginUserSeq;
			measurer.MeasurerName = "バイトB";
			measurer.MeasurerIcon = "ic_factorymanager.png";
			measurer.DeleteFlag = 0;
			measurers.Add(measurer);

			measurer = new Measurer();
			measurer.UserSeq = loginUserSeq;
			measurer.MeasurerName = "バイトC";
			measurer.MeasurerIcon = "ic_factoryworker.png";
			measurer.DeleteFlag = 0;
			measurers.Add(measurer);

			measurer = new Measurer();
			measurer.UserSeq = loginUserSeq;
			measurer.MeasurerName = "バイトA";
			measurer.MeasurerIcon = "ic_factoryworker.png";
			measurer.DeleteFlag = 0;
			measurers.Add(measurer);

			measurer = new Measurer();
			measurer.UserSeq = loginUserSeq;
			measurer.MeasurerName = "バイトB";
			measurer.MeasurerIcon = "ic_factorymanager.png";
			measurer.DeleteFlag = 0;
			measurers.Add(measurer);

			measurer = new Measurer();
			measurer.UserSeq = loginUserSeq;
			measurer.MeasurerName = "バイトC";
			measurer.MeasurerIcon = "ic_factoryworker.png";
			measurer.DeleteFlag = 0;
			measurers.Add(measurer);

			// The list is saved as a batch, then read back through GetMeasurer.
			controller.SaveMeasurer(measurers);
			controller.GetMeasurer();
		}

		/// <summary>
		/// 測定ポイントにテストデータ追加
		/// </summary>
		public static void TestMeasurementPointDB()
		{
			MeasurementPointController controller = new MeasurementPointController();

			int loginUserSeq = AppPreferences.GetLoginUserSeq();
			// The existing points are fetched first so that the save below writes them together
			// with the new one.
			List<MeasurementPoint> pointList = controller.GetMeasurementPointList(loginUserSeq);

			// An empty list skips the scan and always gets the new point.
			if (pointList.Count > 0)
			{
				foreach (MeasurementPoint item in pointList)
				{
					if (item.RefValue1 == 100.05F) // 基準値1が100.05の測定点がある場合は戻る
						return;
				}
			}
			// One sample point with reference values 200 and 400 is appended to the fetched list.
			MeasurementPoint point = new MeasurementPoint();
			point.UserSeq = loginUserSeq;
			point.Set = "厨房1";
			point.Point = "包丁1";
			point.Photo = "ic_knife.png";
			point.RefValue1 = 200;
			point.RefValue2 = 400;
			point.Deleteflag = 0;
			pointList.Add(point);

			// Saves the fetched points plus the new one in a single call.
			controller.SaveMeasurementPoint(pointList);

			controller.SaveMeasurementPoint(pointList);
		}

		/// <summary>
		/// 200測定点のTestPlanを登録する
		/// </summary>
		/// <param name="pointList"></param>
		public static void TestPlanData(List<MeasurementPoint> pointList)
		{
			// pointList needs at least 200 entries, because indexes 0 to 199 are read directly and
			// a shorter list throws ArgumentOutOfRangeException.
			List<TestCoursePoint> course = new List<TestCoursePoint>();
			for (int i = 0; i < 200; i++)
			{
				TestCoursePoint testCoursePoint = new TestCoursePoint();
				testCoursePoint.Point = pointList[i];
				// The course refers to each point by its ServerID, and Index keeps the list order
				// from 0 to 199.
				testCoursePoint.PointSeqNo = pointList[i].ServerID;
				testCoursePoint.RowId = 0;
				testCoursePoint.Index = i;
				course.Add(testCoursePoint);
			}

			TestCourse testCourse = new TestCourse();
			testCourse.MeasurementPointList = course;
			// The course header values are fixed; the same login user sequence fills both the
			// owner and the measurer fields.
			testCourse.AdminFlag = 1;
			testCourse.DisplayName = "TESTPLAN";
			testCourse.Name = "TESTPLAN";
			testCourse.SendFlag = 1;
			testCourse.UserSeqNo = AppPreferences.GetLoginUserSeq();
			testCourse.RowId = 0;
			testCourse.TestCourseSeqNo = 0;
			testCourse.MeasurerSeqNo = AppPreferences.GetLoginUserSeq();

			List<TestCourse> courses = new List<TestCourse>();
			courses.Add(testCourse);

			TestCourseController tcController = new TestCourseController();
			// The single-course list is handed to the controller in one call.
			tcController.updateTestCourseList(courses);
		}


		/// <summary>
		/// 300測定ポイント作成
		/// </summary>
		public static void TestPlanPointData()
		{
			MeasurementPointController controller = new MeasurementPointController();

			int loginUserSeq = AppPreferences.GetLoginUserSeq();
			MeasurerController measurerController = new MeasurerController();

			List<MeasurementPoint> list = new List<MeasurementPoint>();
			// Builds 300 points in one set, named PLAN POINT1 to PLAN POINT300, with DisplayName 1
			// to 300 and reference values 0 and 1. That is enough input for the 200 entries
			// TestPlanData reads.
			for (int i = 1; i <= 300; i++)
			{
				MeasurementPoint point = new MeasurementPoint();
				point.UserSeq = loginUserSeq;
				point.Set = "PLAN200種類";
				point.Point = "PLAN POINT" + i.ToString();
				point.RefValue1 = 0;
				point.RefValue2 = 1;
				point.Deleteflag = 0;
				point.Photo = "ic_knife.png";
				point.DisplayName = i.ToString();
				list.Add(point);
			}
			// 測定ポイントを保存する
			controller.SaveMeasurementPoint(list);
		}

		/// <summary>
		/// 100set作成
		/// </summary>
		public static void TestSet100Data()
		{
			MeasurementPointController controller = new MeasurementPointController();

			int loginUserSeq = AppPreferences.GetLoginUserSeq();
			MeasurerController measurerController = new MeasurerController();

			List<MeasurementPoint> list = new List<MeasurementPoint>();
			// Ten points per set across 100 sets gives 1000 points; Set runs from 1 to 100 and
			// Point from 1 to 10, so point names repeat only across sets.
			for (int i = 1; i <= 100; i++)
			{
				for (int j = 1; j <= 10; j++)
				{
					MeasurementPoint point = new MeasurementPoint();
					point.UserSeq = loginUserSeq;
					point.Set = i.ToString();
					point.Point = j.ToString();
					point.RefValue1 = 0;
					point.RefValue2 = 1;
					point.Deleteflag = 0;
					point.Photo = "ic_knife.png";
					list.Add(point);
				}
			}
			// 測定ポイントを保存する
			controller.SaveMeasurementPoint(list);
		}

		/// <summary>
		/// 複数人説明作成用グループテストデータ挿入
		/// </summary>
		public static void TestGroupUserDB()
		{
			GroupUserDatabaseManager dbManager = new GroupUserDatabaseManager();

			List<GroupUser> newList = new List<GroupUser>();

			int seq = AppPreferences.GetLoginUserSeq();

			UserInformationController control = new UserInformationController();
			// The login user record must exist, as TestUserDB arranges by saving it before calling
			// here, because its UserSeq and UserID are read directly.
			UserInformation userInfo = control.GetLoginUserInformation();

			GroupUser newUser;

			// The first group member is the login user itself, linked to itself through
			// LoginUserSeq.
			newUser = new GroupUser();
			newUser.LoginUserSeq = userInfo.UserSeq;
			newUser.UserSeq = userInfo.UserSeq;
			newUser.UserName = userInfo.UserID;
			newList.Add(newUser);

			newUser = new GroupUser();
			newUser.LoginUserSeq = userInfo.UserSeq;
			// Three more members use the fixed sequences 2, 3 and 4, all linked to the login user.
			newUser.UserSeq = 2;
			newUser.UserName = "関西工場";
			newList.Add(newUser);

			newUser = new GroupUser();
			newUser.LoginUserSeq = userInfo.UserSeq;
			newUser.UserSeq = 3;
			newUser.UserName = "中部工場";
			newList.Add(newUser);

			newUser = new GroupUser();
			newUser.LoginUserSeq = userInfo.UserSeq;
			newUser.UserSeq = 4;
			newUser.UserName = "関東工場";
			newList.Add(newUser);

			// Each member is added with its own call, not as a batch.
			for (int i = 0; i < newList.Count; i++)
			{
				dbManager.AddGroupUser(newList[i]);
			}
		}

		/// <summary>
		/// お知らせ機能用テストデータ挿入
		/// </summary>
		public static void TestNoticeDB()
		{
		}

		public void TestSavedMeasurerDB()
		{
			// Saves one measurer that carries only a name; every other field keeps its default.
			SavedMeasurerController controller = new SavedMeasurerController();

			SavedMeasurer savedMeasurer = new SavedMeasurer();
			savedMeasurer.MeasurerName = "AAA";

			controller.SaveMeasurer(savedMeasurer);

		}
		public void TestAccountDB()
		{
			AccountController controller = new AccountController();

			Account account = new Account();
			account.MailAddress = "AAA@AAA";

			controller.SaveAccount(account);
			List<Account> list = controller.GetAccount();
			// Reads the first stored account; an empty list from GetAccount throws here.
			Account a = list[0];
		}

		/// <summary>
		/// UtilDateMain
		/// </summary>
		public void UtilDateTest()
		{
			// Writes each UtilDate result to the log under a label, with separator lines between
			// groups.
			Common.Log("---------------------");
			Common.Log("UtilDateTest Start");
			Common.Log("---------------------");

			Common.AddLog("GetGregorianLocalNowString", UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.Log("---------------------");

			Common.AddLog("GetGregorianUtcNowString", UtilDate.GetGregorianUtcNowString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.Log("---------------------");

			byte[] byteArray = UtilDate.GetGregorianLocalNowByteArray();
			Common.AddLog("GetGregorianLocalNowByteArray", string.Join(" ", byteArray));
			Common.Log("---------------------");

			Common.AddLog("GetTimeZoneOffset", UtilDate.GetTimeZoneOffset());
			Common.Log("---------------------");

			// Most conversions run twice, on date strings that differ only in the year, 2021 or
			// 2564.
			Common.AddLog("AddTimeZone 2021-04-27", UtilDate.AddTimeZone("2021-04-27"));
			Common.AddLog("AddTimeZone 2564-04-27", UtilDate.AddTimeZone("2564-04-27"));

			Common.AddLog("AddTimeZone 2021-04/27 10:10:10.111", UtilDate.AddTimeZone("2021-04-27 10:10:10.111"));
			Common.AddLog("AddTimeZone 2564-04/27 10:10:10.111", UtilDate.AddTimeZone("2564-04-27 10:10:10.111"));
			Common.Log("---------------------");

			Common.AddLog("DateCultureTimeNow", UtilDate.DateCultureTimeNow().ToString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.Log("---------------------");


			// GetDateTimeString takes the year, month, day, hour, minute and second as separate
			// integers.
			Common.AddLog("GetDateTimeString 2021-04-27 10:10:10", UtilDate.GetDateTimeString(2021, 4, 27, 10, 10, 10));
			Common.AddLog("GetDateTimeString 2564-04-27 10:10:10", UtilDate.GetDateTimeString(2564, 4, 27, 10, 10, 10));
			Common.Log("---------------------");


			Common.AppLog("LocalTimezone ", UtilDate.LocalTimezone());
			Common.Log("---------------------");

			Common.AddLog("GetGregorianLocalNowString ", UtilDate.GetGregorianLocalNowString());
			Common.Log("---------------------");

			Common.AddLog("GetGregorianUtcNowString ", UtilDate.GetGregorianUtcNowString());
			Common.Log("---------------------");

			Common.AddLog("GetGregorianMinValue ", UtilDate.GetGregorianMinValue());
			Common.Log("---------------------");

			Common.AddLog("ConvertToLocalTimeFromUtcTime 2021-04-27 10:10:10.111", UtilDate.ConvertToLocalTimeFromUtcTime("2021-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.AddLog("ConvertToLocalTimeFromUtcTime 2564-04-27 10:10:10.111", UtilDate.ConvertToLocalTimeFromUtcTime("2564-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.Log("---------------------");

			Common.AddLog("ConvertToUtcTimeFromLocalTime 2021/04/27 10:10:10.111", UtilDate.ConvertToUtcTimeFromLocalTime("2021-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.AddLog("ConvertToUtcTimeFromLocalTime 2564/04/27 10:10:10.111", UtilDate.ConvertToUtcTimeFromLocalTime("2564-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.Log("---------------------");

			// The success flags are discarded; only the parsed values are logged.
			UtilDate.TryParseDateTime("2021-04-27 10:10:10.111", out DateTime dt1);
			UtilDate.TryParseDateTime("2564-04-27 10:10:10.111", out DateTime dt2);
			Common.AddLog("TryParseDateTime 2021-04/27 10:10:10.111", dt1.ToString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.AddLog("TryParseDateTime 2021-04/27 10:10:10.111", dt2.ToString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF));
			Common.Log("---------------------");

			Common.AddLog("ConvertToFormatFromMMddHHmmssfff 2021-04/27 10:10:10.111", UtilDate.ConvertToFormatFromMMddHHmmssfff("2021-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSS));
			Common.AddLog("ConvertToFormatFromMMddHHmmssfff 2564-04/27 10:10:10.111", UtilDate.ConvertToFormatFromMMddHHmmssfff("2564-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSS));
			Common.Log("---------------------");

			Common.AddLog("ConvertToFormatAddDaysFromMMddHHmmssfff 2021-04-27 10:10:10.111 + 1day", UtilDate.ConvertToFormatAddDaysFromMMddHHmmssfff("2021-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSS, 1));
			Common.AddLog("ConvertToFormatAddDaysFromMMddHHmmssfff 2564-04-27 10:10:10.111 + 2day", UtilDate.ConvertToFormatAddDaysFromMMddHHmmssfff("2564-04-27 10:10:10.111", UtilDate.FORMAT_YYYYMMDDHHMMSS, 2));
			Common.Log("---------------------");


			Common.AddLog("DateTimeWithTimezoneString", UtilDate.DateTimeWithTimezoneString());
			Common.Log("---------------------");

			// The same input strings go through the local-to-UTC and the UTC-to-local conversions,
			// so the log shows both directions side by side.
			Common.AddLog("ToStringFromLocalToUTC 2021-04-27 10:10:10", UtilDate.ConvertFromInputLocalTimeToUTCTime("2021-04-27 10:10:10"));
			Common.AddLog("ToStringFromLocalToUTC 2564-04-27 10:10:10", UtilDate.ConvertFromInputLocalTimeToUTCTime("2564-04-27 10:10:10"));
			Common.Log("---------------------");

			Common.AddLog("ToStringFromUtcToLocal 2021-04-27 10:10:10", UtilDate.ConvertFromUtcToLocal("2021-04-27 10:10:10", UtilDate.FORMAT_YYYYMMDDHHMMSS));
			Common.AddLog("ToStringFromUtcToLocal 2564-04-27 10:10:10", UtilDate.ConvertFromUtcToLocal("2564-04-27 10:10:10", UtilDate.FORMAT_YYYYMMDDHHMMSS));
			Common.Log("---------------------");

			// IsInitialDateTime is checked against a normal date, year 0001, year 0543, null and
			// an empty string.
			Common.AddLog("IsInitialDateTime 2021-04-27 10:10:10.000", UtilDate.IsInitialDateTime("2021-04-27 10:10:10.000").ToString());
			Common.AddLog("IsInitialDateTime 0001-01-01 00:00:00.000", UtilDate.IsInitialDateTime("0001-01-01 00:00:00.000").ToString());
			Common.AddLog("IsInitialDateTime 0543-01-01 00:00:00.000", UtilDate.IsInitialDateTime("0543-01-01 00:00:00.000").ToString());
			Common.AddLog("IsInitialDateTime null", UtilDate.IsInitialDateTime(null).ToString());
			Common.AddLog("IsInitialDateTime empty", UtilDate.IsInitialDateTime("").ToString());
			Common.Log("---------------------");

			Common.Log("UtilDateTest End");
			Common.Log("---------------------");
		}
	}
}
