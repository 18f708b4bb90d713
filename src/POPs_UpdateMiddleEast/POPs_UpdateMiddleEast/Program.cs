/*
 * Applies downloaded updates to the POPs Restaurant installation from a console window. Main first
 * calls BeforeRun to kill the running app and stop the Windows service. It then extracts every zip
 * in the update temp folder, merges the FILES_ and POPsRestaurant extractions into the application
 * folder, and runs the MEA_ executables of each version flagged in the arguments. AfterRun then
 * restarts the service, removes the temp data and the files-info ini, and relaunches the
 * application. Any exception escaping these steps is shown in a message box and skips AfterRun.
 */
using POPs_UpdateMiddleEast.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using C1.C1Zip;
using System.ServiceProcess;

namespace MEARunner
{
    class Program
    {
        const string SERVICE_NAME = "POPsService";

        static void Main(string[] args)
        {
            try
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("--------------------------------------------------------");
                Console.WriteLine("POPs Restaurant Updater (Please don't close this window)");
                Console.WriteLine("--------------------------------------------------------");
                Console.ResetColor();
                Console.WriteLine();

                BeforeRun();

                // Each argument has the form number=bool, e.g. "12=true" adds key 12 marked to run
                // its MEA executables. A missing '=', a non-numeric key, a non-boolean value or a
                // repeated version throws and ends the run through the outer catch.
                Dictionary<int, bool> upgradingVersions = new Dictionary<int, bool>();
                if (args.Length != 0)
                {
                    foreach (string arg in args)
                    {
                        string[] versionData = arg.Split('=');
                        upgradingVersions.Add(int.Parse(versionData[0]), Convert.ToBoolean(versionData[1]));
                    }
                }

                // Throws if Update_Temp_Data does not exist. Every zip, whatever its prefix, is
                // extracted first, since the MEA loop below reads from the extracted MEA_<version>
                // folder.
                foreach (var file in new DirectoryInfo(PathHelper.GetUpdateTempPath()).GetFiles())
                {
                    if (C1ZipFile.IsZipFile(file.FullName))
                    {
                        string extractedPath = Path.Combine(PathHelper.GetUpdateTempPath(), Path.GetFileNameWithoutExtension(file.Name));
                        new C1ZipFile(file.FullName).Entries.ExtractFolder(extractedPath);

                        try
                        {
                            // Only FILES_ zips and POPsRestaurant.zip are merged into the
                            // application folder. A failure here is ignored so the remaining zips
                            // are still processed.
                            if (file.Name.StartsWith("FILES") || file.Name == Path.GetFileName(PathHelper.GetTempPathZip_PopsRestaurant()))
                            {
                                CopyDirectoryContent(extractedPath, PathHelper.GetPOPsFolder());
                            }
                        }
                        catch { }
                    }
                }

                Thread.Sleep(1000);

                foreach (var ver in upgradingVersions)
                {
                    if (ver.Value == true)
                    {
                        // Lists only the top-level files of the extracted MEA_<version> folder,
                        // and each one is launched as an executable. A flagged version without
                        // that folder throws.
                        FileInfo[] files = new DirectoryInfo(Path.Combine(PathHelper.GetUpdateTempPath(), Path.GetFileNameWithoutExtension(PathHelper.GetTempPathZip_MEA(ver.Key)))).GetFiles();
                        int n = 1;
                        foreach (FileInfo file in files)
                        {
                            // Numbering restarts at 1 for each version, so e.g. the second file of
                            // any version runs as mea2.exe, overwriting any earlier copy.
                            string executablePath = Path.Combine(PathHelper.GetPOPsFolder(), string.Format("mea{0}.exe", (n++).ToString()));

                            File.Copy(file.FullName, executablePath, true);
                            Process process = new Process();
                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            startInfo.FileName = executablePath;
                            // Major version 6 and above asks for elevation through the runas verb.
                            if (Environment.OSVersion.Version.Major >= 6)
                            {
                                startInfo.Verb = "runas";
                            }
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            process.StartInfo = startInfo;
                            process.Start();
                            // Blocks until the runner exits, so runners execute one at a time and
                            // the copied exe can be deleted.
                            process.WaitForExit();

                            if (File.Exists(executablePath))
                            {
                                File.Delete(executablePath);
                            }

                            Thread.Sleep(1000);
                        }

                        Console.WriteLine("Version " + ver.Key + " is updated");
                    }
                }

                AfterRun();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        static void AfterRun()
        {
            SetPOPsServiceStatus(true);
            if (File.Exists(PathHelper.GetFileInfo()))
            {
                File.Delete(PathHelper.GetFileInfo());
            }

            // Removes the whole temp folder, zips and extracted folders alike, so the next update
            // starts empty.
            if (Directory.Exists(PathHelper.GetUpdateTempPath()))
            {
                Directory.Delete(PathHelper.GetUpdateTempPath(), true);
            }

            MessageBox.Show("POPs Restaurant has been successfully updated", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Process.Start(PathHelper.GetPOPsExecutablePath());
        }

        static void BeforeRun()
        {
            // Matches by process name without extension. Failures to kill are ignored and the
            // update continues.
            foreach (Process currentProcess in Process.GetProcesses())
            {
                if (currentProcess.ProcessName == "Update Manager" || currentProcess.ProcessName == "POPsRestaurant")
                {
                    try
                    {
                        currentProcess.Kill();
                    }
                    catch { }
                }
            }

            SetPOPsServiceStatus(false);
        }

        /// <summary>
        /// Starts the service if start is true and it is not running, or stops it and waits until
        /// it reports Stopped. A start does not wait. Any error, including a missing service, is
        /// swallowed.
        /// </summary>
        public static void SetPOPsServiceStatus(bool start)
        {
            try
            {
                ServiceController serviceController = new ServiceController();
                serviceController.ServiceName = SERVICE_NAME;
                if (start && serviceController.Status != ServiceControllerStatus.Running)
                {
                    serviceController.Start();
                }
                else if (!start && serviceController.Status != ServiceControllerStatus.Stopped)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves, not copies, each file from sourceDir to the same relative path under destDir by
        /// replacing the sourceDir prefix, e.g. &lt;temp&gt;\FILES_12\sub\a.dll becomes
        /// &lt;app&gt;\sub\a.dll. Directories are created first so each move has its target folder.
        /// </summary>
        static void CopyDirectoryContent(string sourceDir, string destDir)
        {
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourceDir, destDir));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories))
            {
                try
                {
                    string finalPath = newPath.Replace(sourceDir, destDir);
                    // File.Move does not overwrite, so an existing target is deleted first.
                    if (File.Exists(finalPath))
                    {
                        File.Delete(finalPath);
                    }
                    File.Move(newPath, finalPath);
                }
                catch
                {
                    // A failed file is reported and skipped, and the remaining files are still
                    // moved.
                    MessageBox.Show(Path.GetFileName(newPath) + " Cannot replaced");
                }
            }
        }
    }
}
