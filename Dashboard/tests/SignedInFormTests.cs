/*
 * Drives SignedInForm's jobs end to end. Each test shows the form, clicks its buttons and then
 * checks the button states, the S3 bucket at AWS_ENDPOINT_URL_S3, the host folder's settings file
 * and started.log. The constructor resets the statics that outlive a test, gives each test its own
 * bucket and host folder, and points the install folder and the settings at them. Clicks go
 * through CloseMessageBoxes, which pumps window messages until a condition holds and counts the
 * message boxes it closes, so tests can assert how many errors or refusals were shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Dashboard.Arguments;
using Dashboard.Properties;
using Xunit;

namespace Dashboard.Tests
{
    // Each job through SignedInForm shown and its buttons clicked, with the real SEDashboardForm and
    // the stubs/ stand-ins. test.sh gives the display, moto_server (AWS_ENDPOINT_URL_S3) and a temp
    // folder of the run's own (TMPDIR, XDG_DATA_HOME).
    public class SignedInFormTests : IDisposable
    {
        const string m_sMMSettings = "<settings units=\"mm\" />";
        /// <summary>
        /// All three are set so that the SDK's credential chain finds a session token, which
        /// IsUserCredentialsAvailable requires; tests that need no credentials clear them.
        /// </summary>
        static readonly string[] m_astrCredentialVariables = { "AWS_ACCESS_KEY_ID", "AWS_SECRET_ACCESS_KEY", "AWS_SESSION_TOKEN" };
        /// <summary>
        /// Holds the built Edge.exe, DesMgr.exe, MPInstaller.exe and SECopySettingsWizard.exe.
        /// </summary>
        static readonly string m_sBinFolder = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string m_sEndpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3");
        readonly IAmazonS3 m_s3Client = new AmazonS3Client("test", "test", RegionEndpoint.USEast1);
        /// <summary>
        /// A fresh name for each test instance. The "N" format gives 32 lowercase hex digits, so
        /// the name is 38 characters long and valid for a bucket.
        /// </summary>
        readonly string m_sBucketName = "prefs-" + Guid.NewGuid().ToString("N");
        readonly string m_sHostFolder;
        SignedInForm m_Form;

        // A user signed in with temporary credentials, as the start leaves them, and a host install
        // folder of the stand-ins.
        public SignedInFormTests()
        {
            // Statics outlive each test within the process, so the flags and form state that an
            // earlier test changed are reset here, by name, through reflection.
            SetStatic(typeof(SEDashboardForm), "m_bUserSignedIn", true);
            SetStatic(typeof(SignedInForm), "m_cNewerVersion", null);
            SetStatic(typeof(SignedInForm), "m_sInstalledPathToMP", string.Empty);
            SetStatic(typeof(SignedInForm), "m_bShutDownDashboard", false);
            foreach (string strVariable in m_astrCredentialVariables)
                Environment.SetEnvironmentVariable(strVariable, "test");

            m_sHostFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Edge.exe and DesMgr.exe write to a started.log beside themselves, so these copies
            // log into this test's own folder.
            foreach (string strExe in new[] { "Edge.exe", "DesMgr.exe", "SECopySettingsWizard.exe" })
                File.Copy(Path.Combine(m_sBinFolder, strExe), Path.Combine(m_sHostFolder, strExe));
            // The settings file that the wizard reads and writes beside itself.
            File.WriteAllText(Path.Combine(m_sHostFolder, "HostSettings.xml"), m_sMMSettings);
            // GetSEVersion and the start methods now use the copies in this folder.
            SEDashboardForm.EXISTING_SE_INSTALL_FOLDER = m_sHostFolder;

            Settings.Default.MPDownloadedPath = string.Empty;
            // Application-scoped settings have no setters; the indexer changes them in memory
            // only.
            Settings.Default["DiscoveryPrefsBucket"] = m_sBucketName;
            // Any request to the gateway URL now reaches the S3 endpoint.
            Settings.Default["CloudGatewayURL"] = m_sEndpoint;
            m_s3Client.PutBucket(m_sBucketName);
        }

        public void Dispose()
        {
            // Every test calls ShowForm, so m_Form is set.
            m_Form.Dispose();
            // The closed window's last messages are handled here, not in the next test's message box
            Application.DoEvents();
            // Removes the copied programs, started.log and the settings file.
            Directory.Delete(m_sHostFolder, true);
        }

        static void SetStatic(Type type, string strField, object value)
        {
            // Finds only private static fields; a renamed field makes GetField return null, and
            // this call then throws.
            type.GetField(strField, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        void ShowForm(cVersionsResponseParams cNewerVersion)
        {
            // Tests that show the form again dispose of the earlier one first.
            m_Form?.Dispose();
            // The version comes from the copied Edge.exe, as it does in Main.
            m_Form = new SignedInForm("tester", new System.Version(SEDashboardForm.GetSEVersion()), cNewerVersion);
            // Show is used instead of Application.Run, so the test thread keeps control and pumps
            // the messages itself.
            m_Form.Show();
            // The download's end is posted to the window's messages, as in the program
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        Control Find(string strName)
        {
            // Searches nested controls as well; a missing name throws IndexOutOfRangeException.
            return m_Form.Controls.Find(strName, true)[0];
        }

        // Runs the action, then pumps the window's messages until bDone (30 s at most), closing each
        // message box that opens; returns how many it closed.
        int CloseMessageBoxes(Action action, Func<bool> bDone = null)
        {
            int nMessageBoxes = 0;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // A Windows Forms timer ticks on this thread only while messages are pumped, which
                // both a modal box's own loop and the DoEvents below do.
                timer.Tick += (sender, e) =>
                {
                    // Every open form other than SignedInForm is taken as a message box; ToList
                    // copies the list first because closing a form changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !(f is SignedInForm)).ToList())
                    {
                        form.Close();
                        nMessageBoxes++;
                    }
                };
                timer.Start();
                // Runs after the timer has started, so a box that blocks inside the action is
                // closed from that box's own message loop.
                action();
                Stopwatch watch = Stopwatch.StartNew();
                // Without bDone the loop is skipped, and only boxes shown during the action are
                // counted. After 30 s the wait ends, and the test's assertions decide the outcome.
                while ((bDone != null) && !bDone() && (watch.Elapsed.TotalSeconds < 30))
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
            return nMessageBoxes;
        }

        int Click(string strButton, Func<bool> bDone = null)
        {
            return CloseMessageBoxes(() => ((Button)Find(strButton)).PerformClick(), bDone);
        }

        void AssertMPButtons(bool bDownloadEnabled, bool bInstallEnabled)
        {
            Assert.Equal(bDownloadEnabled, Find("MPAvailableButton").Enabled);
            Assert.Equal(bInstallEnabled, Find("MPInstallButton").Enabled);
        }

        // The gateway's answer for the stand-in program strExe, uploaded as the MP.
        cVersionsResponseParams UploadMP(string strExe)
        {
            // PublicRead lets the form fetch the URL without signing it.
            m_s3Client.PutObject(new PutObjectRequest { BucketName = m_sBucketName, Key = "mp/" + strExe, FilePath = Path.Combine(m_sBinFolder, strExe), CannedACL = S3CannedACL.PublicRead });
            string strURL = m_sEndpoint + "/" + m_sBucketName + "/mp/" + strExe;
            // Passed straight to the form. Main would pass such a reply only if 220 equals the
            // installed major and 5 exceeds the installed build part.
            return new cVersionsResponseParams { major = "220", MP = "5", URL = strURL, signedURL = strURL };
        }

        string CopyToHostFolder(string strExe, string strName)
        {
            string strPath = Path.Combine(m_sHostFolder, strName);
            // File.Copy does not overwrite, so each name can be copied only once per test.
            File.Copy(Path.Combine(m_sBinFolder, strExe), strPath);
            return strPath;
        }

        string[] ReadStartedLog()
        {
            string strStartedLog = Path.Combine(m_sHostFolder, "started.log");
            // Returns an empty array before any program has started, so polls on Length begin at
            // 0.
            return File.Exists(strStartedLog) ? File.ReadAllLines(strStartedLog) : new string[0];
        }

        [Fact]
        public void SignedInWindow_OffersNewerMPAndInstallsOnlyThatMPOnDisk()
        {
            // Without a newer version neither MP button is enabled, while both preference buttons
            // are.
            ShowForm(null);
            Assert.Equal("tester", Find("UserNameLabelText").Text);
            AssertMPButtons(false, false);
            Assert.True(Find("PrefsUploadButton").Enabled);
            Assert.True(Find("PrefsDeployButton").Enabled);

            cVersionsResponseParams cNewerVersion = UploadMP("MPInstaller.exe");
            ShowForm(cNewerVersion);
            AssertMPButtons(true, false);

            // The same version saved under another file name is not the cloud's MP
            Settings.Default.MPDownloadedPath = CopyToHostFolder("MPInstaller.exe", "Other.exe");
            ShowForm(cNewerVersion);
            AssertMPButtons(true, false);

            // The saved file now has the name that the URL ends with.
            Settings.Default.MPDownloadedPath = CopyToHostFolder("MPInstaller.exe", "MPInstaller.exe");
            ShowForm(cNewerVersion);
            AssertMPButtons(false, true);
        }

        [Fact]
        public void SignOut_SignsOutAndClosesTheWindow()
        {
            ShowForm(null);
            // No message box appears when signing out succeeds.
            Assert.Equal(0, Click("SignOutButton"));
            Assert.False(SEDashboardForm.IsUserSignedIn());
            Assert.True(m_Form.IsDisposed);
        }

        [Fact]
        public void SignOutAndClosing_AreRefusedWhileDesignManagerRuns()
        {
            ShowForm(null);
            // A copy of sleep gives a process named desmgr that runs for 60 s.
            File.Copy("/bin/sleep", Path.Combine(m_sHostFolder, "desmgr"));
            Process desmgr = Process.Start(Path.Combine(m_sHostFolder, "desmgr"), "60");
            try
            {
                // Waits up to 10 s for the process to be listed before clicking.
                SpinWait.SpinUntil(() => Process.GetProcessesByName("desmgr").Length > 0, 10000);
                Assert.Equal(1, Click("SignOutButton"));
                string strMessage = SEDashboardForm.m_Resources.GetString("IDS_CANNOT_SIGN_OUT");
                // The refusal text is logged as well; EndsWith skips the timestamp prefix.
                Assert.Contains(File.ReadLines(Path.Combine(Path.GetTempPath(), "Dashboard.log")), strLine => strLine.EndsWith(strMessage));
                Assert.True(SEDashboardForm.IsUserSignedIn());

                // Closing is refused the same way: one box, and the form stays open.
                Assert.Equal(1, CloseMessageBoxes(() => m_Form.Close()));
                Assert.False(m_Form.IsDisposed);
            }
            finally
            {
                // Killed in finally so that the process does not outlive a failing test.
                desmgr.Kill();
                desmgr.WaitForExit();
            }
        }

        [Fact]
        public void DownloadMP_SavesTheMPAndEnablesInstall()
        {
            ShowForm(UploadMP("MPInstaller.exe"));
            // The install button becoming enabled marks the end of the download.
            Click("MPAvailableButton", () => Find("MPInstallButton").Enabled);

            // Saved under the temp folder as bucket/mp/file, which is the URL's path.
            string strDownloaded = Path.Combine(Path.GetTempPath(), m_sBucketName, "mp", "MPInstaller.exe");
            Assert.Equal(strDownloaded, Settings.Default.MPDownloadedPath);
            Assert.True(File.Exists(strDownloaded));
            AssertMPButtons(false, true);
        }

        [Fact]
        public void DownloadMP_ThatIsNotANewerSPIsDeleted()
        {
            ShowForm(UploadMP("Edge.exe"));
            // Edge.exe given as the MP is not a newer SP, so one box is shown, and the wait ends
            // when the saved path is cleared.
            Assert.Equal(1, Click("MPAvailableButton", () => Settings.Default.MPDownloadedPath.Length == 0));

            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), m_sBucketName, "mp", "Edge.exe")));
            AssertMPButtons(true, false);
        }

        [Fact]
        public void InstallMP_RunsTheInstallerAndClosesTheDashboard()
        {
            // A file placed as if already downloaded, named the way the URL ends.
            Settings.Default.MPDownloadedPath = CopyToHostFolder("MPInstaller.exe", "MPInstaller.exe");
            ShowForm(UploadMP("MPInstaller.exe"));
            // Waits for the installer's line to appear in started.log.
            Click("MPInstallButton", () => ReadStartedLog().Length == 1);

            Assert.Equal(new[] { "MPInstaller.exe started" }, ReadStartedLog());
            Assert.True(m_Form.DoesDashboardNeedToClose());
            Assert.True(m_Form.IsDisposed);
        }

        [Fact]
        public void UploadPreferences_PutsTheHostSettingsInTheBucket()
        {
            // More settings than the wizard's output pipe holds
            string strSettings = "<settings units=\"mm\">" + string.Concat(Enumerable.Range(0, 5000).Select(n => "<option name=\"option" + n + "\" />")) + "</settings>";
            // Each option is 25 to 28 characters long, so the 5000 of them come to about 135,000
            // characters.
            File.WriteAllText(Path.Combine(m_sHostFolder, "HostSettings.xml"), strSettings);
            ShowForm(null);
            // Were the wizard's output never read, both would wait for ever: the wizard is ended after 30 s
            using (new System.Threading.Timer(state => Process.Start("pkill", "-f " + m_sHostFolder), null, 30000, Timeout.Infinite))
                Assert.Equal(0, Click("PrefsUploadButton"));

            // The whole text, all 5000 options included, must reach the bucket.
            using (StreamReader reader = new StreamReader(m_s3Client.GetObject(m_sBucketName, "220.0.3.0.sepref").ResponseStream))
                Assert.Equal(strSettings, reader.ReadToEnd());
        }

        [Fact]
        public void UploadPreferences_WithoutCredentialsUploadsNothing()
        {
            // With no credentials in the environment, the refreshed chain finds none, and one box
            // reports it.
            foreach (string strVariable in m_astrCredentialVariables)
                Environment.SetEnvironmentVariable(strVariable, null);
            ShowForm(null);
            Assert.Equal(1, Click("PrefsUploadButton"));

            Assert.Empty(m_s3Client.ListObjects(m_sBucketName).S3Objects);
        }

        [Fact]
        public void DeployPreferences_AppliesTheSavedSettings()
        {
            // A saved file in inches, while the host's settings are in millimetres.
            m_s3Client.PutObject(new PutObjectRequest { BucketName = m_sBucketName, Key = "220.0.3.0.sepref", ContentBody = "<settings units=\"in\" />" });
            ShowForm(null);
            Assert.Equal(0, Click("PrefsDeployButton"));

            Assert.Equal("<settings units=\"in\" />", File.ReadAllText(Path.Combine(m_sHostFolder, "HostSettings.xml")));
        }

        [Fact]
        public void DeployPreferences_WithNothingSavedChangesNothing()
        {
            ShowForm(null);
            // One box is shown, and the host file keeps its millimetre settings.
            Assert.Equal(1, Click("PrefsDeployButton"));

            Assert.Equal(m_sMMSettings, File.ReadAllText(Path.Combine(m_sHostFolder, "HostSettings.xml")));
        }

        [Fact]
        public void StartButtons_StartTheHostProgramAndTheDesignManager()
        {
            ShowForm(null);
            // Each click waits for its program's line, so the order in the log is the order of the
            // clicks.
            Click("StartSEButton", () => ReadStartedLog().Length == 1);
            Click("StartDMButton", () => ReadStartedLog().Length == 2);

            Assert.Equal(new[] { "Edge.exe started", "DesMgr.exe started" }, ReadStartedLog());
        }
    }
}
