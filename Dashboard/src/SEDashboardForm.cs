/*
 * Starts the dashboard. It reads the installed product version from Edge.exe in the configured
 * install folder, asks the cloud gateway URL for its versions JSON and passes both, with the
 * machine's user name, to SignedInForm. Static members hold the state that the form and the tests
 * share: the signed-in flag and the temporary credentials. RefreshCredentials must fill the
 * credentials before the key getters are read, and SignOut clears them. Messages and caught
 * exceptions are appended to Dashboard.log in the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using Amazon.Runtime;
using Dashboard.Arguments;

namespace Dashboard
{
    public class SEDashboardForm
    {
        /// <summary>
        /// Localized strings looked up by resource key; the tests read IDS_CANNOT_SIGN_OUT through
        /// it.
        /// </summary>
        public static ResourceManager m_Resources = new ResourceManager("Dashboard.Strings", typeof(SEDashboardForm).Assembly);
        /// <summary>
        /// Read once, when the type is first used; it is public and writable, so tests point every
        /// path below at their own folder.
        /// </summary>
        public static string EXISTING_SE_INSTALL_FOLDER = global::Dashboard.Properties.Settings.Default.ExistingSEInstallFolder;

        private static bool m_bUserSignedIn = false;
        /// <summary>
        /// Null until a RefreshCredentials call succeeds; SignOut and every refresh reset it first.
        /// </summary>
        private static ImmutableCredentials m_Credentials = null;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Sign-in stand-in: the signed-in user is the user of this machine.
            string strUserName = Environment.UserName;
            m_bUserSignedIn = true;
            LogMessageToFile("SignedIn" + strUserName);

            // Either value stays null if its step throws. A missing Edge.exe leaves no installed
            // version, and a gateway, JSON or int.Parse failure leaves no newer version; the form
            // is shown in every case.
            System.Version vInstalledVersion = null;
            cVersionsResponseParams cNewerVersion = null;
            try
            {
                vInstalledVersion = new System.Version(GetSEVersion());
                using (WebResponse response = WebRequest.Create(global::Dashboard.Properties.Settings.Default.CloudGatewayURL).GetResponse())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(cVersionsResponseParams));
                    cVersionsResponseParams cLatestVersion = (cVersionsResponseParams)serializer.ReadObject(response.GetResponseStream());
                    // Only a newer SP of the installed major version is offered
                    if ((cLatestVersion.major.Equals(vInstalledVersion.Major.ToString())) &&
                        (int.Parse(cLatestVersion.MP) > vInstalledVersion.Build))
                        cNewerVersion = cLatestVersion;
                }
            }
            catch (Exception ex)
            {
                LogMessageToFile(ex.Message);
            }

            Application.Run(new SignedInForm(strUserName, vInstalledVersion, cNewerVersion));
        }

        public static void LogMessageToFile(string strMessage)
        {
            string strLogFileNameWithPath = Path.Combine(Path.GetTempPath(), "Dashboard.log");
            // AppendAllText creates the file when it is absent; each line starts with a local
            // timestamp, so readers match a message by the end of its line.
            File.AppendAllText(strLogFileNameWithPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strMessage + Environment.NewLine);
        }

        static FileVersionInfo GetInstalledSEFileVersionInfo()
        {
            return FileVersionInfo.GetVersionInfo(Path.Combine(EXISTING_SE_INSTALL_FOLDER, "Edge.exe"));
        }

        public static int GetInstalledSEMajorVersion()
        {
            return GetInstalledSEFileVersionInfo().ProductMajorPart;
        }

        public static int GetInstalledSESPVersion()
        {
            // The SP number is the product build part, the same part that Main compares with the
            // gateway's MP.
            return GetInstalledSEFileVersionInfo().ProductBuildPart;
        }

        public static string GetSEVersion()
        {
            FileVersionInfo fileVersionInfo = GetInstalledSEFileVersionInfo();
            // Builds major.minor.build.private from the product version, not from the file
            // version.
            return new System.Version(fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart, fileVersionInfo.ProductPrivatePart).ToString();
        }

        public static bool IsUserSignedIn()
        {
            return m_bUserSignedIn;
        }

        public static void SignOut()
        {
            m_bUserSignedIn = false;
            m_Credentials = null;
            LogMessageToFile("SignedOut");
        }

        public static bool CheckInternetConnectivity()
        {
            bool bConnected = true;
            try
            {
                // Any exception, an error status included, counts as offline; Close releases the
                // response.
                WebRequest.Create(global::Dashboard.Properties.Settings.Default.CloudGatewayURL).GetResponse().Close();
            }
            catch
            {
                bConnected = false;
            }
            return bConnected;
        }

        // Sign-in stand-in: the signed-in user's temporary credentials come from the AWS SDK's
        // default credential chain (AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY, AWS_SESSION_TOKEN).
        public static void RefreshCredentials()
        {
            // Cleared first, so a signed-out user or a failed lookup leaves no credentials.
            m_Credentials = null;
            if (!m_bUserSignedIn)
                return;

            try
            {
                // Reset makes the chain be searched again, so credentials that changed since the
                // last call are found.
                FallbackCredentialsFactory.Reset();
                m_Credentials = FallbackCredentialsFactory.GetCredentials().GetCredentials();
            }
            catch (Exception ex)
            {
                LogMessageToFile(ex.Message);
            }
        }

        public static bool IsUserCredentialsAvailable()
        {
            // UseToken is true only with a non-empty session token, so long-term keys without a
            // token count as unavailable.
            return (null != m_Credentials) && m_Credentials.UseToken;
        }

        public static string GetAccessKey()
        {
            // m_Credentials must be non-null here, as it is after a refresh that succeeded.
            return m_Credentials.AccessKey;
        }

        public static string GetSecretKey()
        {
            return m_Credentials.SecretKey;
        }

        public static string GetSessionToken()
        {
            return m_Credentials.Token;
        }

        public static void GetDiscoveryPrefsLocation(ref string strBucketName)
        {
            strBucketName = global::Dashboard.Properties.Settings.Default.DiscoveryPrefsBucket;
        }

        public static void StartSolidEdge()
        {
            Process.Start(Path.Combine(EXISTING_SE_INSTALL_FOLDER, "Edge.exe"));
        }

        public static void StartDesignMgr()
        {
            Process.Start(Path.Combine(EXISTING_SE_INSTALL_FOLDER, "DesMgr.exe"));
        }
    }
}
