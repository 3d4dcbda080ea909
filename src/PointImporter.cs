/*
 * Imports measurement points from parsed CSV records. ValidateRows checks only each row's fields,
 * without comparing against stored data. ExecuteStore loads the user's stored points keyed by set
 * and point name, builds a point from each row that takes over the IDs and photo of a stored point
 * with the same key, checks the point and set limits, and saves the whole list. A successful save
 * starts a database sync, and OnDatabaseSynchronizeFinished reports the outcome through
 * OnImportFinished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using Microsoft.Win32;
using System.IO.Compression;
using System.Drawing;
using System.Security.Cryptography;



namespace LumitesterSC
{
    public class PointImporter : ValidationBase, IDataImporter, MeasurementPointController.MeasurementPointControllerDelegate
    {
        private MeasurementPointController mController;
        private const string NOT_SELECTED_POINT = "ic_not_selected_point.png";
        private int mUserSeq;

        /// <summary>
        /// Column order is set, point, the two reference values, then display name; the array is
        /// rebuilt on every access.
        /// </summary>
        public string[] ExpectedHeaders =>
        [
            Common.GetResource("WD_NM_10"),
            Common.GetResource("WD_NM_11"),
            Common.GetResource("WD_NM_12"),
            Common.GetResource("WD_NM_13"),
            Common.GetResource("WD_NM_67")
        ];

        public int UserSeq
        {
            get => mUserSeq;
            set => mUserSeq = value;
        }

        public Action<bool, string> OnImportFinished { get; set; }


        public PointImporter() : base()
        {
            mController = new MeasurementPointController();
            // Registering as delegate lets the sync started by ExecuteStore report back to
            // OnDatabaseSynchronizeFinished.
            mController.Delegate = this;
            ConfigureValidationRules();
        }

        public bool ValidateHeader(string[] headers)
        {
            return headers != null && ExpectedHeaders.SequenceEqual(headers);
        }

        /// <summary>
        /// Every row is checked and adds one ErrorInfo, with a Message only on failure. Returns
        /// true when none failed, including when there are no rows.
        /// </summary>
        public bool ValidateRows(IEnumerable<object> records, out List<ErrorInfo> errorLog)
        {
            errorLog = [];

            foreach (var record in records)
            {
                IDictionary<string, object> row = (IDictionary<string, object>)record;
                string csvSetName =      (row[ExpectedHeaders[0]])?.ToString();
                string csvPointName =    (row[ExpectedHeaders[1]])?.ToString();
                string refvalue1 =      (row[ExpectedHeaders[2]])?.ToString();
                string refvalue2 =      (row[ExpectedHeaders[3]])?.ToString();
                string displayName =    (row[ExpectedHeaders[4]])?.ToString();
                string[] values = [csvSetName, csvPointName, refvalue1, refvalue2, displayName];
                {
                    string message = "";
                    message += ValidateRow(values);

                    if (!string.IsNullOrEmpty(message))
                    {
                        errorLog.Add(new()
                        {
                            Record = record,
                            Message = message.TrimEnd('|')
                        });
                    }
                    else
                    {
                        errorLog.Add(new()
                        {
                            Record = record
                        });
                    }
                }
            }

            return errorLog.All(log => string.IsNullOrEmpty(log.Message));
        }

        /// <summary>
        /// Returns (false, WD_ERR_46) when a limit is exceeded. Returns (false, empty) when saving
        /// fails, after OnImportFinished has been invoked with WD_ERR_18. On success it returns
        /// (true, empty), and completion is reported later.
        /// </summary>
        public (bool, string) ExecuteStore(IEnumerable<object> records)
        {
            bool result = false;
            string message = string.Empty;

            Dictionary<string, MeasurementPoint> pointDict = [];

            //既存のデータを追加する
            List<string> setNamList = mController.GetSetNameList(mUserSeq);
            // Keys are the set name, an underscore, then the point name, collected across every
            // set of the user so that rows can be matched to stored points.
            Dictionary<string, MeasurementPoint> existingPointDict = [];
            int oldPointCount = 0;
            if (setNamList.Count() > 0)
            {
                foreach (var setName in setNamList)
                {
                    var setPointList = mController.GetMeasurePointList(mUserSeq, setName, null);

                    foreach (var point in setPointList)
                    {
                        var key = point.Set + "_" + point.Point;
                        existingPointDict[key] = point;
                    }
                    oldPointCount += setPointList.Count;
                }
            }

            //新しいデータを追加する
            int addPoint = 0;
            foreach (var record in records)
            {
                IDictionary<string, object> row = (IDictionary<string, object>)record;
                
                // Set and point names pass through ReverseConvert before the key is formed, so
                // matching uses the converted text.
                MeasurementPoint point = new MeasurementPoint
                {
                    Set = CsvSpecialCharacterConverter.ReverseConvert((row[ExpectedHeaders[0]]).ToString()),
                    Point = CsvSpecialCharacterConverter.ReverseConvert((row[ExpectedHeaders[1]])?.ToString()),
                    DisplayName = (row[ExpectedHeaders[4]])?.ToString(),
                    RefValue1 = UtilParse.TryParseFloat((row[ExpectedHeaders[2]])?.ToString()),
                    RefValue2 = UtilParse.TryParseFloat((row[ExpectedHeaders[3]])?.ToString()),
                    Photo = NOT_SELECTED_POINT,
                    UserSeq = mUserSeq,
                };

                // 既存データとの重複チェック
                var key = point.Set + "_" + point.Point;
                // A stored match keeps its RowID, ServerID and photo, so saving updates it instead
                // of adding a point; only unmatched rows count toward addPoint.
                if (existingPointDict.ContainsKey(key))
                {
                    point.RowID = existingPointDict[key].RowID;
                    point.Photo = existingPointDict[key].Photo;
                    point.ServerID = existingPointDict[key].ServerID;
                }
                else
                {
                    addPoint++;
                }

                // 辞書にデータを追加する。同じセットポイントの場合は上書きする
                pointDict[key] = point;
            }
            // Rows sharing a key collapse to the last one read; for example, two rows for set A,
            // point 1 leave one point carrying the second row's values.
            var pointList = pointDict.Values.ToList();

            // 点検ポイントの登録上限チェック
            int addSet = 0;
            // Only set names absent from the stored list count as new sets.
            foreach (var setName in pointList.Select(x => x.Set).Distinct().ToList())
            {
                if (!setNamList.Contains(setName))
                {
                    //既存にないSetName=新規Setなら
                    addSet++;
                }
            }

            // For example, 998 stored points plus 3 unmatched rows give 1001, so nothing is saved
            // and WD_ERR_46 is returned; sets are limited to 100 in the same way.
            if (addPoint + oldPointCount > 1000)
            {
                 message = Common.GetResource("WD_ERR_46");
                 return (result, message);
            }

            if (addSet + setNamList.Count() > 100)
            {
                 message = Common.GetResource("WD_ERR_46");
                 return (result, message);
            }
               
            

            //検査ポイントマスタの更新
            result = mController.SaveMeasurementPoint(pointList);

            //DB情報を非同期で更新
            if (result)
            {
                mController.SynchronizeDBRequest();
            }
            else
            {
                Common.Log("検査ポイントマスタのDB更新に失敗しました");
                OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
            }

            return (result, message);
        }

        #region プロトコル

        /// <summary>
        /// A failed sync ends the import with WD_ERR_18; otherwise success is reported with an
        /// empty message.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, String errorMessage)
        {
            if (!result)
            {
                Common.Log("同期に失敗しました: " + errorMessage);
                OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
                return;
            }

            OnImportFinished?.Invoke(true, "");
        }

        #endregion

        /// <summary>
        /// Slots follow the order of values in ValidateRows. The display-name rule differs from the
        /// others by passing false as its first flag.
        /// </summary>
        protected override void ConfigureValidationRules()
        {
            ValidationRules[0] = new BaseValidationRule(0, ExpectedHeaders[0], true, true, 18); 
            ValidationRules[1] = new BaseValidationRule(1, ExpectedHeaders[1], true, true, 18); 
            ValidationRules[2] = new NumericValidationRule(2, ExpectedHeaders[2], true, 0, 999999);             
            ValidationRules[3] = new NumericValidationRule(3, ExpectedHeaders[3], true, 0, 999999);
            ValidationRules[4] = new AlphanumericValidationRule(4, ExpectedHeaders[4], false, true, 12);
        }
    }
}
