/*
 * Runs the MEARunner updater end to end as a separate Mono process against a fresh POPs folder in
 * the system temp directory. NewPOPsFolder seeds that folder with the updater, its zip library, a
 * FILES_INFO.ini marker and a config.txt holding "old". Zip packs the archives the updater reads
 * from Update_Temp_Data. CompileRecorder builds one small program that serves as every installer
 * and as POPsRestaurant.exe, so ran.txt shows what was started. RunUpdater starts the updater,
 * presses Return on its first window through xdotool, and reports whether it then exited; the
 * tests need Mono, /bin/sleep and xdotool.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace MEARunner.Tests
{
    // Every test that starts the updater stays in this class, so that they never run at once.
    public class UpdaterTests
    {
        // Appends its own file name to ran.txt beside it: stands for the installers and for POPsRestaurant.exe.
        const string RecorderSource =
            "class Recorder { static void Main() { string exe = System.Reflection.Assembly.GetEntryAssembly().Location; " +
            "System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exe), \"ran.txt\"), System.IO.Path.GetFileName(exe) + \"\\n\"); } }";

        [Fact]
        public void ErrorInArgumentsEndsInBoxAndChangesNothing()
        {
            // A malformed flag such as 5=maybe must still end in a message box that Return
            // dismisses, with nothing applied: config.txt keeps "old", and both FILES_5.zip and
            // FILES_INFO.ini remain.
            string pops = NewPOPsFolder();
            Zip(Path.Combine(pops, "Update_Temp_Data", "FILES_5.zip"), new Dictionary<string, byte[]> { { "config.txt", Encoding.UTF8.GetBytes("new") } });

            string output;
            Assert.True(RunUpdater(pops, "5=maybe", out output));

            Assert.Equal("old", File.ReadAllText(Path.Combine(pops, "config.txt")));
            Assert.True(File.Exists(Path.Combine(pops, "Update_Temp_Data", "FILES_5.zip")));
            Assert.True(File.Exists(Path.Combine(pops, "FILES_INFO.ini")));
        }

        [Fact]
        public void UpdateRunReplacesFilesRunsInstallersCleansUpAndStartsPOPs()
        {
            // Version 5 is flagged true and 6 false, so the assertions expect the two installers
            // from MEA_5.zip to run and the one from MEA_6.zip not to.
            string pops = NewPOPsFolder();
            string temp = Path.Combine(pops, "Update_Temp_Data");
            byte[] recorder = CompileRecorder();
            Zip(Path.Combine(temp, "FILES_5.zip"), new Dictionary<string, byte[]> { { "config.txt", Encoding.UTF8.GetBytes("new") }, { "Reports/menu.txt", Encoding.UTF8.GetBytes("menu") } });
            Zip(Path.Combine(temp, "MEA_5.zip"), new Dictionary<string, byte[]> { { "setupA.exe", recorder }, { "setupB.exe", recorder } });
            Zip(Path.Combine(temp, "MEA_6.zip"), new Dictionary<string, byte[]> { { "setupC.exe", recorder } });
            Zip(Path.Combine(temp, "POPsRestaurant.zip"), new Dictionary<string, byte[]> { { "POPsRestaurant.exe", recorder } });
            // readme.txt is a file that is not a zip, left in Update_Temp_Data; the run must still
            // finish and remove the folder.
            File.WriteAllText(Path.Combine(temp, "readme.txt"), "not a zip");

            // Mono lists managed processes as mono-sgen, so a running POPs is a native program under that name.
            string sleepCopy = Path.Combine(Directory.CreateDirectory(pops + ".running").FullName, "POPsRestaurant");
            File.Copy("/bin/sleep", sleepCopy);
            Process runningPOPs = Process.Start(sleepCopy, "300");
            try
            {
                string output;
                Assert.True(RunUpdater(pops, "5=true 6=false", out output));

                Assert.True(runningPOPs.HasExited);
                Assert.Equal("new", File.ReadAllText(Path.Combine(pops, "config.txt")));
                Assert.Equal("menu", File.ReadAllText(Path.Combine(pops, "Reports", "menu.txt")));
                string ran = File.ReadAllText(Path.Combine(pops, "ran.txt"));
                // The recorder writes the name it ran under, so these lines expect the installers
                // to have run as mea1.exe and mea2.exe, never as mea3.exe.
                Assert.Contains("mea1.exe\n", ran);
                Assert.Contains("mea2.exe\n", ran);
                Assert.DoesNotContain("mea3.exe", ran);
                Assert.Empty(Directory.GetFiles(pops, "mea*.exe"));
                Assert.Contains("Version 5 is updated", output);
                Assert.False(File.Exists(Path.Combine(pops, "FILES_INFO.ini")));
                // The wildcard also catches any other folder whose name starts with
                // Update_Temp_Data.
                Assert.Empty(Directory.GetDirectories(pops, "Update_Temp_Data*"));

                // At most 300 tries of 100 ms, about 30 seconds, because the started POPs may
                // write its line only after the updater has exited.
                for (int i = 0; i < 300 && !File.ReadAllText(Path.Combine(pops, "ran.txt")).Contains("POPsRestaurant.exe\n"); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains("POPsRestaurant.exe\n", File.ReadAllText(Path.Combine(pops, "ran.txt")));
                // Lets the started POPs end before another test's updater lists the processes.
                Thread.Sleep(1000);
            }
            finally
            {
                if (!runningPOPs.HasExited)
                {
                    runningPOPs.Kill();
                }
            }
        }

        static string NewPOPsFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each test works in its own
            // folder.
            string pops = Path.Combine(Path.GetTempPath(), "POPs_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(pops, "Update_Temp_Data"));
            foreach (string file in new[] { "MEARunner.exe", "C1.C1Zip.dll" })
            {
                // Both files must sit in the test's output folder; File.Copy throws if either is
                // missing.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(pops, file));
            }
            // The updater is expected to delete this marker on success and to keep it when the
            // arguments are bad.
            File.WriteAllText(Path.Combine(pops, "FILES_INFO.ini"), "[FILES]");
            File.WriteAllText(Path.Combine(pops, "config.txt"), "old");
            return pops;
        }

        static void Zip(string zipPath, Dictionary<string, byte[]> entries)
        {
            // Create mode opens the file as new, so it throws if the archive already exists; a key
            // such as "Reports/menu.txt" becomes an entry inside a subfolder.
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    using (Stream stream = zip.CreateEntry(entry.Key).Open())
                    {
                        stream.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
            }
        }

        static byte[] CompileRecorder()
        {
            string exe = Path.Combine(Path.GetTempPath(), "Recorder_" + Guid.NewGuid().ToString("N") + ".exe");
            // The bytes are returned rather than the path so that one build can be packed under
            // several names.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, RecorderSource);
            Assert.Empty(results.Errors);
            return File.ReadAllBytes(exe);
        }

        // Starts the updater as a user does, answers its first message box with Return, and tells whether it then ended by itself.
        static bool RunUpdater(string pops, string arguments, out string output)
        {
            // Standard output is redirected so the test can check the text the updater prints,
            // such as "Version 5 is updated".
            Process updater = Process.Start(new ProcessStartInfo("mono", "MEARunner.exe " + arguments) { WorkingDirectory = pops, UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // One waiting xdotool, not a polling loop: a short-lived process that ends while the updater lists the processes breaks it under Mono.
                Process search = Process.Start(new ProcessStartInfo("xdotool", "search --sync --onlyvisible --name .") { UseShellExecute = false, RedirectStandardOutput = true });
                // With --sync, xdotool waits until any visible window with a name appears; after
                // 60 seconds with none, the test fails.
                Assert.True(search.WaitForExit(60000), "no message box");
                Process.Start(new ProcessStartInfo("xdotool", "key Return") { UseShellExecute = false }).WaitForExit();
                bool ended = updater.WaitForExit(30000);
                // Output is read only after the updater has exited; otherwise it stays null and
                // the finally block kills the updater.
                output = ended ? updater.StandardOutput.ReadToEnd() : null;
                return ended;
            }
            finally
            {
                if (!updater.HasExited)
                {
                    updater.Kill();
                }
            }
        }
    }
}
