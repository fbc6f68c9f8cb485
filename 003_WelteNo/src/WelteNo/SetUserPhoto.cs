/*
 * Sets a user's SharePoint Online profile picture from an image at a SharePoint or HTTP URL.
 * ActionBody validates, then on an admin context reads the PeopleManager's MyPersonalUrl,
 * downloads the image and uploads three resized JPEG thumbnails under that URL. It then points
 * PictureURL at the medium thumbnail. A second admin context ensures the user, downloads the image
 * again and uploads the thumbnails once more. Downloads use a separate context built from SiteUrl,
 * or from TargetUri when SiteUrl is blank, plus the TokenOrLoginPass input.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Administration;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class SetUserPhotoInput : WFActionInput
    {
        public string Url { get; set; }
        public string User { get; set; }
        public string SiteUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class SetUserPhotoOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{023ACE2C-8F4F-47FE-AF79-6DBD520FC970}")]
    public class SetUserPhoto : DirectActionWF<SetUserPhotoInput, SetUserPhotoOutput>, ISPWF
    {
        /// <summary>
        /// Target widths in pixels for the resize helpers: small and medium go through
        /// ResizeImageSmall, large through ResizeImageLarge.
        /// </summary>
        private const int _smallThumbWidth = 48;
        private const int _mediumThumbWidth = 72;
        private const int _largeThumbWidth = 200;

        public const string _sPOProfilePrefix = "i:0#.f|membership|";

        public string Url { get; set; }
        public string User { get; set; }
        public string SiteUrl { get; set; }

        /// <summary>
        /// Passed as an extra argument only when building the download context; the admin contexts
        /// are built without it.
        /// </summary>
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }
        [WFStoreProperty]
        public string LoginPassHTTP { get; protected set; }

        public SetUserPhoto(SetUserPhotoInput input) : base(input)
        {
            this.Url = input.Url;
            this.User = input.User;
            this.SiteUrl = input.SiteUrl;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(this.Url))
            {
                throw new ParameterEmptyException("Url");
            }

            if (string.IsNullOrWhiteSpace(this.User))
            {
                throw new ParameterEmptyException("User");
            }
        }

        protected override async Task<SetUserPhotoOutput> ActionBody()
        {
            ValidateArguments();
            using (SharePoint adminSP = new SharePoint(this.GetClientContextByTokenOrLoginPass(new Uri(this.SPAdminUrl), this)))
            {
                Stream userImageStream = GetFileFromSharePointOrHttp(this.Url);

                var peopleManager = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(adminSP.cnt);
                adminSP.cnt.Load(peopleManager);
                adminSP.cnt.ExecuteQuery();

                // The file name comes from the login, so one user always maps to the same picture
                // paths, and SaveBinaryDirect's overwrite flag replaces earlier uploads.
                string url = UploadImageToUserProfile(adminSP, peopleManager.MyPersonalUrl, GetPictureName(this.User), userImageStream);

                WriteToLog("Updating thumbnail for user " + User);
                peopleManager.SetSingleValueProfileProperty(User, "PictureURL", url);
                // Both property updates are queued and then sent in a single ExecuteQuery.
                peopleManager.SetSingleValueProfileProperty(User, "SPS-PicturePlaceholderState", "0");
                adminSP.cnt.ExecuteQuery();
            }

            // Repeats the download and upload on a context where the user has first been ensured
            // by login; PictureURL is not set again here.
            using (SharePoint profileSP = new SharePoint(this.GetClientContextByTokenOrLoginPass(new Uri(this.SPAdminUrl), this)))
            {
                var user = profileSP.EnsureUserByLogin(this.User);
                profileSP.cnt.Load(user);
                profileSP.cnt.ExecuteQuery();

                var resultpeopleManager = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(profileSP.cnt);
                profileSP.cnt.Load(resultpeopleManager);
                profileSP.cnt.ExecuteQuery();

                Stream userImageStream = GetFileFromSharePointOrHttp(this.Url);

                this.UploadImageToUserProfile(profileSP, resultpeopleManager.MyPersonalUrl, GetPictureName(this.User), userImageStream);
            }
            return new SetUserPhotoOutput { Succeded = true };
        }

        private static string GetPictureName(string user)
        {
            var chars = user.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!char.IsLetterOrDigit(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        private Stream GetFileFromSharePointOrHttp(string url)
        {
            WriteToServerLog("Downloading user photo from " + url);

            var uri = string.IsNullOrWhiteSpace(this.SiteUrl) ? this.TargetUri : new Uri(this.SiteUrl);
            using (SharePoint sp = new SharePoint(this.GetClientContextByTokenOrLoginPass(uri, this, TokenOrLoginPass)))
            {
                sp.WriteToLog += WriteToLog;
                sp.WriteToServerLog += WriteToServerLog;

                string fileName;
                // The stream is returned from inside the using block, so the context is disposed
                // as this method returns; the out file name is ignored.
                return sp.GetFileFromSharePointOrHttp(url, out fileName);
            }
        }

        private string UploadImageToUserProfile(SharePoint sp, string profileUrl, string pictureName, Stream pictureStream)
        {
            try
            {
                // With pictureName "user_example_com" and size "M", the path is "/User
                // Photos/Profile Pictures/user_example_com_MThumb.jpg". It is appended to the
                // profile URL after that URL's trailing '/' is trimmed.
                String pictureURLFormat = @"/User Photos/Profile Pictures/{0}_{1}Thumb.jpg";
                String pictureURL = String.Empty;

                WriteToServerLog("Uploading small image.");
                using (Stream resizedPicture = AdministrationHelper.ResizeImageSmall(pictureStream, _smallThumbWidth))
                {
                    // A null from a resize helper skips that size without failing, and the method
                    // goes on to the next size.
                    if (resizedPicture != null)
                    {
                        pictureURL = string.Format(pictureURLFormat, pictureName, "S");
                        pictureURL = new Uri((profileUrl.TrimEnd('/') + pictureURL)).AbsolutePath;

                        WriteToServerLog("Uploading small image to " + pictureURL);
                        Microsoft.SharePoint.Client.File.SaveBinaryDirect(sp.cnt, pictureURL, resizedPicture, true);
                    }
                }

                WriteToServerLog("Uploading medium image.");
                using (Stream resizedPicture = AdministrationHelper.ResizeImageSmall(pictureStream, _mediumThumbWidth))
                {
                    if (resizedPicture != null)
                    {
                        pictureURL = string.Format(pictureURLFormat, pictureName, "M");
                        pictureURL = new Uri((profileUrl.TrimEnd('/') + pictureURL)).AbsolutePath;

                        WriteToServerLog("Uploading medium image to " + pictureURL);
                        Microsoft.SharePoint.Client.File.SaveBinaryDirect(sp.cnt, pictureURL, resizedPicture, true);
                    }
                }

                WriteToServerLog("Uploading large image.");
                using (Stream resizedPicture = AdministrationHelper.ResizeImageLarge(pictureStream, _largeThumbWidth))
                {
                    if (resizedPicture != null)
                    {
                        pictureURL = string.Format(pictureURLFormat, pictureName, "L");
                        pictureURL = new Uri((profileUrl.TrimEnd('/') + pictureURL)).AbsolutePath;

                        WriteToServerLog("Uploading large image to " + pictureURL);
                        Microsoft.SharePoint.Client.File.SaveBinaryDirect(sp.cnt, pictureURL, resizedPicture, true);
                    }
                }

                WriteToLog("Picture has been uploaded to the user profile.");

                // The returned URL is absolute and unescaped, built from the format rather than
                // from pictureURL. It always names the medium thumbnail, even when that upload was
                // skipped.
                var url = profileUrl.TrimEnd('/') + String.Format(pictureURLFormat, pictureName, "M");
                WriteToLog(url);
                return url;
            }
            catch (Exception ex)
            {
                // Any failure during the uploads is rethrown with the picture name and the inner
                // message, and the original exception is kept as InnerException.
                throw new HweException("User Error: Failed to upload thumbnail picture to SPO for " + pictureName + " " + ex.Message, ex);
            }
        }
    }
}
