using System;
using System.Windows;
using System.Diagnostics;

using System.Text;
using System.Threading.Tasks;

using System.Net;
using System.Net.NetworkInformation;

using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using Microsoft.Win32;

namespace MS41_ECU_Portal
{
    public partial class MainWindow : Window
    {

        #region "Variables"

        // Help wiki
        private const string MS41Wiki = "https://wiki.example/tuning";

        // Update URL for this application
        private static string GH_MS41_ECU_Portal_URL = "https://definitions.example/ECU/master/BMW Definitions/TEST.exe";

        //  App and OS Variables
        public string AppVer = null;
        /// <summary>
        /// Compared in CheckStaleApp against whole days since this executable's last write time, so
        /// the count starts from when the file was written, not when it was first run.
        /// </summary>
        private Int32 AppTimer = 14;    // days

        // User Directory
        private static string uDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        private static string uDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        // Program Files x86
        private static string pDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        // Java Variables
        private const string JavaURL1 = "https://www.java.com/en/download/manual.jsp";
        private const string JavaURL2 = "https://javadl.oracle.com/webapps/download/AutoDL?BundleId=242058_3d5a2bb8f8d4428bbe94aed7ec7ae784";
        private const string Java_Setup_FN = "jre-8u251-windows-i586.exe";
        public string JavaHome = null;
        /// <summary>
        /// Download_Java treats the presence of this file as a finished download. Partial downloads
        /// go to Java_Setup_FNPtemp and are only copied here once the download completes.
        /// </summary>
        private readonly string Java_Setup_FNP = uDir + @"\.RomRaider\jre-8u251-windows-i586.exe";
        private readonly string Java_Setup_FNPtemp = uDir + @"\.RomRaider\jre-8u251-windows-i586.exe.temp";

        // Github URL for RomRaider
        private const string RRinstallPath = "https://github.com/RomRaider/RomRaider/releases/download/0.6.0-APR6-2020";
        private static string RRinstallURL = "https://github.com/RomRaider/RomRaider/releases/download/0.6.0-APR6-2020/RomRaider0.6.0APR62020-setup.exe";

        // RomRaider FilePath Variables 
        private static string RRsettingsFNP = uDir + @"\.RomRaider\settings.xml";
        /// <summary>
        /// Stays null until Find_RR, Find_RR_Recursive or the registry-independent searches set it.
        /// File.Exists(null) returns false, so the null state reads as "not installed" wherever it
        /// is tested.
        /// </summary>
        public string RRexeFNP = null;
        public Process RRproc = null;

        // Supporting RomRaider Files
        private static string GH_XML_ECU_FN = "MS41 ECU Definitions.xml";
        private static string GH_XML_ECU_URL = "https://definitions.example/ECU/master/BMW Definitions/MS41 ECU Definitions.xml";
        private static string GH_XML_ECU_FNP = uDir + @"\.RomRaider\" + GH_XML_ECU_FN;

        private static string GH_XML_Log_FN = "MS41 Logger Definitions.xml";
        private static string GH_XML_Log_URL = "https://definitions.example/ECU/master/BMW Definitions/MS41 Logger Definitions.xml";
        private static string GH_XML_Log_FNP = uDir + @"\.RomRaider\" + GH_XML_Log_FN;

        private static string GH_XML_Dyno_FN = "cars_def.xml";
        private static string GH_XML_Dyno_URL = "https://definitions.example/ECU/master/BMW Definitions/cars_def.xml";
        private static string GH_XML_Dyno_FNP = uDir + @"\.RomRaider\" + GH_XML_Dyno_FN;
        private static string DTD_Dyno_FNP = uDir + @"\.RomRaider\cars_def.dtd";


        // RomRaider Installer Variables
        private string RRsetupFNP = uDir + @"\.RomRaider\RomRaider0.6.0APR62020-setup.exe";
        private string RRsetupFNPtemp = uDir + @"\.RomRaider\RomRaider0.6.0APR62020-setup.exe.temp";

        private const string RRexeFN = "RomRaider.exe";
        private const string RRinstallFN = "RomRaider0.6.0APR62020-setup.exe";
        /// <summary>
        /// Exact byte length of the installer. Download_RR and Install_RR use it as their only
        /// integrity check, so it must change together with RRinstallURL, RRinstallFN and the setup
        /// paths.
        /// </summary>
        private const int RRsetupFileSize = 18787547;

        // Batch Files Loading Variables
        public string UserFileName = null;
        /// <summary>
        /// Holds the whole loaded bin. The Toggle handlers edit it in memory, and nothing reaches
        /// disk until TuneFile handles "Save".
        /// </summary>
        public byte[] fileBytes = null;
        public string[] fileContent = null;

        // Threading
        public Task t1FindRRrecursive = null;
        public Task t1FindRRsetuprecursive = null;
        public Task t1CheckJavaVer = null;

        // File Downloaders
        public WebClient wcRR = new WebClient();
        public WebClient wcJava = new WebClient();
        public WebClient wcXML_ECU = new WebClient();
        public WebClient wcXML_Logger = new WebClient();
        public WebClient wcXML_Dyno = new WebClient();

        // File change watcher
        private FileSystemWatcher UserFileWatcher;

        // ECU filesize and Options Load
        private const int FileLen24KB = 24576;
        /// <summary>
        /// These are the only two sizes ReadFile accepts: 24 KB is 24576 bytes and 256 KB is 262144
        /// bytes. Any other length is rejected.
        /// </summary>
        private const int FileLen256KB = 262144;
        /// <summary>
        /// Start of the 24 KB block inside the loaded file. Every option offset in LoadOptions is
        /// added to it.
        /// </summary>
        public int loc24KB = 0;
        public string IDcal = "[Unknown]";
        public ECUOptions VANOS;   // T0
        public ECUOptions O2Chan;  // T1
        public ECUOptions IACV;    // T2
        public ECUOptions Knock;   // T3
        public ECUOptions ASC;     // T4
        public ECUOptions Evap;    // T5
        public ECUOptions AKF;     // T6
        public ECUOptions ORVR;    // T7
        public ECUOptions Muff;    // T8
        public ECUOptions EWS;     // T9
        public ECUOptions CRC24KB; // T10

        #endregion


        /// <summary>
        /// CheckStaleApp may call Close while the window is still being constructed, so the steps
        /// after it still run in that case.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Show the mask until a bin file is loaded
            MaskCB.Visibility = System.Windows.Visibility.Visible;

