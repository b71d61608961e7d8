/*
 * Runs the signed-in window: the constructor keeps the user name, installed version and an
 * optional newer-release record in static fields, checks whether a release file saved earlier
 * still matches that record, and enables buttons to suit. Downloading fetches the release into a
 * temp folder tree asynchronously and saves its path in user settings; the completion handler
 * keeps it only if its version beats the installed one. Installing launches that file and flags
 * the dashboard to close. The preference buttons run an external settings wizard and move its file
 * to or from S3, and sign-out is refused while listed processes run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Dashboard.Arguments;

namespace Dashboard
{
    [ComVisible(false)]
    public class SignedInForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button SignOutButton;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Label UserNameLabelText;
        private System.Windows.Forms.Label UserNameLabel;
        private System.Windows.Forms.Button MPAvailableButton;
        private System.Windows.Forms.Label MaintenancePackStatusLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button MPInstallButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button PrefsDeployButton;
        private System.Windows.Forms.Button PrefsUploadButton;
        private System.Windows.Forms.Button StartDMButton;
        private System.Windows.Forms.Button StartSEButton;

        /// <summary>
        /// The four static fields below are shared by every instance and outlive a form, so a later
        /// form sees the version record, download path and shutdown flag left by an earlier one.
        /// </summary>
        private string m_sUserName = string.Empty;
        private static System.Version m_InstalledVersion = null;
        private static cVersionsResponseParams m_cNewerVersion = null;
        /// <summary>
        /// Empty means no usable release file is known; DownloadLatestVersion sets it before the
        /// download finishes, and the completion handler clears it if the file turns out not to be
        /// newer.
        /// </summary>
        private static string m_sInstalledPathToMP = string.Empty;
        /// <summary>
        /// Set only by StartMPInstallation and never reset, so once true it stays true for the
        /// process.
        /// </summary>
        private static bool m_bShutDownDashboard = false;

        /// <summary>
        /// Builds the controls only; the static state and button states are left as they are.
        /// </summary>
        public SignedInForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here: the version record must be stored before CheckIfMPIsDownloaded reads
        /// it, and EnableDisableControls runs last because it reads the path that check may set.
        /// </summary>
        public SignedInForm(string strUsername, System.Version vInstalledVersion, cVersionsResponseParams cNewerVersion)
        {
            InitializeComponent();

            SetUserName(strUsername);
            SetInstalledVersion(vInstalledVersion);
            SetNewerVersionInfo(cNewerVersion);
            UserNameLabelText.Text = m_sUserName;
            CheckIfMPIsDownloaded();
            SEDashboardForm.LogMessageToFile("ShowingSIFrm");
            EnableDisableControls();
        }

        /// <summary>
        /// Uses the path saved in user settings from an earlier download. When there is no newer
        /// record, the setting is empty or the file no longer matches, m_sInstalledPathToMP is not
        /// touched.
        /// </summary>
        void CheckIfMPIsDownloaded()
        {
            if (null == m_cNewerVersion)
                return;

            string strFilePathOnDisk = global::Dashboard.Properties.Settings.Default.MPDownloadedPath;

            if (strFilePathOnDisk.Length > 0)
            {
                if (IsMPFileVersionOnDiskSameAsCloud(strFilePathOnDisk))
                {
                    m_sInstalledPathToMP = strFilePathOnDisk;
                    SEDashboardForm.LogMessageToFile("FoundMP" + m_sInstalledPathToMP);
                }
            }
        }

        bool IsMPFileVersionOnDiskSameAsCloud(string strMPFilePathOnDisk)
        {
            bool bSameVersion = false;

            if (null == m_cNewerVersion)
                return bSameVersion;

            if (File.Exists(strMPFilePathOnDisk))
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(strMPFilePathOnDisk);
                string strMPFileMajor = fileVersionInfo.ProductMajorPart.ToString();
                string strMPFileMinor = fileVersionInfo.ProductBuildPart.ToString();
                string strMPFileName = Path.GetFileName(fileVersionInfo.FileName);
                string strLatestMPFileName = Path.GetFileName(m_cNewerVersion.URL);
                if ((m_cNewerVersion.major.Equals(strMPFileMajor)) &&
                    (m_cNewerVersion.MP.Equals(strMPFileMinor)) &&
                    (strMPFileName.Equals(strLatestMPFileName)))
                    bSameVersion = true;
            }

            return bSameVersion;
        }

        /// <summary>
        /// True only when the file's ProductMajorPart equals the installed major and its
        /// ProductBuildPart is strictly greater than the installed SP number. Major 10 build 5
        /// against installed 10 and 4 gives true; installed 10 and 5, or installed major 11, gives
        /// false. A missing file gives false.
        /// </summary>
        bool IsMPFileVersionGreaterThanOneInstalled(string strMPFilePathOnDisk)
        {
            bool bIsVersionNewer = false;
            if (File.Exists(strMPFilePathOnDisk))
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(strMPFilePathOnDisk);
                int nMPMajorVersionFile = fileVersionInfo.ProductMajorPart;
                int nMPMinorVersionFile = fileVersionInfo.ProductBuildPart;
                int nMajorVersionInstalled = SEDashboardForm.GetInstalledSEMajorVersion();
                int nMinorVersionInstalled = SEDashboardForm.GetInstalledSESPVersion();

                if (nMPMajorVersionFile == nMajorVersionInstalled)
                {
                    if (nMPMinorVersionFile > nMinorVersionInstalled)
                    {
                        bIsVersionNewer = true;
                    }
                }
            }

            return bIsVersionNewer;
        }

        /// <summary>
        /// Both release buttons start disabled and at most one is then enabled: with a newer record
        /// and no known file, the download button; with a known file, the install button. The two
        /// preference buttons are always enabled.
        /// </summary>
        void EnableDisableControls()
        {
            MPAvailableButton.Enabled = false;
            MPInstallButton.Enabled = false;
            if (null != m_cNewerVersion)
            {
                if (m_sInstalledPathToMP == string.Empty)
                {
                    MPAvailableButton.Enabled = true;
                }
                else
                {
                    MPInstallButton.Enabled = true;
                }
            }
            PrefsUploadButton.Enabled = true;
            PrefsDeployButton.Enabled = true;
        }

        /// <summary>
        /// A null argument leaves any earlier static value in place, and a non-null one replaces
        /// it.
        /// </summary>
        void SetInstalledVersion(System.Version vInstalledVersion)
        {
            if (vInstalledVersion != null)
            {
                if (null == m_InstalledVersion)
                {
                    try
                    {
                        m_InstalledVersion = new System.Version();
                    }
                    catch
                    {
                        m_InstalledVersion = null;
                    }
                }

                if (null != m_InstalledVersion)
                {
                    m_InstalledVersion = vInstalledVersion;
                }
            }
        }

        /// <summary>
        /// A null argument keeps the record from an earlier form, because the field is static; a
        /// non-null one replaces it.
        /// </summary>
        void SetNewerVersionInfo(cVersionsResponseParams cNewerVersion)
        {
            if (cNewerVersion != null)
            {
                if (null == m_cNewerVersion)
                {
                    try
                    {
                        m_cNewerVersion = new cVersionsResponseParams();
                    }
                    catch
                    {
                        m_cNewerVersion = null;
                    }
                }

                if (null != m_cNewerVersion)
                {
                    m_cNewerVersion = cNewerVersion;
                }
            }
        }

        /// <summary>
        /// Read by the owner after this form closes to learn whether the installer was started.
        /// </summary>
        public bool DoesDashboardNeedToClose()
        {
            return m_bShutDownDashboard;
        }

        void SetUserName(string strUserName)
        {
            m_sUserName = strUserName;
        }

        /// <summary>
        /// SignOut runs before Close; Close still raises the Closing handler, which blocks only
        /// while IsUserSignedIn reports true.
        /// </summary>
        void SignOutButton_Click(object sender, EventArgs e)
        {
            if (CanUserSignOut() == true)
            {
                SEDashboardForm.SignOut();
                this.Close();
            }
            else
            {
                ShowCannotSignOutMsg();
            }
        }

        void ShowCannotSignOutMsg()
        {
            String sMessage = SEDashboardForm.m_Resources.GetString("IDS_CANNOT_SIGN_OUT");
            String sCaption = SEDashboardForm.m_Resources.GetString("IDS_SE_CLOUD_GATEWAY");
            SEDashboardForm.LogMessageToFile(sMessage);
            MessageBox.Show(sMessage, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Cancelling here keeps the window open when it is closed by any means other than the
        /// sign-out button while a blocking process runs.
        /// </summary>
        void SignedInForm_Closing(object sender, FormClosingEventArgs e)
        {
            // Check if user is trying to forcefully sign out
            if ((SEDashboardForm.IsUserSignedIn() == true) &&
                (CanUserSignOut() == false))
            {
                e.Cancel = true;
                ShowCannotSignOutMsg();
            }
        }

        /// <summary>
        /// Lower-cases each running process name and stops at the first match: three pairs of names
        /// must match exactly, and the last check matches any name that contains its text. No
        /// match, including an empty process list, allows sign-out.
        /// </summary>
        bool CanUserSignOut()
        {
            bool bCanSignOut = true;
            Process[] runningProcs = System.Diagnostics.Process.GetProcesses();
            foreach (Process proc in runningProcs)
            {
                string strProcessName = proc.ProcessName;
                strProcessName = strProcessName.ToLower();
                if ((strProcessName.Equals("edge")) || (strProcessName.Equals("edged")))
                {
                    bCanSignOut = false;
                    break;
                }
                if ((strProcessName.Equals("icnct")) || (strProcessName.Equals("icnctd")))
                {
	                bCanSignOut = false;
		            break;
                }
                if ((strProcessName.Equals("desmgr")) || (strProcessName.Equals("desmgrd")))
                {
                    bCanSignOut = false;
                    break;
                }
                if (strProcessName.Contains("keyshot"))
                {
                    bCanSignOut = false;
                    break;
                }
            } // End foreach (Process proc in runningProcs)

            return bCanSignOut;
        }

        /// <summary>
        /// The button is disabled even if DownloadLatestVersion returned early, and stays so until
        /// EnableDisableControls runs again.
        /// </summary>
        void MPAvailableButton_Click(object sender, EventArgs e)
        {
            SEDashboardForm.LogMessageToFile("MPDownload button clicked");
            DownloadLatestVersion();
            this.MPAvailableButton.Enabled = false;
        }

        /// <summary>
        /// Only writes the percentage to the console; the window shows no progress.
        /// </summary>
        void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            System.Console.WriteLine("Download status: {0}%.", e.ProgressPercentage);
        }

        /// <summary>
        /// The download counts as good only if the file's version is newer than the installed one.
        /// Otherwise the file is deleted, the path is cleared in memory and in settings, and the
        /// failure message is shown; EnableDisableControls then shows the install button only if
        /// the path survived.
        /// </summary>
        void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            System.Console.WriteLine("Download finished!");
            SEDashboardForm.LogMessageToFile("Download finished!");
            if (!IsMPFileVersionGreaterThanOneInstalled(m_sInstalledPathToMP)) // Installing the same version results in modify/fix/portal change
            {
                File.Delete(m_sInstalledPathToMP);
                m_sInstalledPathToMP = string.Empty;
                SaveMPDownloadedPathUserPreference(m_sInstalledPathToMP);
                String sMessage = SEDashboardForm.m_Resources.GetString("IDS_MP_DOWNLOAD_FAILED");
                String sCaption = SEDashboardForm.m_Resources.GetString("IDS_SE_CLOUD_GATEWAY");
                MessageBox.Show(sMessage, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            EnableDisableControls();
        }

        /// <summary>
        /// Makes a synchronous request on the calling thread; any exception, including an error
        /// status raised as a WebException, gives false.
        /// </summary>
        bool IsMPURLValid(string url)
        {
            bool bURLValid = true;
            WebRequest request = WebRequest.Create(url);
            try
            {
                WebResponse response = request.GetResponse();
                response.Close();
            }
            catch
            {
                bURLValid = false;
            }
            return bURLValid;
        }

        /// <summary>
        /// Does nothing without a newer record or when the signed URL fails the check. The local
        /// path mirrors the URL path under the temp folder, for example segments "/", "a/", "b/",
        /// "file.msi" become TEMP\a\b\file.msi, creating TEMP\a and TEMP\a\b. The query string is
        /// not part of Segments, so it never reaches the file name.
        /// </summary>
        public void DownloadLatestVersion()
        {
            if (null == m_cNewerVersion)
                return;
            
            WebClient webClient = null;
            string strDefaultDestinationFolder = string.Empty;
            string strURL = string.Empty;
            Uri uri = null;
            string strInstallFilenameWithPath = string.Empty;
            strURL = m_cNewerVersion.signedURL;

            if (!IsMPURLValid(strURL))
                return;
            try
            {
                webClient = new System.Net.WebClient();
            }
            catch
            {
                webClient = null;
            }
            
            strDefaultDestinationFolder = Path.GetTempPath();
            
            try
            {
                uri = new Uri(strURL);
            }
            catch
            {
                uri = null;
            }

            // Only segments before the last are folders (nCount < nLength); the last trimmed
            // segment becomes the file name, and the root "/" trims to empty and is skipped.
            strInstallFilenameWithPath = strDefaultDestinationFolder;
            string[] astrSegments = uri.Segments;
            int nLength = astrSegments.Length;
            int nCount = 0;
            foreach (string s in astrSegments)
            {
                nCount++;
                string strNoTrailingFolder = s.TrimEnd(new Char[] { '/' });
                if (strNoTrailingFolder.Length > 0)
                {
                    strInstallFilenameWithPath = Path.Combine(strInstallFilenameWithPath, strNoTrailingFolder);
                    if (nCount < nLength)
                    {
                        // This is a folder
                        if (Directory.Exists(strInstallFilenameWithPath) == false)
                        {
                            Directory.CreateDirectory(strInstallFilenameWithPath);
                        }
                    }
                }
            }
            // The path is stored and persisted before the asynchronous download starts, so the
            // completion handler reads it from the field.
            m_sInstalledPathToMP = strInstallFilenameWithPath;
            SaveMPDownloadedPathUserPreference(m_sInstalledPathToMP);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClientDownloadCompleted);

            // DownloadFileAsync returns at once; the result arrives through
            // WebClientDownloadCompleted.
            try
            {
                webClient.DownloadFileAsync(uri, m_sInstalledPathToMP);
            }
            catch (SystemException)
            {

            }
        }

        /// <summary>
        /// Persists m_sInstalledPathToMP; both callers set that field before calling, so it holds
        /// the same value as the argument.
        /// </summary>
        void SaveMPDownloadedPathUserPreference(string strPath)
        {
            global::Dashboard.Properties.Settings.Default.MPDownloadedPath = m_sInstalledPathToMP;
            global::Dashboard.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Starts the downloaded file as a process, sets the shutdown flag, then closes this form
        /// so the owner can read DoesDashboardNeedToClose.
        /// </summary>
        void StartMPInstallation()
        {
            if (null == m_sInstalledPathToMP)
                return;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = m_sInstalledPathToMP;
            Process installProcess = new Process();
            installProcess.StartInfo = startInfo;
            installProcess.Start();
            m_bShutDownDashboard = true; // This will launch the MSI - and the Dashboard can't be running while the MSI executes
            this.Close();
        }

        /// <summary>
        /// Used to strip the double quotes S3 puts around an ETag before comparing it with a
        /// computed hash.
        /// </summary>
        private static char[] etagTrimChars = { '\"' };

        /// <summary>
        /// Chooses the wizard's command line in KickOffSEPrefsWizard; SEPrefs_unknown adds no
        /// arguments.
        /// </summary>
        enum SEPrefsOperationType
        {
            SEPrefs_unknown = 0,
            SEPrefs_save = 1,
            SEPrefs_deploy = 2
        }

        /// <summary>
        /// The S3 key is the version text plus ".sepref"; if GetSEVersion returns "V1", the key is
        /// "V1.sepref". Upload and download both use it, so they address the same object.
        /// </summary>
        void GetPrefsFileNameToUploadAs(ref string strPrefsFileName)
        {
            strPrefsFileName = string.Empty;
            strPrefsFileName = SEDashboardForm.GetSEVersion() + ".sepref";
        }

        /// <summary>
        /// Returns without running the wizard when the path is empty, or for a deploy when the file
        /// does not exist. Save and deploy differ only in the first switch, and the quoted path
        /// lets it contain spaces.
        /// </summary>
        void KickOffSEPrefsWizard(SEPrefsOperationType ePrefsOperation, string strPrefsFileNameWithPath)
        {
            SEDashboardForm.LogMessageToFile("About to kick off prefs call");
            if (strPrefsFileNameWithPath.Length <= 0)
            {
                SEDashboardForm.LogMessageToFile("prefs path is empty - returning");
                return;
            }
            if (ePrefsOperation == SEPrefsOperationType.SEPrefs_deploy)
            {
                if (File.Exists(strPrefsFileNameWithPath) == false)
                {
                    SEDashboardForm.LogMessageToFile("prefs path is empty - returning");
                    return;
                }
            }

            // Run the program and blocks until it exits.
            Process SEPrefs = new Process();
            SEPrefs.StartInfo.FileName = SEDashboardForm.EXISTING_SE_INSTALL_FOLDER + "\\SECopySettingsWizard.exe";
            SEPrefs.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            SEPrefs.StartInfo.UseShellExecute = false;
            SEPrefs.StartInfo.RedirectStandardOutput = true;
            SEPrefs.StartInfo.RedirectStandardError = true;
            SEPrefs.StartInfo.CreateNoWindow = true;

            // Save writes a new file, so no existence check applies to it.
            if (ePrefsOperation == SEPrefsOperationType.SEPrefs_save)
            {
                SEPrefs.StartInfo.Arguments = "-S -A -P -T \"" + strPrefsFileNameWithPath + "\"";
            }
            else if (ePrefsOperation == SEPrefsOperationType.SEPrefs_deploy)
            {
                SEPrefs.StartInfo.Arguments = "-C -A -P -T \"" + strPrefsFileNameWithPath + "\"";
            }

            SEPrefs.Start();
            // Its output is read as it comes, so that the wizard never waits on a full pipe
            SEPrefs.BeginOutputReadLine();
            SEPrefs.BeginErrorReadLine();
            // This is a synchronous step
            SEPrefs.WaitForExit();
            SEPrefs.Close();
        }

        /// <summary>
        /// Builds TEMP plus version plus "tmpref.sepref"; GetTempPath ends with a separator, so
        /// plain concatenation gives a valid path. If the temp path is empty, the ref argument
        /// stays empty and the upload that follows finds no file.
        /// </summary>
        void StoreSEPreferencesLocalMachine(ref string strFileNameWithPath)
        {
            const string AWS_PREFS_NAME = "tmpref.sepref";
            string strPrefsFileName = SEDashboardForm.GetSEVersion() + AWS_PREFS_NAME;
            string strTempFolder = Path.GetTempPath();
            if (strTempFolder.Length == 0)
                return;

            strFileNameWithPath = strTempFolder + strPrefsFileName; // Temp location
            KickOffSEPrefsWizard(SEPrefsOperationType.SEPrefs_save, strFileNameWithPath);
        }

        void DeploySEPreferencesFromLocalMachine(string strFileNameWithPath)
        {
            KickOffSEPrefsWizard(SEPrefsOperationType.SEPrefs_deploy, strFileNameWithPath);
        }

        /// <summary>
        /// The wizard has exited by the time the upload starts, because KickOffSEPrefsWizard waits
        /// for it.
        /// </summary>
        void SavePrefsToAWS()
        {
            string strTempPrefsFileNameWithPath = string.Empty;
            StoreSEPreferencesLocalMachine(ref strTempPrefsFileNameWithPath); // Create the preferences file in the temp folder.
            UploadPreferenceFile(strTempPrefsFileNameWithPath);
        }

        /// <summary>
        /// Returns silently when the file is missing or there is no connection, and shows a message
        /// when credentials are unavailable. Credentials are refreshed first so the session token
        /// is current, and the bucket and key come from the same helpers the download uses.
        /// </summary>
        void UploadPreferenceFile(string strTempPrefsFileNameWithPath)
        {
            string strBucketName = string.Empty;
            string strAWSTransferFileName = string.Empty;
            if (File.Exists(strTempPrefsFileNameWithPath) == false)
            {
                return;
            }
            if (!SEDashboardForm.CheckInternetConnectivity())
            {
                return;
            }

            SEDashboardForm.LogMessageToFile("about to upload prefs");
            SEDashboardForm.RefreshCredentials();

            if (!SEDashboardForm.IsUserCredentialsAvailable())
            {
                string strMessage = SEDashboardForm.m_Resources.GetString("IDS_CREDENTIALS_FAILURE");
                string strCaption = SEDashboardForm.m_Resources.GetString("IDS_SE_CLOUD_GATEWAY");
                MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            SessionAWSCredentials temporaryCredentials = new SessionAWSCredentials(SEDashboardForm.GetAccessKey(), SEDashboardForm.GetSecretKey(), SEDashboardForm.GetSessionToken());
            RegionEndpoint endpoint = RegionEndpoint.USEast1;
            IAmazonS3 s3Client = new AmazonS3Client(temporaryCredentials, endpoint);
            SEDashboardForm.GetDiscoveryPrefsLocation(ref strBucketName);
            GetPrefsFileNameToUploadAs(ref strAWSTransferFileName);


            // The upload is synchronous; any failure is written to the console and the log only,
            // with no message to the user.
            try
            {
                PutObjectRequest request = new PutObjectRequest { BucketName = strBucketName, Key = strAWSTransferFileName, FilePath = strTempPrefsFileNameWithPath };
                PutObjectResponse response = s3Client.PutObject(request);
                if (null != response)
                {
                    if ((response.ETag != null) && (response.ETag.Length > 0))
                        Console.WriteLine("Upload Succeeded ETag:{0}", response.ETag);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("Failed to upload file: {0}", strTempPrefsFileNameWithPath);
                SEDashboardForm.LogMessageToFile(ex.Message);
            }
            // Reached on success and on a caught failure, so the client is released either way.
            s3Client.Dispose();
        }

        /// <summary>
        /// If the download left the path empty, the deploy step returns at its empty-path check.
        /// </summary>
        void DownloadPrefsFromAWS()
        {
            string strTempPrefsFileNameWithPath = string.Empty;
            DownloadPreferenceFile(ref strTempPrefsFileNameWithPath); // Place in a temp location
            DeploySEPreferencesFromLocalMachine(strTempPrefsFileNameWithPath);
        }

        /// <summary>
        /// The ref path stays empty unless a file was written and its MD5 matches the ETag. Any
        /// outcome without a kept file, including a multipart ETag, a hash mismatch or no
        /// connection after the checks, shows the no-preferences message at the end, except the
        /// early returns for connectivity and credentials.
        /// </summary>
        void DownloadPreferenceFile(ref string strTempPrefsFileNameWithPath)
        {
            string strBucketName = string.Empty;
            string strAWSTransferFileName = string.Empty;
            string strCloudMD5 = string.Empty;
            string strDownloadedFileMD5 = string.Empty;
            bool bFileRetrieved = false;
            strTempPrefsFileNameWithPath = string.Empty;

            if (!SEDashboardForm.CheckInternetConnectivity())
            {
                return;
            }

            SEDashboardForm.LogMessageToFile("About to upload prefs");
            SEDashboardForm.RefreshCredentials();

            if (!SEDashboardForm.IsUserCredentialsAvailable())
            {
                string strMessage = SEDashboardForm.m_Resources.GetString("IDS_CREDENTIALS_FAILURE");
                string strCaption = SEDashboardForm.m_Resources.GetString("IDS_SE_CLOUD_GATEWAY");
                MessageBox.Show(strMessage, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            SessionAWSCredentials temporaryCredentials = new SessionAWSCredentials(SEDashboardForm.GetAccessKey(), SEDashboardForm.GetSecretKey(), SEDashboardForm.GetSessionToken());
            RegionEndpoint endpoint = RegionEndpoint.USEast1;
            IAmazonS3 s3Client = new AmazonS3Client(temporaryCredentials, endpoint);
            SEDashboardForm.GetDiscoveryPrefsLocation(ref strBucketName);
            GetPrefsFileNameToUploadAs(ref strAWSTransferFileName);

            try
            {
                GetObjectRequest request = new GetObjectRequest { BucketName = strBucketName, Key = strAWSTransferFileName };
                GetObjectResponse response = s3Client.GetObject(request);

                if (null != response)
                {
                    if ((response.ETag != null) && (response.ETag.Length > 0))
                    {
                        strCloudMD5 = response.ETag;
                        if (!strCloudMD5.Contains("-")) // A "-" indicates a multi-part MD5 which cannot be used for verification
                        {
                            // The ETag arrives quoted, so quotes are removed to compare it with
                            // the bare hex hash.
                            strCloudMD5 = strCloudMD5.Trim(etagTrimChars);
                            strTempPrefsFileNameWithPath = Path.GetTempPath() + SEDashboardForm.GetSEVersion() + "tmpref.sepref";
                            response.WriteResponseStreamToFile(strTempPrefsFileNameWithPath);
                            bFileRetrieved = true;
                            using (var md5 = MD5.Create())
                            {
                                // BitConverter gives upper-case pairs with dashes, such as bytes
                                // 0x9E,0x10 giving "9E-10"; removing dashes and lower-casing gives
                                // "9e10", the same form as the ETag.
                                strDownloadedFileMD5 = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(strTempPrefsFileNameWithPath))).Replace("-", string.Empty).ToLower();
                            }
                            // A mismatch means the file is not what was stored, so it is deleted
                            // and treated as not retrieved.
                            if (!strDownloadedFileMD5.Equals(strCloudMD5))
                            {
                                File.Delete(strTempPrefsFileNameWithPath);
                                strTempPrefsFileNameWithPath = string.Empty;
                                bFileRetrieved = false;
                            }
                        } // if (!strCloudMD5.Contains("-"))
                    } // if ((response.ETag != null) && (response.ETag.Length > 0))
                    response.Dispose();
                } // if (null != response)
            } // End try
            catch (Exception ex)
            {
                // Clearing the path here keeps the caller from deploying a partly written or
                // unchecked file.
                strTempPrefsFileNameWithPath = string.Empty;
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("Failed to download file: {0}", strAWSTransferFileName);
                SEDashboardForm.LogMessageToFile(ex.Message);
            }
            s3Client.Dispose();
            if (!bFileRetrieved)
            {
                String sMessage = SEDashboardForm.m_Resources.GetString("IDS_NO_PREFS_SAVED_IN_CLOUD");
                String sCaption = SEDashboardForm.m_Resources.GetString("IDS_SE_CLOUD_GATEWAY");
                MessageBox.Show(sMessage, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Only enabled when a release file path is known, as set by EnableDisableControls.
        /// </summary>
        void MPInstallButton_Click(object sender, EventArgs e)
        {
            SEDashboardForm.LogMessageToFile("MPInstall button clicked");
            StartMPInstallation();
        }

        void PrefsUploadButton_Click(object sender, EventArgs e)
        {
            SEDashboardForm.LogMessageToFile("UploadPrefs button clicked");
            SavePrefsToAWS();
        }

        void PrefsDeployButton_Click(object sender, EventArgs e)
        {
            SEDashboardForm.LogMessageToFile("DeployPrefs button clicked");
            DownloadPrefsFromAWS();
        }

        void StatusLabel_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Launching is left to SEDashboardForm; this form only logs the click.
        /// </summary>
        void StartSEButton_Click(object sender, EventArgs e)
        {
            SEDashboardForm.LogMessageToFile("StartSE button clicked");
            SEDashboardForm.StartSolidEdge();
        }

        void StartDMButton_Click(object sender, EventArgs e)
        {
            SEDashboardForm.LogMessageToFile("Start Dsn Mgr button clicked");
            SEDashboardForm.StartDesignMgr();
        }

        /// <summary>
        /// Disposes the component container when disposing from code, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, applies size, position and text from the form's resources, and
        /// wires each click handler plus the FormClosing handler. BeginInit and EndInit on the
        /// picture box and SuspendLayout and ResumeLayout around the setup keep layout from running
        /// until all controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignedInForm));
            this.SignOutButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.UserNameLabelText = new System.Windows.Forms.Label();
            this.UserNameLabel = new System.Windows.Forms.Label();
            this.MPAvailableButton = new System.Windows.Forms.Button();
            this.MaintenancePackStatusLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.MPInstallButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.PrefsDeployButton = new System.Windows.Forms.Button();
            this.PrefsUploadButton = new System.Windows.Forms.Button();
            this.StartDMButton = new System.Windows.Forms.Button();
            this.StartSEButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // SignOutButton
            // 
            resources.ApplyResources(this.SignOutButton, "SignOutButton");
            this.SignOutButton.Name = "SignOutButton";
            this.SignOutButton.UseVisualStyleBackColor = true;
            this.SignOutButton.Click += new System.EventHandler(this.SignOutButton_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.StatusLabel, "StatusLabel");
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Click += new System.EventHandler(this.StatusLabel_Click);
            // 
            // UserNameLabelText
            // 
            resources.ApplyResources(this.UserNameLabelText, "UserNameLabelText");
            this.UserNameLabelText.ForeColor = System.Drawing.Color.Blue;
            this.UserNameLabelText.Name = "UserNameLabelText";
            // 
            // UserNameLabel
            // 
            resources.ApplyResources(this.UserNameLabel, "UserNameLabel");
            this.UserNameLabel.Name = "UserNameLabel";
            // 
            // MPAvailableButton
            // 
            resources.ApplyResources(this.MPAvailableButton, "MPAvailableButton");
            this.MPAvailableButton.Name = "MPAvailableButton";
            this.MPAvailableButton.UseVisualStyleBackColor = true;
            this.MPAvailableButton.Click += new System.EventHandler(this.MPAvailableButton_Click);
            // 
            // MaintenancePackStatusLabel
            // 
            resources.ApplyResources(this.MaintenancePackStatusLabel, "MaintenancePackStatusLabel");
            this.MaintenancePackStatusLabel.Name = "MaintenancePackStatusLabel";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Dashboard.Properties.Resources.GATEWAY_HEADER;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // MPInstallButton
            // 
            resources.ApplyResources(this.MPInstallButton, "MPInstallButton");
            this.MPInstallButton.Name = "MPInstallButton";
            this.MPInstallButton.UseVisualStyleBackColor = true;
            this.MPInstallButton.Click += new System.EventHandler(this.MPInstallButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // PrefsDeployButton
            // 
            resources.ApplyResources(this.PrefsDeployButton, "PrefsDeployButton");
            this.PrefsDeployButton.Name = "PrefsDeployButton";
            this.PrefsDeployButton.UseVisualStyleBackColor = true;
            this.PrefsDeployButton.Click += new System.EventHandler(this.PrefsDeployButton_Click);
            // 
            // PrefsUploadButton
            // 
            this.PrefsUploadButton.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.PrefsUploadButton, "PrefsUploadButton");
            this.PrefsUploadButton.Name = "PrefsUploadButton";
            this.PrefsUploadButton.UseVisualStyleBackColor = true;
            this.PrefsUploadButton.Click += new System.EventHandler(this.PrefsUploadButton_Click);
            // 
            // StartDMButton
            // 
            this.StartDMButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.StartDMButton.Image = global::Dashboard.Properties.Resources.DesignManagerIcon;
            resources.ApplyResources(this.StartDMButton, "StartDMButton");
            this.StartDMButton.Name = "StartDMButton";
            this.StartDMButton.UseVisualStyleBackColor = true;
            this.StartDMButton.Click += new System.EventHandler(this.StartDMButton_Click);
            // 
            // StartSEButton
            // 
            this.StartSEButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.StartSEButton.Image = global::Dashboard.Properties.Resources.SolidEdgeIcon;
            resources.ApplyResources(this.StartSEButton, "StartSEButton");
            this.StartSEButton.Name = "StartSEButton";
            this.StartSEButton.UseVisualStyleBackColor = true;
            this.StartSEButton.Click += new System.EventHandler(this.StartSEButton_Click);
            // 
            // SignedInForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.StartSEButton);
            this.Controls.Add(this.StartDMButton);
            this.Controls.Add(this.PrefsUploadButton);
            this.Controls.Add(this.PrefsDeployButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.MPInstallButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.MaintenancePackStatusLabel);
            this.Controls.Add(this.MPAvailableButton);
            this.Controls.Add(this.UserNameLabelText);
            this.Controls.Add(this.UserNameLabel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.SignOutButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SignedInForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SignedInForm_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
