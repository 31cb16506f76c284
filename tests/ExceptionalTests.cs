/*
 * Tests the static exceptional.handlers: the switches addHandler reads, the SysInfoString layout,
 * the assembly attributes printed by a child example program, the contents of the crash zip and
 * the screenshot file. The handler switches are static fields shared by every test, so the zip
 * test sets the ones zipUp reads itself instead of relying on addHandler.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using exceptional;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace tests
{
    public class ExceptionalTests
    {
        [Fact]
        public void addHandler_reads_the_switches_from_the_app_settings()
        {
            handlers.addHandler();
            Assert.True(handlers._bScreenshot);
            Assert.False(handlers._bDialog);
            Assert.False(handlers._bKill);
            Assert.True(handlers._bRestart);
            Assert.Equal("http://localhost/ticket", handlers._sTicketUrl);
            Assert.Equal("", handlers._sMailTo);
        }

        [Fact]
        public void SysInfoString_lists_the_system_and_the_stack_only_when_asked()
        {
            string info = handlers.SysInfoString();
            // Each label is padded to 40 columns before its value, and the text ends with a
            // newline.
            Assert.Contains("Machine Name:".PadRight(40) + Environment.MachineName + Environment.NewLine, info);
            Assert.Contains("Assembly Version:".PadRight(40), info);
            Assert.EndsWith(Environment.NewLine, info);
            Assert.DoesNotContain("---- Stack Trace ----", info);

            // With true a stack section is added that lists the test's own frame but no frame
            // inside exceptional.handlers.
            string withStack = handlers.SysInfoString(true);
            Assert.Contains("---- Stack Trace ----", withStack);
            Assert.Contains("tests.ExceptionalTests.SysInfoString_lists_the_system_and_the_stack_only_when_asked()", withStack);
            Assert.DoesNotContain("exceptional.handlers.", withStack);
        }

        /// <summary>
        /// The test host has no entry assembly, so the example program makes the call.
        /// </summary>
        [Fact]
        public void getAssemblyAttribs_gives_the_fixed_keys_of_the_programs_exe()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "example.exe");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string output;
            using (Process example = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot leave
                // both processes waiting.
                output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
            }
            Assert.Contains("fullname: example, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", output);
            Assert.Contains("version: 1.0.0.0", output);
            Assert.Contains("codebase: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.exe").Substring(1), output);
            Match built = Regex.Match(output, "builddate: (.*)");
            // The build date only has to fall between a day before the exe's last write time and a
            // day after now.
            Assert.InRange(DateTime.Parse(built.Groups[1].Value), File.GetLastWriteTime(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.exe")).AddDays(-1), DateTime.Now.AddDays(1));
        }

        [Fact]
        public void the_crash_zip_packs_only_the_files_that_are_switched_on()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The desktop folder may not exist on a test host, and zipUp writes crash.zip there.
            Directory.CreateDirectory(desktop);
            // A leftover screenshot.png is removed so it cannot be packed; crash.log is written so
            // there is exactly one file to pack.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "screenshot.png"));
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash.log"), "report");
            handlers._bScreenshot = false;
            handlers._bSaveInfo = true;

            // zipUp is private and static, so it is found by reflection and invoked with no target
            // and no arguments.
            typeof(handlers).GetMethod("zipUp", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            using (ZipFile zip = new ZipFile(Path.Combine(desktop, "crash.zip")))
            {
                Assert.Equal(1, zip.Count);
                Assert.EndsWith("crash.log", zip[0].Name);
            }
            // Removed so the next run opens a fresh zip.
            File.Delete(Path.Combine(desktop, "crash.zip"));
        }

        [Fact]
        public void screenshot_saves_the_whole_screen_as_png_in_the_base_directory()
        {
            // The name is taken as a file name in the base directory; the saved image must be a
            // PNG the size of the primary screen's bounds.
            handlers.screenshot("test_screenshot.png");
            using (Bitmap shot = new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test_screenshot.png")))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, shot.RawFormat);
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, shot.Size);
            }
        }
    }
}
