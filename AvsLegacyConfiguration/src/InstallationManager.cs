using AvsLegacyConfiguration.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace AvsLegacyConfiguration
{
    #region InstallationManager
    public class InstallationManager
    {
        #region REG_KEYS_SETTINGS
        protected static InstallationManager instance = null;

        /// <summary>
        /// Base path to product registry key
        /// </summary>
        public static string UINSTALL_REG_BASE_KEY ="HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";

        /// <summary>
        /// Base path to product registry key
        /// </summary>
        public static string REG_BASE_KEY = "HKEY_LOCAL_MACHINE\\Software\\Zalrevel Medical\\";

        /// <summary>
        /// Root registry location for Debrief settings
        /// </summary>
        public static string DEBRIEF_KEY_ROOT = "HKEY_LOCAL_MACHINE";

        /// <summary>
        /// Registry path to the Debrief executable for Debrief 3.9 and below
        /// </summary>
        public static string DEBRIEF_KEY = "Software\\Zalrevel Medical\\DebriefViewer";

        /// <summary>
        /// Registry path to the Debrief executable for Debrief 3.10 and up
        /// </summary>
        public static string DEBRIEF_KEY2 = "Software\\Zalrevel Medical\\Debrief Viewer";

        /// <summary>
        /// Registry path to the launcher associated with files with the .SSS extension
        /// </summary>
        public static string SSS_KEY = "HKEY_CLASSES_ROOT\\.sss";

        /// <summary>
        /// Product information to install legacy support
        /// </summary>
        public ProductInfo[] Products = new ProductInfo[7] { 
            new ProductInfo("AlsIA", REG_BASE_KEY+"ALS Simulator Instructor Application", "Path", "ri", true) 
            , new ProductInfo("SimMan", UINSTALL_REG_BASE_KEY+ "{F88D3E05-D7F3-4B20-A8AC-98888ECAA273}", "InstallLocation", "ri", true) 
            , new ProductInfo("SimBaby", UINSTALL_REG_BASE_KEY+ "{4CEE14CD-065F-4574-95CF-11808EA86242}", "InstallLocation", "ri", true) 
            , new ProductInfo("SimJunior", REG_BASE_KEY + "SimJunior Instructor Application", "Path", "ri", true) 
            , new ProductInfo("SimMom", REG_BASE_KEY + "SimMom Instructor Application", "Path", "ri", true) 
            , new ProductInfo("SimNewB", UINSTALL_REG_BASE_KEY + "{29EC74CE-2440-488F-B409-6EDD6D6C72E0}", "InstallLocation", "ri", true) 
            , new ProductInfo("SimMan3G", REG_BASE_KEY + "SimMan 3G", "InstallDir", "ri", false) 
        };

        public string ReplacedFilesFolder = "toReplace";
        public string[] ReplacedFiles = new string[2] { "hikclient.dll", "hikplaym4.dll" };
        #endregion

        public string[] DependencyFiles = new string[4] { 
              "preparedInfoVideo.264"
            , "avs2_lib.dll"
            , "AVSLegacyLibrary.dll"
            , "ICSharpCode.SharpZipLib.dll"
        };


        /// <summary>
        /// Lazy creation without locking; it is meant for a single UI thread.
        /// </summary>
        public static InstallationManager Get()
        {
            if (instance == null)
            {
                instance = new InstallationManager();
            }
            return instance;
        }

        /// <summary>
        /// Check installation status for all products
        /// </summary>
        /// <returns></returns>
        public List<InstallationData> GetInstallationStatus()
        {
            List<InstallationData> idl = new List<InstallationData>();
            foreach (ProductInfo pi in Products)
            {
                idl.Add(GetInstallationStatus(pi));
            }           
            return idl;
        }
        
        /// <summary>
        /// Get path to the product folser containing backup for original files
        /// if it is not exists, will create necessary folders
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        protected string GetBackupPath(ProductInfo pi)
        {
            // Backups live next to this executable, so moving or reinstalling the tool loses the
            // record that status checks and restores depend on.
            string backup = Path.GetDirectoryName(Application.ExecutablePath) + "\\backup";
            if (!Directory.Exists(backup))
            {
                Directory.CreateDirectory(backup);
            }

            // No separator is added, so the product folder is a sibling named after the backup
            // folder plus the product name, for example "backupSimMan" beside "backup", not a
            // folder inside it.
            backup = backup + pi.ProductName;
            if (!Directory.Exists(backup))
            {
                Directory.CreateDirectory(backup);
            }

            return backup;
        }
        
        /// <summary>
        /// Check installation status for required product
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        public InstallationData GetInstallationStatus(ProductInfo pi)
        {
            InstallationData id = new InstallationData();
            id.Product = pi.ProductName;
            // Unknown is overwritten on every path below; it shows only if a caller reads the
            // status before this method returns.
            id.SetStatus(InstallationStatus.Unknown);

            try
            {
                var kv = Registry.GetValue(pi.RegistryPath, pi.RegistryValue, null);
                if (kv == null)
                {
                    id.SetStatus(InstallationStatus.NotInstalled);
                }
                else
                {
                    string backup = GetBackupPath(pi);

                    if (pi.NeedReplaceDll)
                    {
                        // Only the first replaced file's backup is taken as the sign that an
                        // install has been attempted; the second file's backup is not checked
                        // here.
                        if (File.Exists(backup + "\\" + ReplacedFiles[0]))
                        {
                            if (IsSupportInstalled(pi))
                            {
                                id.SetStatus(InstallationStatus.LegacySupport);
                                return id;
                            }
                            else 
                            {
                                id.SetStatus(InstallationStatus.NoLegacySupport);                            
                            }
                        }
                        else
                        {
                            id.SetStatus(InstallationStatus.NoLegacySupport);
                        }
                    }
                    else
                    {
                        // Products that don't need the DLL swap are never touched by install or
                        // remove, and only report this status.
                        id.SetStatus(InstallationStatus.MayUseLocalService);
                    }
                }
            }
            catch (Exception e)
            {
                // Any registry or file failure, including being unable to create the backup
                // folder, becomes Error instead of propagating to the caller.
                id.SetStatus(InstallationStatus.Error);
            }
            return id;
        }
        
        /// <summary>
        /// Check if support for legacy device was installed 
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        protected bool IsSupportInstalled(ProductInfo pi)
        {
            var kv = Registry.GetValue(pi.RegistryPath, pi.RegistryValue, null);
            if (kv != null)
            {
                string path = kv.ToString();
                string productFolder = path + "\\" + pi.FilePath;
                int passed = 0;
                foreach (string filename in ReplacedFiles)
                {
                    FileStream o = null, r = null;
                    try
                    {
                        o = File.OpenRead(Path.Combine(productFolder, filename));
                        r = File.OpenRead(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + ReplacedFilesFolder, filename));

                        int matches = 0;
                        if (o.Length == r.Length)
                        {
                            for (int i = 0; i < o.Length; i++)
                            {
                                if (o.ReadByte() != r.ReadByte())
                                {
                                    break;
                                }
                                matches++;
                            }
                        }
                        // The length check keeps matches at zero for files of different size, so a
                        // non-empty file that differs in length never counts as matching; an empty
                        // product file counts as matching, since zero bytes compared equals its
                        // length.
                        if (matches == o.Length)
                        {
                            passed++;
                        }
                        else
                        {
                            // The first mismatching file ends the scan, so passed can only reach
                            // the file count when every replaced file is byte-identical to its
                            // copy in the replacement folder.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A missing or locked file shows a message and leaves passed short, so the
                        // product is reported as not installed rather than failing the whole
                        // check.
                        MessageBox.Show(string.Format(Resources.FileIsMissingOrLocked, filename + " " + e.ToString()));
                    }
                    finally
                    {
                        if (o != null)
                        {
                            o.Close();
                        }
                        if (r != null)
                        {
                            r.Close();
                        }
                    }
                }
                // Support counts as installed only when every entry of ReplacedFiles matched; with
                // two files, passed must reach 2.
                if (passed == ReplacedFiles.Count())
                {
                    return true;
                }
            }   
            return false;
        }
        
        /// <summary>
        /// Install legacy support for all products
        /// </summary>
        /// <returns></returns>
        public List<string> InstallLegacySupport()
        {
            List<string> errors = new List<string>();
            foreach (ProductInfo pi in Products)
            {
                List<string> errs = InstallLegacySupport(pi);
                foreach (string err in errs)
                {
                    errors.Add(err);
                }
            }

            //install debrief changes
            List<string> debrief_errs = InstallDebriefHook();
            foreach (string derr in debrief_errs)
            {
                errors.Add(derr);
            }
            
            return errors;
        }
        
        /// <summary>
        /// Remove legacy support from all products
        /// </summary>
        /// <returns></returns>
        public List<string> RemoveLegacySupport()
        {
            List<string> errors = new List<string>();
            foreach (ProductInfo pi in Products)
            {
                List<string> errs = RemoveLegacySupport(pi);
                foreach (string err in errs)
                {
                    errors.Add(err);
                }
            }

            //Remove debrief changes
            List<string> debrief_errs = RemoveDebriefHook();
            foreach (string derr in debrief_errs)
            {
                errors.Add(derr);
            }
            
            return errors;
        }
        
        /// <summary>
        /// Revert changes to Debrief Settings (for DebriefViewer installed in 3.9 and below)
        /// </summary>
        /// <returns></returns>
        protected List<string> RemoveDebriefHook()
        {
            string debriefKeyLocation = DEBRIEF_KEY_ROOT + "\\" + DEBRIEF_KEY;
            // OrigPath exists only if install found an earlier viewer, so its absence means the
            // keys were created by install and are cleared rather than restored.
            var debriefKeyValue = Registry.GetValue(debriefKeyLocation, "OrigPath", null);
            if (debriefKeyValue == null)
            {
                //we don't have an Original path listed? Then lets revert back to a blank Debrief install...
                try
                {
                    var DebriefKeyO = Registry.LocalMachine.CreateSubKey(DEBRIEF_KEY);
                    // Path, InstallPath and "Latest Version" that are already gone are ignored.
                    DebriefKeyO.DeleteValue("Path", false);
                    try
                    {
                        DebriefKeyO.DeleteValue("InstallPath");
                        DebriefKeyO.DeleteSubKeyTree("Latest Version");
                    }
                    catch (Exception e) { }
                }
                catch (Exception e)
                {
                    // Returning here skips restoring the .sss association as well.
                    return new string[] { String.Format(Resources.ERROR_SetDebriefKeyFailed) }.ToList<string>();
                }
            }
            else
            {
                //lets plow on and re-add the Original path information, and Original Path Folder information
                try
                {
                    var DebriefKey = Registry.LocalMachine.CreateSubKey(DEBRIEF_KEY);
                    DebriefKey.SetValue("Path", debriefKeyValue);
                    // InstallPath gets the folder of the saved executable, as install wrote a folder.
                    DebriefKey.SetValue("InstallPath", Path.GetDirectoryName(debriefKeyValue.ToString()));
                    var DLVKey = DebriefKey.CreateSubKey("Latest Version");
                    DLVKey.SetValue("PathToExe", debriefKeyValue.ToString());
                }
                catch (Exception e)
                {
                    return new string[] { String.Format(Resources.ERROR_SetDebriefKeyFailed) }.ToList<string>();
                }
            }

            //Now lets remove the changes to the .sss file extension entry, and the startup command
            try
            {
                var DebriefKey = Registry.LocalMachine.OpenSubKey(DEBRIEF_KEY);
                // OrigSSSPath was saved by install; if it is absent the association is set to an
                // empty string, and if the key itself is missing the null key throws and is
                // reported as an .sss failure.
                Registry.SetValue(SSS_KEY, "", DebriefKey.GetValue("OrigSSSPath", ""));
            }
            catch (Exception e)
            {
                return new string[] { String.Format(Resources.ERROR_SetSSSKeyFailed) }.ToList<string>();
            }

            return new List<string>();
        }

        /// <summary>
        /// Ensure registry keys are set up correctly to hook up debrief (either DataViewer or Debrief Debriefs)
        /// </summary>
        /// <returns></returns>
        protected List<string> InstallDebriefHook()
        {


            #region DecideWhichKey
            //lets figure out whether this is an ADAPT Setup System 3.9 or below, or a 3.10+ based installation
            string debriefKeyLocation2 = DEBRIEF_KEY_ROOT + "\\" + DEBRIEF_KEY2;
            // The newer key is preferred; the older key is read only when the newer one has no
            // Path, and all hook values are written under the older key either way.
            var debriefKeyValue = Registry.GetValue(debriefKeyLocation2, "Path", null);
            if (debriefKeyValue == null)
            {
                //We didn't find the key in 3.10+ but could be there's a DV setting for the 3.9 or below format?
                debriefKeyValue = Registry.GetValue(DEBRIEF_KEY_ROOT + "\\" + DEBRIEF_KEY, "Path", null);
            }

            //first set our original magic key Path to be the placeholder for either 3.9 or below (of 3.10+)
            string debriefKeyLocation = DEBRIEF_KEY_ROOT + "\\" + DEBRIEF_KEY;
            #endregion

            #region CreateDebriefKeys
            //Create or change our debrief keys to point to the Debrief Simview hook (not Debrief proper)
            if (debriefKeyValue == null)
            {
                //we don't yet have debrief or DataViewer installed at this location, so lets create the key parameters
                //to launch our app later...
                try
                {
                    var DebriefKey = Registry.LocalMachine.CreateSubKey(DEBRIEF_KEY);

                    DebriefKey.SetValue("Path", Path.GetDirectoryName(Application.ExecutablePath) + "\\SimView Extension Debrief Launcher.exe");
                    DebriefKey.SetValue("InstallPath", Path.GetDirectoryName(Application.ExecutablePath));
                    var DLVKey = DebriefKey.CreateSubKey("Latest Version");
                    DLVKey.SetValue("PathToExe", Path.GetDirectoryName(Application.ExecutablePath) + "\\SimView Extension Debrief Launcher.exe");

                    //check every location where simview extension might be installed and hook in
                    foreach (ProductInfo pi in Products)
                    {
                        try
                        {
                            // A product that is not installed yields null, so the candidate paths
                            // start with a bare backslash and simply fail the existence checks.
                            string simu_reg_value = (string)Registry.GetValue(pi.RegistryPath, pi.RegistryValue, null);
                            string sim_debrief = simu_reg_value + "\\" + "ZalrevelDebriefViewer.exe";

                            if (!File.Exists(sim_debrief))
                            {
                                sim_debrief = simu_reg_value + "\\" + "ri\\ZalrevelDebriefViewer.exe";
                            }
                            if (!File.Exists(sim_debrief))
                            {
                                sim_debrief = simu_reg_value + "\\" + "AuxiliaryTools\\DebriefViewer\\ZalrevelDebriefViewer.exe";
                            }
                            // Each product with a viewer overwrites OrigPath, so the last product
                            // in Products that has one wins.
                            if (File.Exists(sim_debrief))
                            {
                                //save the original debrief path for future use if it exists...
                                Registry.SetValue(debriefKeyLocation, "OrigPath", sim_debrief);
                            }
                        }
                        catch (Exception e)
                        {
                            //Just ignore this location, its all flakey.
                        }
                    }
                }
                catch (Exception e)
                {
                    return new string[] { String.Format(Resources.ERROR_SetDebriefKeyFailed) }.ToList<string>();
                }
            }
            else
            {
                try
                {
                    //okay, we found Debrief already installed in the root location. Lets hook the file handler in, and
                    //redirect everything to use the Simview extension; a Path that is already the launcher, from an
                    //earlier install, keeps the OrigPath that install saved
                    if (!debriefKeyValue.ToString().EndsWith("\\SimView Extension Debrief Launcher.exe"))
                        Registry.SetValue(debriefKeyLocation, "OrigPath", debriefKeyValue);
                    Registry.SetValue(debriefKeyLocation, "Path", Path.GetDirectoryName(Application.ExecutablePath) + "\\SimView Extension Debrief Launcher.exe");
                    Registry.SetValue(debriefKeyLocation, "InstallPath", Path.GetDirectoryName(Application.ExecutablePath));
                    var DebriefKey = Registry.LocalMachine.CreateSubKey(DEBRIEF_KEY);
                    var DLVKey = DebriefKey.CreateSubKey("Latest Version");
                    DLVKey.SetValue("PathToExe", Path.GetDirectoryName(Application.ExecutablePath) + "\\SimView Extension Debrief Launcher.exe");
                }
                catch (Exception e)
                {
                    return new string[] { String.Format(Resources.ERROR_SetDebriefKeyFailed) }.ToList<string>();
                }
            }
            #endregion

            #region HookupSSS
            try
            {
                //now lets get the startup key for .sss files
                var DebriefKey = Registry.LocalMachine.CreateSubKey(DEBRIEF_KEY);
                // The default value is read before being replaced so remove can put it back; a
                // missing .sss key gives null, stored as an empty string. The launcher's own
                // class, left by an earlier install, is not saved over the original.
                string origSSS = (string)Registry.GetValue(SSS_KEY, "", "");
                if (origSSS == null)
                {
                    origSSS = "";
                }
                //save that for later, when we uninstall Simview Extensions
                if (origSSS != "AvsLegacyLauncherFile")
                    DebriefKey.SetValue("OrigSSSPath", origSSS);
                DebriefKey.Close();

                //now when a .sss file is double clicked, lets make sure it hands-off via our launcher
                Registry.SetValue(SSS_KEY, "", "AvsLegacyLauncherFile");
                Registry.ClassesRoot.CreateSubKey("AvsLegacyLauncherFile").Close();
                Registry.ClassesRoot.CreateSubKey("AvsLegacyLauncherFile\\Shell").Close();
                Registry.ClassesRoot.CreateSubKey("AvsLegacyLauncherFile\\Shell\\Open").Close();
                var Command =Registry.ClassesRoot.CreateSubKey("AvsLegacyLauncherFile\\Shell\\Open\\Command");
                
                // The launcher path contains spaces, and so may a session path: both are quoted,
                // so each reaches the launcher whole.
                Command.SetValue("", "\"" + Path.GetDirectoryName(Application.ExecutablePath) + "\\SimView Extension Debrief Launcher.exe\" \"%1\"");
                Command.Close();
            }
            catch (Exception e)
            {
                return new string[] { String.Format(Resources.ERROR_SetSSSKeyFailed) }.ToList<string>();
            }

            #endregion

            return new List<string>();
        }


        /// <summary>
        /// Install legacy support for single product
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        protected List<string> InstallLegacySupport(ProductInfo pi)
        {
            if (pi.NeedReplaceDll)
            {
                string backup = GetBackupPath(pi);

                // Already matching replacements return with no work, so a second install does not
                // overwrite the first backups with replaced files.
                if (IsSupportInstalled(pi))
                {
                    return new List<string>();
                }

                var kv = Registry.GetValue(pi.RegistryPath, pi.RegistryValue, null);
                if (kv == null)
                {
                    return new List<string>();
                }
                string path = kv.ToString();
                string productFolder = path + "\\" + pi.FilePath;
                
                if (!Directory.Exists(productFolder))
                {
                    return new List<string>();
                }
                
                //okay, now we're going to copy the needed 3rd party DLL's over here, and also backup and copy the 
                //Dependency DLLs (AVSLegacyLibrary.dll and avs2_lib.dll)

                #region For Each File To Replace, Replace Them...
                foreach (string file in ReplacedFiles)
                {
                    try
                    {
                        string replacementSourcePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + ReplacedFilesFolder + "\\" + file;
                        string replacedTargetPath = productFolder + "\\" + file;
                        string backupTargetPath = backup + "\\" + file;
                        if (!File.Exists(replacedTargetPath))
                        {
                            // A missing product file stops this product with an error, and files
                            // already replaced in earlier iterations get their originals back.
                            RestoreReplacedFiles(backup, productFolder, file);
                            return new string[] { String.Format(Resources.ERROR_FileNotFound, replacedTargetPath) }.ToList<string>();
                        }
                        if (!File.Exists(replacementSourcePath))
                        {
                            RestoreReplacedFiles(backup, productFolder, file);
                            return new string[] { String.Format(Resources.ERROR_FileNotFound, replacementSourcePath) }.ToList<string>();
                        }
                        // The original is backed up before it is overwritten; the copy uses
                        // overwrite, so a stale backup is replaced by the current product file.
                        File.Copy(replacedTargetPath, backupTargetPath, true);    // make backup
                        File.Copy(replacementSourcePath, replacedTargetPath, true);
                    }
                    catch (Exception e)
                    {
                        // The backup folder is deleted on failure only once the files replaced
                        // earlier in this loop have their originals back.
                        if (RestoreReplacedFiles(backup, productFolder, file) && Directory.Exists(backup))
                        {
                            Directory.Delete(backup, true);
                        }
                        return new string[] { String.Format(Resources.ERROR_ExceptionCopying, pi.ProductName) }.ToList<string>();
                    }
                }
                #endregion

                #region For Each Dependency File, Copy It In...
                foreach (string depenFile in DependencyFiles)
                {
                    string depenFileSource = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + ReplacedFilesFolder + "\\" + depenFile;
                    string depenFileTarget = productFolder + "\\" + depenFile;
                    if(!System.IO.File.Exists(depenFileSource))
                    {
                        if (RestoreReplacedFiles(backup, productFolder, null) && Directory.Exists(backup))
                        {
                            Directory.Delete(backup, true);
                        }
                        return new string[] { String.Format(Resources.ERROR_FileNotFound, depenFileSource) }.ToList<string>();
                    }
                    // Dependencies are copied over any existing files and are never backed up or
                    // removed by RemoveLegacySupport.
                    try
                    {
                        System.IO.File.Copy(depenFileSource, depenFileTarget, true);
                    }
                    catch (Exception e)
                    {
                        return new string[] { String.Format(Resources.ERROR_ExceptionCopying, pi.ProductName) }.ToList<string>();
                    }
                }
                #endregion
            }
            return new List<string>();
        }

        /// <summary>
        /// Puts the backed-up originals back over the replaced files that come before failedFile
        /// (all of them when it is null); false when one of them could not be put back
        /// </summary>
        protected bool RestoreReplacedFiles(string backup, string productFolder, string failedFile)
        {
            try
            {
                foreach (string file in ReplacedFiles.TakeWhile(f => f != failedFile))
                {
                    File.Copy(backup + "\\" + file, productFolder + "\\" + file, true);
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Remove legacy support for single product
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        protected List<string> RemoveLegacySupport(ProductInfo pi)
        {
            // Removal runs only while the product files still match the replacements, so a product
            // updated by its own installer is left alone.
            if (pi.NeedReplaceDll && IsSupportInstalled(pi))
            {
                string backup = GetBackupPath(pi);

                var kv = Registry.GetValue(pi.RegistryPath, pi.RegistryValue, null);
                if (kv == null)
                {
                    return new List<string>();
                }
                string path = kv.ToString();
                string productFolder = path + "\\" + pi.FilePath;
                if (!Directory.Exists(productFolder))
                {
                    return new List<string>();
                }

                #region For Each File To Replace, Replace Them...
                foreach (string file in ReplacedFiles)
                {
                    try
                    {
                        string replacedTarget = productFolder + "\\" + file;
                        string backupSource = backup + "\\" + file;

                        if (!File.Exists(replacedTarget))
                        {
                            return new string[] { String.Format(Resources.ERROR_FileNotFound, replacedTarget ) }.ToList<string>();
                        }
                        if (!File.Exists(backupSource))
                        {
                            // A missing backup ends removal for this product without an error,
                            // leaving any remaining files as they are.
                            return new List<string>();
                        }
                        File.Copy(backupSource, replacedTarget, true);
                        if (File.Exists(backupSource))
                        {
                            // The backup is deleted after restoring, so GetInstallationStatus then
                            // reports NoLegacySupport for this product.
                            File.Delete(backupSource);
                        }
                    }
                    catch (Exception e)
                    {
                        return new string[] { String.Format(Resources.ERROR_ExceptionCopying, pi.ProductName) }.ToList<string>();
                    }
                }
                #endregion
            }
            return new List<string>();
        }
    }
	#endregion
	
	#region InstallationStatus
    /// <summary>
    /// Values are explicit, so callers may store or compare them as integers.
    /// </summary>
    public enum InstallationStatus : int
    {
        Unknown = 0,
        NotInstalled = 1,
        LegacySupport = 2,
        NoLegacySupport = 3,
        Error = 4,
		MayUseLocalService = 5
    }
	#endregion
}
