/*
 * Supplies the app's built-in icon names and loads their images. The tables list file names;
 * helper methods derive size variants such as @2x, _l and _s from a name, and the loaders resolve
 * the @2x file under the Assets folders through Common.GetBitmapImage. A point image is either a
 * built-in icon, recognised by exact name in TblChangePointIcon, or a user photo, read as a .jpg
 * file from a per-user folder under LocalApplicationData.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;

namespace LumitesterSC {
    internal class Icons {
        private const string POINT_ICON_SUB_FOLDER_FORMAT = "LumitesterData/{0}/MeasurementPoint/Photo/";
        /// <summary>
        /// Built once when the type initialises. {0} is the user seq; for example, 3 gives
        /// ...\LumitesterSC\LumitesterData\3\MeasurementPoint\Photo\.
        /// </summary>
        private static string DATABASE_PATH_FORMAT =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
            "\\LumitesterSC\\LumitesterData\\{0}\\MeasurementPoint\\Photo\\";

		// Insert icon indetifier at the bottom of line
		public static List<string> TblChangePointIcon = new List<string>() {
            "ic_hand.png",
            "ic_cuttingboard.png",
            "ic_knife.png",
            "ic_handle.png",
            "ic_kitchentable.png",
            "ic_meattray.png",
            "ic_tongs.png",
            "ic_plate.png",
            "ic_production.png",
            "ic_filling.png",
            "ic_tank.png",
            "ic_pipe.png",
            "ic_conveyor.png",
            "ic_nursecall.png",
            "ic_endoscope.png",
            "ic_surgical.png",
            "ic_pc.png",
            "ic_mouse.png",
            "ic_stethoscope.png",
            "ic_lightswitch.png",
            "ic_doorhandle.png",
            "ic_bedfence.png",
            "ic_not_selected_point.png",
            "ic_importimage.png"
		};

        // Insert icon indetifier at the bottom of line
        public static List<string> TblAddPointIcon = new List<string>() {
            "ic_hand.png",
            "ic_cuttingboard.png",
            "ic_knife.png",
            "ic_handle.png",
            "ic_kitchentable.png",
            "ic_meattray.png",
            "ic_tongs.png",
            "ic_plate.png",
            "ic_production.png",
            "ic_filling.png",
            "ic_tank.png",
            "ic_pipe.png",
            "ic_conveyor.png",
            "ic_nursecall.png",
            "ic_endoscope.png",
            "ic_surgical.png",
            "ic_pc.png",
            "ic_mouse.png",
            "ic_stethoscope.png",
            "ic_lightswitch.png",
            "ic_doorhandle.png",
            "ic_bedfence.png",
            "ic-factory.png",
            "ic-hospital.png",
            "ic-kitchen.png",
            "ic-otherbusinesses.png",
            "ic_not_selected_point.png",
            "ic_importimage.png"
        };

        // Insert icon indetifier at the bottom of line
        public static List<string> TblUserIcon = new List<string>() {
			"ic_master.png",
			"ic_factorymanager.png",
			"ic_factoryworker.png",
			"ic_stuff_man.png",
			"ic_stuff_woman.png",
			"ic_doctor.png",
			"ic_doctor_female.png",
			"ic_nurse.png",
			"ic_nurse_male.png",
			"ic_storemanager.png",
			"ic_storemanager_female.png",
			"ic_cook.png",
			"ic_not_selected_measurer.png"
		};

        public const int TblUserIconNum = 11;

        // C#Common--- **
        public static List<string> GetPointIcons(bool isEdit) {
            // Returns a new list on each call, so callers can change it without touching the
            // static tables. Editing gets TblChangePointIcon with 24 names; adding gets
            // TblAddPointIcon with 28, which includes four extra hyphenated names.
            List<string> photoList = new List<string>();

            // Default
            if (isEdit) {
                foreach (var tblPhoto in TblChangePointIcon) {
                    photoList.Add(tblPhoto);
                }
            }
            else {
                foreach (var tblPhoto in TblAddPointIcon) {
                    photoList.Add(tblPhoto);
                }
            }
            return photoList;
        }

        // C#Common--- **
        public static List<string> GetUserIcons() {
            // Returns a fresh copy of TblUserIcon, for the same reason as GetPointIcons.
            List<string> photoList = new List<string>();

            foreach (var tblPhoto in TblUserIcon) {
                photoList.Add(tblPhoto);
            }
            return photoList;
        }

        // Common
        public static string GetUserIconLargeName(string iconFile) {
            // The directory and extension are dropped before the suffix is added: "ic_cook.png"
            // gives "ic_cook_l", with no extension. Null, empty or a bare ".png" leaves no base
            // name and returns null.
            string iconLargeFile = Path.GetFileNameWithoutExtension(iconFile);
            if (string.IsNullOrEmpty(iconLargeFile)) {
                return null;
            }
            iconLargeFile = iconLargeFile + "_l";
            return iconLargeFile;
        }

        // Common
        public static string GetUserIconSmallName(string iconFile) {
            // Same as GetUserIconLargeName but with "_s": "ic_cook.png" gives "ic_cook_s".
            string iconSmallFile = Path.GetFileNameWithoutExtension(iconFile);
            if (string.IsNullOrEmpty(iconSmallFile)) {
                return null;
            }
            iconSmallFile = iconSmallFile + "_s";
            return iconSmallFile;
        }

        public static string GetIcon2Dpi(string iconFile) {
            string iconSmallFile = Path.GetFileNameWithoutExtension(iconFile);
            if (string.IsNullOrEmpty(iconSmallFile)) {
                return null;
            }
            iconSmallFile = iconSmallFile + "@2x";
            iconSmallFile = iconSmallFile + ".png";
            return iconSmallFile;
        }

        public static string GetIcon3Dpi(string iconFile) {
            string iconSmallFile = Path.GetFileNameWithoutExtension(iconFile);
            if (string.IsNullOrEmpty(iconSmallFile)) {
                return null;
            }
            iconSmallFile = iconSmallFile + "@3x";
            iconSmallFile = iconSmallFile + ".png";
            return iconSmallFile;
        }

        public static BitmapImage GetPhoto(string photo) {
            BitmapImage bmpPhoto = null;

            // Always loads the @2x variant. A name that reduces to nothing leaves the result null.
            photo = GetIcon2Dpi(photo);
            var partPath = @"/Assets/";

            if (!string.IsNullOrEmpty(photo)) {
                bmpPhoto = Common.GetBitmapImage(partPath + photo);
            }
            return bmpPhoto;
        }

        // Common
        private const string NOT_SELECTED_ICON = "ic_not_selected.png";
        public static BitmapImage GetNotSelectedIcon() {
            var partPath = @"/Assets/";

            // Loads the plain file name, without the @2x variant the other loaders use.
            var bmpPhoto = Common.GetBitmapImage(partPath + NOT_SELECTED_ICON);
            return bmpPhoto;
        }

        // Common
        private const string NOT_SELECTED_MEASURER = "ic_not_selected_measurer.png";
        public static BitmapImage GetInitSelectedMeasurerIcon() {
            var partPath = @"/Assets/UserIcon/";

            // Also loads the plain name, here from the UserIcon asset folder.
            var bmpPhoto = Common.GetBitmapImage(partPath + NOT_SELECTED_MEASURER);
            return bmpPhoto;
        }

        // Common
        private const string NOT_SELECTED_POINT = "ic_not_selected_point.png";
        public static BitmapImage GetInitSelectedPointIcon() {
            var partPath = @"/Assets/PointIcon/";

            var bmpPhoto = Common.GetBitmapImage(partPath + NOT_SELECTED_POINT);
            return bmpPhoto;
        }

        // C#Common---
        public static BitmapImage GetDisplayPointImage(string photo) {
            // Built-in names go to the PointIcon assets. Anything else, including null or empty,
            // is treated as an image file and handed to UtilPhoto.
            bool isPointIcon = IsPointIcon(photo);
            BitmapImage bmpPhoto = null;

            if (isPointIcon) {
                bmpPhoto = GetPointPhoto(photo);
            }
            else {
                bmpPhoto = UtilPhoto.GetBitmapFromImageFile(photo);
            }
            return bmpPhoto;
        }

        // Common
        public static BitmapImage GetPointPhoto(string photo) {

            BitmapImage bmpPhoto = null;

            photo = GetIcon2Dpi(photo);
            var partPath = @"/Assets/PointIcon/";

            if (!string.IsNullOrEmpty(photo)) {
                bmpPhoto = Common.GetBitmapImage(partPath + photo);
            }
            return bmpPhoto;
        }

        // Common
        public static BitmapImage GetUserPhoto(string photo) {
            BitmapImage bmpPhoto = null;

            photo = GetIcon2Dpi(photo);
            var partPath = @"/Assets/UserIcon/";

            if (!string.IsNullOrEmpty(photo)) {
                bmpPhoto = Common.GetBitmapImage(partPath + photo);
            }
            else {
                bmpPhoto = GetPhoto(NOT_SELECTED_ICON);
            }
            return bmpPhoto;
        }
        // Common
        public static bool IsPointIcon(string photo) {
            if (string.IsNullOrEmpty(photo)) {
                return false;
            }

            // Only TblChangePointIcon is searched, with an exact ordinal match on the whole name.
            // So the four names found only in TblAddPointIcon, a name in different case, or a name
            // with a directory all return false.
            foreach (var tblPhoto in TblChangePointIcon) {
                if (photo.Equals(tblPhoto)) {
                        return true;
                }
            }
            return false;
        }

        // Common
        public static BitmapImage GetPointIconPhoto(int userSeq, string photoFileName) {
            var photoFileNameTmp = Path.GetFileNameWithoutExtension(photoFileName);
            var extension = Path.GetExtension(photoFileName);
            
            string photoPath = "";
            BitmapImage _photo = null;
            // Only a lowercase ".jpg" extension is loaded; anything else returns null. Example:
            // userSeq 3 and "a/p1.jpg" load p1.jpg from the user-3 folder, because the directory
            // part is dropped.
            if (extension.Equals(".jpg")) {
                var databasePath = string.Format(DATABASE_PATH_FORMAT, userSeq);
                // Reading a photo creates the user's folder if it does not exist yet.
                if (!Directory.Exists(databasePath)) {
                    Directory.CreateDirectory(databasePath);
                }
                photoPath += databasePath;
                photoPath += photoFileNameTmp;
                photoPath += extension;
                _photo = Common.GetBitmapImage(photoPath);
            }
            return _photo;
        }

        // Common
        public static string GetPointIconPhotoString(int userSeq, string photoFileName) {
            // The image is loaded only to confirm it can be read; the string itself comes from
            // UtilPhoto.
            BitmapImage _photo = GetPointIconPhoto(userSeq, photoFileName);
            if (_photo == null) {
                return "";
            }
            return UtilPhoto.GetPointIconPhotoString(userSeq, photoFileName);
        }
                 
        // Common
         public static string GetNotSelectedMeasurerIconFile() {
            // Bare file name of the icon that GetInitSelectedMeasurerIcon loads from
            // /Assets/UserIcon/.
            return NOT_SELECTED_MEASURER;
        }
    }

}