            // Reset ECU tune details
            LabelECU.Content = ("");

            // Hide the tune buttons until a bin file is loaded
            ButtonTune.Visibility = System.Windows.Visibility.Hidden;
            ImageLogo.Visibility = System.Windows.Visibility.Hidden;
            ButtonTest.Visibility = System.Windows.Visibility.Hidden;

            // Warn the user if this application is older than AppTimer days
            CheckStaleApp();

            // Remove the logo tooltip
            this.ImageLogo.ToolTip = null;

            // After each file is downloaded, run setup or move it in place (once here, as BeginJobs may run again)
            wcJava.DownloadFileCompleted += (sender, e) => Install_Java();
            // DownloadFileCompleted is raised for failed and cancelled downloads too. Each handler
            // then finds either a partial .temp file or none, and its try/catch absorbs a missing
            // file.
            wcRR.DownloadFileCompleted += (sender, e) => RR_downloaded();
            wcXML_ECU.DownloadFileCompleted += (sender, e) => XML_ECU_downloaded();
            wcXML_Logger.DownloadFileCompleted += (sender, e) => XML_Log_downloaded();
            wcXML_Dyno.DownloadFileCompleted += (sender, e) => XML_Dyno_downloaded();
        }

        /// <summary>
        /// Order matters here. The downloads started here are asynchronous and finish after this
        /// method returns. Setup_settingsXML must run before Find_RR because Find_RR reads the
        /// repository path out of settings.xml. This method runs again from RefreshRRSettings,
        /// which is why the completion handlers are attached in the constructor instead.
        /// </summary>
        public void BeginJobs(object sender, EventArgs e)
        {
            // Make sure the .RomRaider directory exists first
            System.IO.Directory.CreateDirectory(uDir + @"\.RomRaider");

            // Check if Java is installed on this PC
            CheckJavaVer();

            // If it is not, I will download and install it
            // Along with the RomRaider application
            // Now lets move onto Xml definitions

            // Download and check if RomRaider was installed
            Download_RR();

            // Download the Ecu defintions
            Download_XML();

            // Overwrite Settings.Xml with a good, working file. This removes any manual tweaking the user may attempt
            Setup_settingsXML();

            // Now that Settings.xml exists, we know where RomRaider.exe is installed 
            Find_RR();

            // Done. Now we can see if everything succeeded or not
            if (IsRR_RunningAlready() == true)
            {
                LabelECU.Content = "RomRaider Active";
            }
        }

        #region "Install Functions"

        // Options to Download and Install Java
        private void CheckJavaVer()
        {
            try
            {
                // A missing key makes OpenSubKey return null. The resulting exception lands in the
                // catch, so any failure to read the Java version leaves JavaHome null and starts
                // Download_Java.
                RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\JavaSoft\Java Runtime Environment");
                string currentVersion = localKey.GetValue("CurrentVersion").ToString();
                JavaHome = localKey.OpenSubKey(currentVersion).GetValue("JavaHome").ToString();
            }
            catch
            {
                Download_Java();
            }
        }
        private void Download_Java()
        {
            // The existence check skips the download when an earlier run already saved the
            // installer.
            if (System.IO.File.Exists(Java_Setup_FNP) == false)
            {
                try
                {
                    // Only argument or busy-client errors are thrown here. Network failures arrive
                    // later through DownloadFileCompleted, which still calls Install_Java.
                    wcJava.DownloadFileAsync(new Uri(JavaURL2), Java_Setup_FNPtemp);
                    LabelECU.Content = ("Downloading Java");
                }
                catch
                {
                    System.Windows.MessageBox.Show("Problem downloading Java");
                }
            }
            else
            {
                // File Exists already. Install Java.
                Install_Java();
            }
        }

