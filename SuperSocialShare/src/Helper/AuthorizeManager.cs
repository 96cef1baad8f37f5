/*
 * Persists one authorization per social platform as a JSON file in the application's isolated
 * storage, under the authorizes folder. Save stamps the info with the current time and overwrites
 * the platform's file; GetAuthorizeInfo reads it back into the platform's own AuthorizeInfo
 * subclass; IsAuthorizeValid uses that read to decide whether Expires seconds have passed since
 * the stamp; DeleteAuthorizeInfo removes the file. GetStorageFileName and GetAuthorizeType map
 * each SocialType to its file name and class, and must stay in step for a file to read back as the
 * type it was written from.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

using SuperSocialShare.Authorize;

namespace SuperSocialShare.Helper
{
    public class AuthorizeManager
    {
        /// <summary>
        /// Folder inside isolated storage; each file name is this folder plus a backslash and a
        /// per-platform name.
        /// </summary>
        private static string FolderName = "authorizes";
        internal static void Save(AuthorizeInfo info, SocialType type)
        {
            // Stamped before serialising; IsAuthorizeValid later measures elapsed seconds from the
            // AuthorizeDate of the info read back.
            info.AuthorizeDate = DateTime.Now;

            var json_data = JsonConverter.GetJsonStringFromObject(info);
            // A serialisation failure comes back as null, in which case nothing is written and any
            // existing file is kept.
            if (!string.IsNullOrEmpty(json_data))
            {
                using (var isostore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isostore.DirectoryExists(FolderName))
                    {
                        isostore.CreateDirectory(FolderName);
                    }
                    var target_file_name = GetStorageFileName(type);
                    // SocialType.Base has no file name, so nothing is saved for it, though the
                    // folder has already been created.
                    if (string.IsNullOrEmpty(target_file_name)) return;
                    // The old file is removed and a new one created, so the stored text holds only
                    // the new JSON.
                    if (isostore.FileExists(target_file_name))
                    {
                        isostore.DeleteFile(target_file_name);
                    }
                    using (var stream = new IsolatedStorageFileStream(target_file_name, FileMode.Create, isostore))
                    {
                        using (var writer = new StreamWriter(stream))
                        {
                            writer.Write(json_data);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the platform has no saved file or its contents fail to deserialise,
        /// since JsonConverter turns errors into null.
        /// </summary>
        public static AuthorizeInfo GetAuthorizeInfo(SocialType type)
        {
            using (var isostore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var target_file_name = GetStorageFileName(type);
                if (isostore.FileExists(target_file_name))
                {
                    using (var stream = new IsolatedStorageFileStream(target_file_name, FileMode.Open, isostore))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var data = reader.ReadToEnd();
                            return JsonConverter.GetObjectFromJsonString(data, GetAuthorizeType(type)) as AuthorizeInfo;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Does nothing when the platform has no saved file.
        /// </summary>
        internal static void DeleteAuthorizeInfo(SocialType type)
        {
            using (var isostore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var target_file_name = GetStorageFileName(type);
                if (isostore.FileExists(target_file_name))
                {
                    isostore.DeleteFile(target_file_name);
                }
            }
        }
        /// <summary>
        /// True only when a saved info exists and fewer whole seconds than Expires have passed
        /// since it was saved. Example: with Expires 3600, 3599.7 seconds elapsed truncates to 3599
        /// and is valid; 3600.2 seconds truncates to 3600 and is not. An Expires of 0 or less is
        /// never valid.
        /// </summary>
        public static bool IsAuthorizeValid(SocialType type)
        {
            var info = GetAuthorizeInfo(type);
            if (info != null)
            {
                var past = (int)(DateTime.Now.Subtract(info.AuthorizeDate)).TotalSeconds;
                if (past < info.Expires)
                {
                    return true;
                }
            }
            return false;
        }

        #region Helper Methods
        /// <summary>
        /// Returns an empty string for SocialType.Base or any value not listed.
        /// </summary>
        private static string GetStorageFileName(SocialType type)
        {
            var name = string.Empty;
            switch (type)
            {
                case SocialType.Tencent:
                    name = FolderName + @"\tencent.authorize.info";
                    break;
                case SocialType.Sina:
                    name = FolderName + @"\sina.authorize.info";
                    break;
                case SocialType.SoHu:
                    name = FolderName + @"\sohu.authorize.info";
                    break;
                case SocialType.Renren:
                    name = FolderName + @"\renren.authorize.info";
                    break;
                case SocialType.KaiXin:
                    name = FolderName + @"\kaixin.authorize.info";
                    break;
                case SocialType.NetEase:
                    name = FolderName + @"\netease.authorize.info";
                    break;
            }
            return name;
        }
        /// <summary>
        /// Maps a platform to the class its JSON is read into; unlisted values fall back to
        /// AuthorizeInfo itself.
        /// </summary>
        private static Type GetAuthorizeType(SocialType type)
        {
            var authorize_type = typeof(AuthorizeInfo);
            switch (type)
            {
                case SocialType.Tencent:
                    authorize_type = typeof(TencentAuthorizeInfo);
                    break;
                case SocialType.Sina:
                    authorize_type = typeof(SinaAuthorizeInfo);
                    break;
                case SocialType.SoHu:
                    authorize_type = typeof(SoHuAuthorizeInfo);
                    break;
                case SocialType.Renren:
                    authorize_type = typeof(RenrenAuthorizeInfo);
                    break;
                case SocialType.KaiXin:
                    authorize_type = typeof(KaixinAuthorizeInfo);
                    break;
                case SocialType.NetEase:
                    authorize_type = typeof(NetEaseAuthorizeInfo);
                    break;
            }
            return authorize_type;
        }
        #endregion
    }
}