        private void Install_Java()
        {
            // Copy the file from .temp to Java_Setup_FNP
            try
            {
                // Copy does not overwrite. When the installer already exists, or no .temp file is
                // present (the call from Download_Java's else branch), Copy throws and Delete is
                // skipped.
                System.IO.File.Copy(Java_Setup_FNPtemp, Java_Setup_FNP);
                System.IO.File.Delete(Java_Setup_FNPtemp);
            }
            catch { }

            // Reset the LabelECU.Content back to "Ready"
            LabelECU.Content = ("");

            // Ask the user if they are ready to install Java
            this.Topmost = false;
            MessageBoxResult result = System.Windows.MessageBox.Show("Would you like to install it now?", "Java is required for RomRaider to function", MessageBoxButton.YesNo);
            // The result is matched by its enum name, so the case labels must spell the
            // MessageBoxResult members exactly.
            switch (result.ToString())
            {
                case "Yes":
                    try
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = Java_Setup_FNP;
                        // Runs the installer silently with no reboot. Completion is picked up only
                        // through the Exited handler attached below.
                        proc.StartInfo.Arguments = "/s REBOOT=0 SPONSORS=0 AUTO_UPDATE=0";
                        proc.Start();
                        proc.EnableRaisingEvents = true;
                        proc.Exited += new EventHandler(ProcJavaInstaller_Exited);
                        LabelECU.Content = ("Installing jre-8u251-windows-i586.exe");
                    }
                    catch
                    {
                        ButtonTune.ToolTip = ("Please install Java to enable Advanced Tuning in RomRaider");
                        ButtonTune.Visibility = System.Windows.Visibility.Visible;
                        IsFoundRR();
                    }
                    break;
                case "No":
                    ButtonTune.ToolTip = ("Please install Java to enable Advanced Tuning in RomRaider");
                    ButtonTune.Visibility = System.Windows.Visibility.Visible;
                    IsFoundRR();
                    break;
            }
            this.Topmost = true;
        }
        private void ProcJavaInstaller_Exited(object sender, EventArgs e)
        {
            // Exited is raised off the UI thread, so all control access is marshalled through the
            // Dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                // Reset the LabelECU.Content back to "Ready"
                LabelECU.Content = ("");
                // Re-reads the registry. If Java is still not found, Download_Java runs again, and
                // because the installer file now exists it goes straight back to the install
                // prompt.
                CheckJavaVer();

                // Check if we can find RR.exe
                if (RRexeFNP == null)
                {
                    // Cannot find RR.exe, lets install it if possible...
                    Install_RR();
                }
                else
                {
                    IsFoundRR();
                }
            });
        }

        private void Download_RR()
        {
            // The whole file is read into memory just to compare its length with RRsetupFileSize.
            // A matching size means no download.
            if (System.IO.File.Exists(RRsetupFNP) == true)  // verify RomRaider0.6.0APR62020-setup.exe is not corrupted
            {
                if (System.IO.File.ReadAllBytes(RRsetupFNP).Length == RRsetupFileSize)    // file exists and is good
                {

                }
                else    // file size of RomRaider0.6.0APR62020-setup.exe doesn't match
                {
                    try { wcRR.DownloadFileAsync(new Uri(RRinstallURL), RRsetupFNPtemp); }
                    catch { System.Windows.MessageBox.Show("File size mismatch. Tried downloading RomRaider0.6.0APR62020-setup.exe, but there was an ERROR"); }
                }
            }
            else  // RomRaider0.6.0APR62020-setup.exe not found in download directory
            {
                try { wcRR.DownloadFileAsync(new Uri(RRinstallURL), RRsetupFNPtemp); }
                catch { System.Windows.MessageBox.Show("File did not exist. Tried downloading RomRaider0.6.0APR62020-setup.exe, but there was an ERROR"); }
            }
        }

        // File Downloaded Handlers
        private void RR_downloaded()
        {
            // Copy the file from .temp to RRsetupFNP

            try
            {
                // Unlike the Java and XML handlers, this copy overwrites, so a fresh download
                // always replaces a wrong-sized installer.
                System.IO.File.Copy(RRsetupFNPtemp, RRsetupFNP, true);
                System.IO.File.Delete(RRsetupFNPtemp);
            }
            catch { }

            // When the executable path is already known, nothing is installed. Otherwise
            // Install_RR runs whether or not the recursive search has finished, provided it has
            // not set RRexeFNP yet.
            if (RRexeFNP != null) // known because settings.xml already exists
            {
            }
            else // settings.xml does not exist
            {
                // t1FindRRrecursive is only assigned inside Find_RR_Recursive.
                if (t1FindRRrecursive.IsCompleted == true) 
                {
                    Install_RR();
                } 
                else   // Task1, Find_RR_Recursive, is still running
                {
                    if (RRexeFNP == null) // Task1, Find_RR_Recursive, did not find RRexeFNP
                    {
                        Install_RR();
                    }
                    else
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing until JavaHome is set. After a Java install, ProcJavaInstaller_Exited calls
        /// this again, so the two prompts always come in the order Java, then the tuning
        /// application.
        /// </summary>
        private void Install_RR()
        {
            // Check for known dependency first
            if (JavaHome != null) // java download has completed and is installed. 
            {
                // Ask the user if they are ready to install RomRaider
                this.Topmost = false;
                LabelECU.Content = ("");
                MessageBoxResult result = System.Windows.MessageBox.Show("Would you like to install it now?", "RomRaider is required for Advanced Tuning...", MessageBoxButton.YesNo);
                this.Topmost = true;
                switch (result.ToString())
                {
                    case "Yes":
                        if (System.IO.File.Exists(RRsetupFNP))
                        {
                            if (new FileInfo(RRsetupFNP).Length == RRsetupFileSize)
                            {
                                try
                                {
                                    // WaitForExit blocks the UI thread until the setup program
                                    // closes. The window is repositioned afterwards because the
                                    // setup resizes it.
                                    Process process = Process.Start(RRsetupFNP);
                                    process.WaitForExit();
                                    MoveAppToBottomRight(); // RR Setup has resized our app, resize it back
                                    ButtonTune.Content = ("Refresh");
                                    ButtonTune.ToolTip = ("Click to Initialize RomRaider");
                                }
                                catch
                                {
                                    ButtonTune.ToolTip = ("Please install RomRaider to enable Advanced Tuning");
                                    IsFoundRR();
                                }

                                // make the Advanced Tuning Button visible
                                ButtonTune.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                // File Size mismatch, delete and download proper file
                                System.IO.File.Delete(RRsetupFNP);
                                // Find_RR_Setup_Recursive may have pointed RRsetupFNP at a copy
                                // elsewhere under the profile. The default path is restored so
                                // Download_RR writes to and checks the usual location.
                                RRsetupFNP = uDir + @"\.RomRaider\RomRaider0.6.0APR62020-setup.exe";
                                Download_RR();
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Please try again after downloading RomRaider0.6.0APR62020-setup.exe");
                        }
                        break;
                    case "No":
                        ButtonTune.ToolTip = ("Please install RomRaider to enable Advanced Tuning");
                        ButtonTune.Visibility = System.Windows.Visibility.Visible;
                        IsFoundRR();
                        break;
                }
            }
            else
            {
                // Java Did not Sucessfully Install. If prompted and Java was installed, it failed
                // If not prompted, then java download not yet finished
            }

        }

        /// <summary>
        /// Copy does not overwrite, so an existing definition file is kept and the .temp file is
        /// left behind. RefreshDefinitions downloads straight to the final path, so in that case no
        /// .temp exists and this handler changes nothing.
        /// </summary>
        private void XML_ECU_downloaded()
        {
            /// Once .Temp file has been written and closed, move it, failing to close it before moving results in error
            try
            {
                System.IO.File.Copy(GH_XML_ECU_FNP + ".temp", GH_XML_ECU_FNP);
                System.IO.File.Delete(GH_XML_ECU_FNP + ".temp");
            }
            catch { }
        }
        private void XML_Log_downloaded()
        {
            /// Once .Temp file has been written and closed, move it, failing to close it before moving results in error
            try
            {
                System.IO.File.Copy(GH_XML_Log_FNP + ".temp", GH_XML_Log_FNP);
                System.IO.File.Delete(GH_XML_Log_FNP + ".temp");
            }
            catch { }
        }
        private void XML_Dyno_downloaded()
        {
            /// Once .Temp file has been written and closed, move it, failing to close it before moving results in error
            try
            {
                System.IO.File.Copy(GH_XML_Dyno_FNP + ".temp", GH_XML_Dyno_FNP);
                System.IO.File.Delete(GH_XML_Dyno_FNP + ".temp");
            }
            catch { }
        }

        // XML files watchdog
        private void Download_XML()
        {
            // Download only the files that are missing, with no File Size checking

            if (File.Exists(GH_XML_ECU_FNP) == false)   // if XML nfile does not exist on system
            {
                try
                {
                    wcXML_ECU.DownloadFileAsync(new Uri(GH_XML_ECU_URL), GH_XML_ECU_FNP + ".temp");
                }
                catch
                {
                    // do not show MessageBox.Show at the whim of the user please...
                }
            }

            if (File.Exists(GH_XML_Log_FNP) == false)   // if XML nfile does not exist on system
            {
                try
                {
                    wcXML_Logger.DownloadFileAsync(new Uri(GH_XML_Log_URL), GH_XML_Log_FNP + ".temp");
                }
                catch
                {
                    // nothing
                }
            }

            if (File.Exists(GH_XML_Dyno_FNP) == false)   // if XML nfile does not exist on system
            {
                try
                {
                    wcXML_Dyno.DownloadFileAsync(new Uri(GH_XML_Dyno_URL), GH_XML_Dyno_FNP + ".temp");
                }
                catch
                {
                    // nothing
                }
            }
        }
        
        // RomRaider Settings.Xml functions
        private void Setup_settingsXML()
        {
            // Load settings.xml for online update
            string sxml;
            // Both branches continue into the same edits below. A fresh file gets the desktop
            // logging path and the dtd, while an existing file keeps its own values except for
            // what the replacements force.
            if (File.Exists(RRsettingsFNP))
            {   // default settings created at fresh install
                sxml = File.ReadAllText(RRsettingsFNP);
            }
            else // fresh settings.xml is created below, along with the dtd file it reads, cars_def.dtd
            {   
                // cars_def.dtd is used by Dyno Support, read from the User Profile Folder
                System.IO.File.WriteAllText(DTD_Dyno_FNP, MS41_ECU_Portal.Properties.Resources.cars_def);
                
                // On a fresh install, the default text is written to disk before the edits below,
                // so the comparison at the end always finds a change and saves a second time.
                sxml = MS41_ECU_Portal.Properties.Resources.settings___default;

                // Change default location of Save path to the desktop
                sxml = sxml.Replace("<filelogging path=\"C:\\\"", "<filelogging path=\"" + uDesktop + "\"");   // change the save default to the desktop

                // Write New settings.xml using Default Settings
                File.WriteAllText(RRsettingsFNP, sxml);
            }

            // Maximize
            sxml = sxml.Replace("<maximized value=\"false\"/>", "<maximized value=\"true\"/>");
            
            // Stop savedebugtables if they are not on by default
            sxml = sxml.Replace("<savedebugtables value=\"true\"/>", "<savedebugtables value=\"false\"/>");
            
            // Switch to DS2 Modus
            string OldSSM = "<protocol name=\"SSM\"";
            string NewDS2 = "<protocol name=\"DS2\"";
            sxml = sxml.Replace(OldSSM, NewDS2);

            // Standardize the Communications method, DS2 = ISO9141
            string OldISO15765 = "transport =\"ISO15765\"";
            string NewISO9141 = "transport =\"ISO9141\"";
            sxml = sxml.Replace(OldISO15765, NewISO9141);

            // fastpoll should be, and will only work in SSM mode
            string OldFastpoll = "fastpoll=\"true\"";
            string NewFastpoll = "fastpoll=\"false\"";
            sxml = sxml.Replace(OldFastpoll, NewFastpoll);

            // Install MS41 Logger Definition
            // Will be overwritten after completion of the recursive search for RR.Exe
            int start = sxml.IndexOf("<definition path");    // first occurance only
            // Everything from the first "<definition path" up to the first "<profile path" is
            // replaced with a single definition line. Both tags must exist with definition first,
            // or Substring gets a negative index or length and throws. Replace swaps every
            // occurrence of that exact span, not just the first.
            int end = sxml.IndexOf("<profile path");
            sxml = sxml.Replace(sxml.Substring(start, end - start), "<definition path=\"" + GH_XML_Log_FNP + "\"/>\n\t\t");
            
            // Change the default logging directory for Image Out
            if (sxml.Contains("<image_dir/>"))
            {
                // Runs only while image_dir is empty, so a path the user already set is left
                // alone.
                start = sxml.IndexOf("<image_dir");    // first occurance only
                end = sxml.IndexOf("<repository-dir");
                sxml = sxml.Replace(sxml.Substring(start, end - start), "<image_dir path=\"" + uDesktop + "\"/>\n\t\t");
            }

            // Check and Set Perminent Repository Path
            // Assuming RRexeFNP contains a valid path found by Recursive
            if (RRexeFNP != null)
            {
                start = sxml.IndexOf("<repository-dir path");    // first occurance only
                end = sxml.IndexOf("<ecudefinitionfile");
                // The repository folder is derived from the executable path. For example,
                // C:\P\RomRaider\RomRaider.exe becomes C:\P\RomRaider\repositories. Replace acts
                // on every occurrence of RRexeFN in the path.
                sxml = sxml.Replace(sxml.Substring(start, end - start), "<repository-dir path=\"" + RRexeFNP.Replace(RRexeFN, "repositories") + "\"/>\n\t\t");
                Console.WriteLine("updated settings.xml with found path to RomRaider");
            }

            // The file is re-read from disk so that an unchanged file is not rewritten.
            if (sxml != File.ReadAllText(RRsettingsFNP)) // only save if there's been a change to sxml
            {
                File.WriteAllText(RRsettingsFNP, sxml);
                Console.WriteLine("settings.xml updated and saved");
            }
        }

        // RomRaider Location Search Utility
        private void Find_RR()
        {
            // settings.xml holds the directory to the repositories folder

            if (File.Exists(RRsettingsFNP))
            {
                // Read the directory out of settings.xml        
                fileContent = System.IO.File.ReadAllLines(RRsettingsFNP); // read settings.xml into memory
                bool found = false;
                foreach (string strTemp in fileContent) // check line by line         
                {
                    if (strTemp.Contains("repository-dir path"))
                    {
                        found = true;
                        // Every matching line is processed, so the last one wins. For example,
                        // <repository-dir path="C:\P\repositories"/> becomes C:\P\RomRaider.exe. A
                        // line without that exact suffix yields a path that fails File.Exists and
                        // leads to the recursive search.
                        RRexeFNP = strTemp.Trim(); // sample: 			<repository-dir path="C:\Program Files (x86)\RomRaider\repositories"/>                                   
                        RRexeFNP = RRexeFNP.Replace(@"<repository-dir path=""", "");  //remove the xml markup 
                        RRexeFNP = RRexeFNP.Replace(@"repositories""/>", RRexeFN);    // append the filename 
                    }
                }

                if (found == true)
                {
                    // A stale path, for instance after the application was moved or uninstalled,
                    // falls through to the background search instead of an error.
                    if (File.Exists(RRexeFNP) == false)
                    {
                        Console.WriteLine("RR NOT FOUND where settings.xml says");
                        // perform a long recursive search of the Programs files folder for RomRaider.exe, set path directory in settings.xml
                        // Run in a thread
                        Find_RR_Recursive();
                    }
                    else
                    {
                        IsFoundRR();
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("ERROR: Unable to parse RomRaider settings.xml \n" + RRsettingsFNP);
                }
            }
            else
            {
                // settings.xml not created yet
            }


        }

        public void Find_RR_Recursive()
        {
            // Runs on a pool thread. RRexeFNP is written here and read on the UI thread, and all
            // UI work goes through Dispatcher.Invoke, which blocks this thread until the UI thread
            // has run it.
            Action<object> myaction = (object obj) =>
            {
                // GetAllFiles is lazy. Count() and ElementAt each walk the directory tree again.
                IEnumerable<string> allfiles = GetAllFiles(pDir, RRexeFN);

                // if nothing was found in pDir, try the user Dir (through user defined path, portable)
                if (allfiles.Count() < 1)
                {
                    // expensive...
                    allfiles = GetAllFiles(uDir, RRexeFN);
                }

                // assume only 1 instance of RRFN appears....
                if (allfiles.Count() > 0)
                {
                    // The first match in enumeration order is taken. Later copies are ignored.
                    RRexeFNP = allfiles.ElementAt(0);
                    Console.WriteLine("line481: RR path was found after recursive search = " + RRexeFNP);

                    // write new settings to settings.xml on the UI thread
                    this.Dispatcher.Invoke(() =>
                    {
                        Setup_settingsXML();
                        IsFoundRR();
                    });
                }
                else // no RR.Exe exists
                {
                    RRexeFNP = null;
                    Console.WriteLine("RR not installed! Searching for RR Setup.exe");

                    // search for the RR installer on the UI thread
                    this.Dispatcher.Invoke(() =>
                    {
                        Find_RR_Setup_Recursive();
                    });
                }
            };

            // The state object is only a label. The action never reads it.
            t1FindRRrecursive = new Task(myaction, "Find RomRaider via Recursive Search");
            t1FindRRrecursive.Start();
        }

        public void Find_RR_Setup_Recursive()
        {
            Action<object> myaction = (object obj) =>
            {
                // RomRaider is not installed, install the local Setup.exe
                IEnumerable<string> allfiles = GetAllFiles(uDir, RRinstallFN);

                // assume only 1 instance of RRFN appears....
                if (allfiles.Count() > 0)
                {
                    // Overrides the default setup path. Install_RR then checks this copy's size
                    // against RRsetupFileSize like any other.
                    RRsetupFNP = allfiles.ElementAt(0);
                    // install RR on the UI thread
                    this.Dispatcher.Invoke(() =>
                    {
                        Install_RR();
                    });
                }
            };

            t1FindRRsetuprecursive = new Task(myaction, "Find RomRaider via Recursive Search");
            t1FindRRsetuprecursive.Start();
        }

        IEnumerable<string> GetAllFiles(string path, string searchPattern)
        {
            // Union drops duplicate paths. A failing subdirectory contributes an empty sequence
            // instead of ending the whole search.
            return Directory.EnumerateFiles(path, searchPattern).Union(
                Directory.EnumerateDirectories(path).SelectMany(d =>
                {
                    try
                    {
                        return GetAllFiles(d, searchPattern);
                    }
                    catch
                    {
                        return Enumerable.Empty<string>();
                    }
                }));
        }
        
        private void Add_ECU_XML()
        {
            /// This function adds the ECU definition file entry, after parsing it into NewAdd var below.

            ///		<files>
            ///			<ecudefinitionfile name="%USERPROFILE%\.RomRaider\MS41 ECU Definitions.xml"/> <--- Added
            ///			<ecudefinitionfile/>  <--- Replaced
            ///		</files>

            string sxml = File.ReadAllText(RRsettingsFNP);
            // The check looks for the file name anywhere in settings.xml, so repeated calls add
            // the entry only once. The insert lands after every "<files>" tag, and the empty
            // placeholder is removed.
            if (sxml.Contains(GH_XML_ECU_FN) == false)
            {
                string NewAdd = "<ecudefinitionfile name=\"" + GH_XML_ECU_FNP + "\"/>";
                sxml = sxml.Replace("<files>", "<files>" + "\n\t\t" + NewAdd);
                sxml = sxml.Replace("<ecudefinitionfile/>", "");
                File.WriteAllText(RRsettingsFNP, sxml);
            }
        }
        #endregion
        #region "LoadFile Options"


        /// <summary>
        /// The Tune state requires both the executable on disk and JavaHome. Otherwise the button
        /// offers Install. The MS41ECUPortal.temp file left by Test is resolved against the current
        /// working directory, not the executable's folder.
        /// </summary>
        public void IsFoundRR()
        {
            // Determine state and Update GUI

            if (File.Exists(RRexeFNP) & JavaHome != null)
            {
                Add_ECU_XML();

                // Reset the LabelECU.Content back to "Ready"
                LabelECU.Content = ("");

                // destination print out
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(RRexeFNP);
                ButtonTune.ToolTip = ("Click to Launch RomRaider \n\nRomRaider: " + fvi.FileVersion + "\nJava: " + JavaHome);
                ButtonTune.Content = ("Tune");
                ButtonTune.Visibility = System.Windows.Visibility.Visible;

                // Clean up if reinstalling
                if (File.Exists("MS41ECUPortal.temp"))
                    File.Delete("MS41ECUPortal.temp");
            }
            else
            {
                ButtonTune.Content = ("Install");
            }
        }

        /// <summary>
        /// Watches the whole user profile, including subfolders, for any .bin file, not just the
        /// one passed to the tuning application. A new watcher is created on every launch.
        /// </summary>
        private void MonitorRR()
        {
            // File watchdog
            UserFileWatcher = new FileSystemWatcher();
            // LastWrite is not in the filter, so Changed events come from access and name changes,
            // and Created covers files saved under a new name.
            UserFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastAccess;
            UserFileWatcher.Path = uDir;
            UserFileWatcher.IncludeSubdirectories = true;
            UserFileWatcher.Filter = "*.bin";
            UserFileWatcher.EnableRaisingEvents = true;
            UserFileWatcher.Changed += new FileSystemEventHandler(OnChanged);
            UserFileWatcher.Created += new FileSystemEventHandler(OnChanged); // because auto save dialog. Hardcoded .bin ext as seen above
            UserFileWatcher.Renamed += new RenamedEventHandler(OnRenamed);
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // Specify what is done when a file is changed or created.
            Console.WriteLine($"File: {e.FullPath} {e.ChangeType}");

            // Watcher events arrive on a pool thread, so the reload is marshalled to the UI
            // thread. It replaces fileBytes, discarding any unsaved toggles.
            this.Dispatcher.Invoke(() =>
            {
                UserFileName = e.FullPath;
                ReadFile(e.FullPath);
            });
        }
        private void OnRenamed(object source, RenamedEventArgs e) // Renamed events are not expected
        {
            Console.WriteLine($"File: {e.OldFullPath} renamed to {e.FullPath}");
        }

        /// <summary>
        /// Both checks use the executable's last write time. A time in the future closes the app,
        /// and an age over AppTimer only shows a warning.
        /// </summary>
        private void CheckStaleApp()
        {

            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            AppVer = fvi.FileVersion;
            ButtonHelp.ToolTip = "MS41 ECU Portal Version: " + fvi.FileVersion + "\n\n" + ButtonHelp.ToolTip;

            FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            if (DateTime.Now.CompareTo(fi.LastWriteTime) < 0)
            {
                // Checking time returns false - system time has issues
                System.Windows.MessageBox.Show("ERROR: System Time Mismatch");
                this.Close();
            }
            else
            {
                // Fractional days count. With AppTimer at 14, an age of 14.1 days already shows
                // the message.
                if (DateTime.Now.Subtract(fi.LastWriteTime).TotalDays > AppTimer)
                {
                    System.Windows.MessageBox.Show("Please download MS41 ECU Portal, again.");
                }
            }
        }
        /// <summary>
        /// A running executable can be renamed but not overwritten, so it is moved aside before the
        /// new build is downloaded under its original name.
        /// </summary>
        private void Test(object sender, RoutedEventArgs e)
        {
            // Get current assembly filepath
            Assembly ass = Assembly.GetEntryAssembly();
            if (ass == null) ass = Assembly.GetCallingAssembly();

            string mydir = Path.GetDirectoryName(ass.Location);                    // current directory
            string myfile = Path.GetFileNameWithoutExtension(ass.Location);        // current filename, sans-ext
            string myext = Path.GetExtension(ass.Location);                        // extension

            // This is a relative path, so it resolves against the working directory. IsFoundRR
            // deletes it on a later run started from the same directory.
            string mytempfile = "MS41ECUPortal.temp";
            string newfile = Path.Combine(mydir, myfile + myext);				// full path with app name, expected ext

            // delete and overwrite mytempfile if it already exists
            if (File.Exists(mytempfile))
                File.Delete(mytempfile);            // verify not hidden or locked

            // move the running app aside and download the new version in its place
            File.Move(newfile, mytempfile);

            try
            {
                // This is a synchronous download on the UI thread. It shares wcXML_ECU, so if an
                // asynchronous definition download is still running it throws, and the catch moves
                // the old executable back.
                wcXML_ECU.DownloadFile(new Uri(GH_MS41_ECU_Portal_URL), newfile);
            }
            catch
            {
                // put the running app back in its place
                File.Move(mytempfile, newfile);
                System.Windows.MessageBox.Show("Problem downloading MS41 ECU Portal");
                return;
            }

            // also load the new program we are about to close
            Process.Start(newfile);
            Form.Close();
        }
        // Options to Refresh the RomRaider Settings and Def Files
        private void RefreshRRSettings(object sender, RoutedEventArgs e)
        {
            // Clean up RomRaider settings.xml, manual overwrite for fresh settings.xml
            if (File.Exists(RRsettingsFNP))
            {
                // Deleting the file makes Setup_settingsXML rebuild it from the embedded default
                // instead of patching the old one.
                File.Delete(RRsettingsFNP);
            }

            // Re-makes settings.xml
            BeginJobs(null, null);
        }
        /// <summary>
        /// The ping waits up to 2000 ms on the UI thread. The three downloads use separate clients
        /// so they can run together. A client still busy from an earlier request throws, which
        /// shows its message.
        /// </summary>
        private void RefreshDefinitions(object sender, RoutedEventArgs e)
        {

            // Download the ECU Definition Check
            // Ping the internet first to test connectivity
            if (NetworkInterface.GetIsNetworkAvailable() && new Ping().Send(new System.Net.IPAddress(new byte[] { 8, 8, 8, 8 }), 2000).Status == IPStatus.Success)
            {
                // Get New ECU Definition File (overwrite regardless)
                try
                {
                    // The download targets the final path directly, so the existing file is
                    // overwritten.
                    wcXML_ECU.DownloadFileAsync(new Uri(GH_XML_ECU_URL), GH_XML_ECU_FNP);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Problem downloading " + GH_XML_ECU_FN);
                }

                // Get New Logger Definition File (overwrite regardless)
                try
                {
                    wcXML_Logger.DownloadFileAsync(new Uri(GH_XML_Log_URL), GH_XML_Log_FNP);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Problem downloading " + GH_XML_Log_FN);
                }

                // Get New Dyno Definition File (overwrite regardless)
                try
                {
                    wcXML_Dyno.DownloadFileAsync(new Uri(GH_XML_Dyno_URL), GH_XML_Dyno_FNP);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Problem downloading " + GH_XML_Dyno_FN);
                }
            }
            else // not connected to the internet
            {
                System.Windows.MessageBox.Show("Internet Connection not detected. Google DNS 8.8.8.8 is unreachable." + "\n\n" + " Unable to update MS41 Definitions.");
            }
        }
        #endregion
        #region "LoadFile, ReadFile, LoadOptions"

        private void LoadFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                // Set filter options and filter index.
                Filter = "MS41 ECU (*.bin)|*.bin|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            // Get User File Input, show .bin (default) 
            // only allow one file to be imported at a time
            if (openFileDialog.ShowDialog() == true)
            {
                UserFileName = openFileDialog.FileName;
                ReadFile(UserFileName);
            }
        }

        /// <summary>
        /// The file length alone decides the layout. For a 256 KB file the block starts at 0x14000
        /// (81920) and ends at 0x1A000, well inside 0x40000.
        /// </summary>
        public void ReadFile(string fnp)
        {
            // Update tooltip with the full path name
            LabelECU.ToolTip = (fnp);

            // Load the file into the variable fileBytes (as Byte[]) rather than fileContent (a string[] containing an array of hexadecimal strings)
            fileBytes = System.IO.File.ReadAllBytes(fnp);

            // Determine if file bytes length is either compatible or incompatible with the tune.
            switch (fileBytes.Length)
            {
                case FileLen24KB: // Standard .bin 
                    loc24KB = 0x0;
                    LoadOptions();
                    break;
                case FileLen256KB: // .bin with Logger + Dyno Files 
                    // Every offset in LoadOptions shifts by this amount. The CAL ID, for example,
                    // is read from 0x1400E and 0x1400F.
                    loc24KB = 0x14000;
                    LoadOptions();
                    break;
                default:
                    // Overlay the warning mask
                    MaskCB.Visibility = System.Windows.Visibility.Visible;

                    // Delete Dropped File name from variable
                    UserFileName = null;

                    // Flip Tune Button back from Save, as there is no file to save to
                    IsFoundRR();

                    // Reset the LabelECU.Content back to "Ready"
                    LabelECU.Content = ("");

                    // Hide the Logo
                    ImageLogo.Visibility = System.Windows.Visibility.Hidden;
                    this.Topmost = false;
                    System.Windows.MessageBox.Show("File is not compatible. Please select another file.");
                    this.Topmost = true;
                    break;
            }
        }

        /// <summary>
        /// The CAL ID is the two ASCII bytes at 0x0E and 0x0F of the block, and it picks which
        /// O2Chan variant is built. The offsets and trailing numbers are passed to ECUOptions
        /// exactly as written.
        /// </summary>
        public void LoadOptions()
        {
            // Make Focus
            Form.Activate();

            // Flip Tune Button back to Install
            IsFoundRR();

            // Determine ID Calibration
            IDcal = System.Text.Encoding.ASCII.GetString(new byte[] { fileBytes[0x0E + loc24KB], fileBytes[0x0F + loc24KB] });
            LabelECU.Content = ("CAL ID : " + IDcal);

            // Run Methods to Check T0 - T10 Function Options
            VANOS = new ECUOptions(ref fileBytes, "VANOS", 0x04 + loc24KB, 5);
            LabelVANOS.Content = VANOS.State;

            Knock = new ECUOptions(ref fileBytes, "Knock", 0x05 + loc24KB, 7);
            LabelKnock.Content = Knock.State;

            // Different caljects have different locations for O2
            if ((IDcal == "12") | (IDcal == "60") | (IDcal == "85"))
            {
                // The non-short-circuit | gives the same result as || here, because the
                // comparisons have no side effects.
                O2Chan = new ECUOptions(ref fileBytes, "O2Chan", 0x06 + loc24KB, 3, 4);
                LabelO2Chan.Content = (O2Chan.State);
            }
            else if ((IDcal == "41") | (IDcal == "42"))
            {
                O2Chan = new ECUOptions(ref fileBytes, "O2Chan4142", 0x06 + loc24KB, 2, 3, 4);
                LabelO2Chan.Content = O2Chan.State;
            }
            else if (IDcal == "59")
            {
                O2Chan = new ECUOptions(ref fileBytes, "O2Chan59", 0x06 + loc24KB, 2, 3, 4);
                LabelO2Chan.Content = O2Chan.State;
            }
            else
            {
                // The O2 bits' place is known only for the CAL IDs above
                O2Chan = null;
                LabelO2Chan.Content = ("[Unknown]");
            }
            // The button is disabled whenever O2Chan is null, which is the only thing keeping
            // ToggleO2Chan from being called without an instance.
            ButtonO2Chan.IsEnabled = (O2Chan != null);

            ASC = new ECUOptions(ref fileBytes, "ASC", 0x07 + loc24KB, 0);
            LabelASC.Content = ASC.State;

            AKF = new ECUOptions(ref fileBytes, "AKF", 0x07 + loc24KB, 3);
            LabelAKF.Content = AKF.State;

            CRC24KB = new ECUOptions(ref fileBytes, "CRC24KB", 0x07 + loc24KB, 4);
            LabelCRC24KB.Content = CRC24KB.State;

            ORVR = new ECUOptions(ref fileBytes, "ORVR", 0x07 + loc24KB, 7);
            LabelORVR.Content = ORVR.State;

            IACV = new ECUOptions(ref fileBytes, "IACV", 0x08 + loc24KB, 2);
            LabelIACV.Content = IACV.State;

            Muff = new ECUOptions(ref fileBytes, "Muff", 0x08 + loc24KB, 3);
            LabelMuff.Content = Muff.State;

            Evap = new ECUOptions(ref fileBytes, "Evap", 0x08 + loc24KB, 4, 5, 6);
            LabelEvap.Content = Evap.State;

            EWS = new ECUOptions(ref fileBytes, "EWS", 0x08 + loc24KB, 7);
            LabelEWS.Content = EWS.State;

            // Remove the Mask
            MaskCB.Visibility = System.Windows.Visibility.Hidden;

            // Show the static image
            ImageLogo.Visibility = System.Windows.Visibility.Visible;
            ButtonTest.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion
        #region "Toggle Tuning Options"

        /// <summary>
        /// Toggle takes fileBytes by ref and changes it in memory. Switching the button to Save is
        /// what later writes the change to UserFileName.
        /// </summary>
        private void ToggleO2Chan(object sender, RoutedEventArgs e)
        {
            LabelO2Chan.Content = (O2Chan.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleVANOS(object sender, RoutedEventArgs e)
        {
            LabelVANOS.Content = (VANOS.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleIACV(object sender, RoutedEventArgs e)
        {
            LabelIACV.Content = (IACV.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }

        private void ToggleKnock(object sender, RoutedEventArgs e)
        {
            LabelKnock.Content = (Knock.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleASC(object sender, RoutedEventArgs e)
        {
            LabelASC.Content = (ASC.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleEvap(object sender, RoutedEventArgs e)
        {
            LabelEvap.Content = (Evap.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleAKF(object sender, RoutedEventArgs e)
        {
            LabelAKF.Content = (AKF.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleORVR(object sender, RoutedEventArgs e)
        {
            LabelORVR.Content = (ORVR.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleMuff(object sender, RoutedEventArgs e)
        {
            LabelMuff.Content = (Muff.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleEWS(object sender, RoutedEventArgs e)
        {
            LabelEWS.Content = (EWS.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }
        private void ToggleCRC24KB(object sender, RoutedEventArgs e)
        {
            LabelCRC24KB.Content = (CRC24KB.Toggle(ref fileBytes));
            ButtonTune.Content = ("Save");
            ButtonTune.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion
        #region "Launch Utilities"

        /// <summary>
        /// Button content is the state machine. Tune and Install come from IsFoundRR, Save comes
        /// from the Toggle handlers, and Refresh comes from Install_RR after setup.
        /// </summary>
        public void TuneFile(object sender, RoutedEventArgs e)
        {
            // FYI: RomRaider.exe Status is checked after program launch, only updated here

            switch (ButtonTune.Content)
            {
                case "Tune":
                    LaunchRR();
                    break;

                // Writes over the file currently named in UserFileName, which may be a file the
                // watcher picked up rather than the one the user opened.
                case "Save":
                    // Write the modified bytes to the bin file being used by RomRaider
                    File.WriteAllBytes(UserFileName, fileBytes);

                    // Test the RomRaider state again here
                    if (File.Exists(RRexeFNP) & JavaHome != null)
                    {
                        ButtonTune.Content = ("Tune");
                    }
                    else
                    {
                        ButtonTune.Content = ("Install");
                    }



                    break;

                case "Install": //RomRaider is not installed, lets install it
                    if (JavaHome != null)
                        Install_RR();
                    else
                        Install_Java();
                    break;

                // Find_RR re-reads settings.xml, which the setup program may have changed.
                case "Refresh":
                    Find_RR();
                    break;
            }

        }

        /// <summary>
        /// The working directory is the user profile. The watcher starts only when a file is
        /// passed, so launching without a file leaves UserFileWatcher unset.
        /// </summary>
        public void LaunchRR()
        {
            // Launch RomRaider with Bin passed as argument
            RRproc = new Process();
            RRproc.StartInfo.FileName = RRexeFNP;
            RRproc.StartInfo.WorkingDirectory = uDir;

            // pass the loaded file and watch it for changes
            if (UserFileName != null)
            {
                // The quotes keep paths with spaces as a single argument.
                RRproc.StartInfo.Arguments = "\"" + UserFileName + "\"";
                MonitorRR();
            }

            // Launch RomRaider
            try
            {
                RRproc.Start();
                MoveAppToBottomRight();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("UNEXPECTED : Unable to launch RomRaider for some reason..." + "\n\n" + ex.Message);
            }


        }

        private void MoveAppToBottomRight()
        {       // RomRaider0.6.0APR62020-setup.exe Install Resizes the GUI

            double width = SystemParameters.PrimaryScreenWidth;
            double height = SystemParameters.PrimaryScreenHeight;
            // Worked example: on a 1920x1080 screen with a 1040 work area, the taskbar is 40. A
            // 300x200 window is placed at Left 1615 and Top 1080-200-40-20 = 820.
            double taskbarHeight = height - SystemParameters.WorkArea.Height;
            this.Left = width - this.ActualWidth - 5;
            this.Top = (height - this.ActualHeight - taskbarHeight) - 20;
        }
        #endregion

        private void Exit(object sender, RoutedEventArgs e)
        {
            // Close RomRaider if it's open and a user file is loaded

            if (IsRR_RunningAlready() == true)
            {
                // Make sure we are not closing a different file
                if (UserFileName != null)
                {
                    // RRproc was just set by IsRR_RunningAlready to the first matching window.
                    // CloseMainWindow only asks that window to close, so the other application can
                    // still prompt to save.
                    RRproc.CloseMainWindow();
                }
            }

            Form.Close();
        }

        private void Help(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(MS41Wiki);
            }
            catch
            {
                System.Windows.MessageBox.Show("Unable to Launch TortaVan Wiki");
            }

        }

        public bool IsRR_RunningAlready()
        {
            Process[] RR_processes = Process.GetProcesses();
            foreach (Process tempProc in RR_processes)
            {
                // Both substrings must appear in the title. Processes without a main window have
                // an empty title and never match.
                if (tempProc.MainWindowTitle.Contains("RomRaider") && tempProc.MainWindowTitle.Contains("ECU Editor"))
                {
                    RRproc = tempProc;
                    return true;
                }
            }
            RRproc = null;
            return false;
        }

        #region "Drag and Drop File Loader"
        private void LoadFile_GUI_Drop(object sender, DragEventArgs e)
        {
            // The user is only allowed to drop a single file

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                if (fileList.Length > 1)
                {
                    this.Topmost = false;
                    System.Windows.MessageBox.Show("Please only drop one file at a time!");
                    this.Topmost = true;
                }
                else
                {
                    // Set before ReadFile, which clears it again if the size is rejected. The
                    // handler already runs on the UI thread, so Invoke runs synchronously.
                    UserFileName = fileList.ElementAt(0);
                    this.Dispatcher.Invoke(() =>
                    {
                        ReadFile(fileList.ElementAt(0));
                    });

                }
            }
        }
        #endregion
        #region "Mouse Events to Move GUI"
        private void MoveGUI(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }
        #endregion


        // Folder and file search helpers
        private static void GetAllFolders(string path, int indent, string search_pattern)
        {
            try
            {
                // Junctions and symbolic links are skipped so the walk cannot loop. Only
                // access-denied errors are absorbed. The pattern filters directory names, so only
                // matching folders are descended into.
                if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    return;
                foreach (string directory in Directory.GetDirectories(path, search_pattern))
                {
                    Console.WriteLine("{0}{1}", new string(' ', indent), Path.GetFileName(directory));
                    GetAllFolders(directory, indent + 2, search_pattern);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
        }
        /// <summary>
        /// Unlike GetAllFiles, this collects results eagerly into one array. A directory whose
        /// files or subdirectories cannot be listed contributes what it can and the walk carries
        /// on.
        /// </summary>
        public string[] GetFilesFrom(string dir, string search_pattern, bool recursive)
        {
            List<string> filez = new List<string>();
            string[] goodmatch = new string[0];
            try
            {
                // added try for when disk C:\ contains inaccessible directory and ignoring exceptions
                goodmatch = Directory.GetFiles(dir, search_pattern, SearchOption.TopDirectoryOnly);
            }
            catch { }
            filez.AddRange(goodmatch);
            if (recursive)
            {
                string[] dirs = new string[0];
                try
                {
                    // added try for when disk C:\ contains inaccessible directory and ignoring exceptions
                    dirs = Directory.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly);
                }
                catch { }
                for (int i = 0; i < dirs.Length; i++)
                    filez.AddRange(GetFilesFrom(dirs[i], search_pattern, recursive));
            }
            return filez.ToArray();
        }

        private void LoadFile_GUI_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
            }
            else
            {
            }
        }

    }
}
