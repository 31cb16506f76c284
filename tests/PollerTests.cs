/*
 * Tests rxpoller's dispatched window and its label printing against the test database. xUnit makes
 * a new instance per test, so every test starts with Db.clear and with DBsettings read as the
 * program reads them.
 */
using System;
using System.Windows.Forms;
using rxpoller;
using Xunit;

namespace tests
{
    public class PollerTests
    {
        /// <summary>
        /// Every label print job is expected to end with this.
        /// </summary>
        const string cutCode = "\x1B\x64\x30";

        public PollerTests()
        {
            Db.clear();
            Program.loadSettings();
        }

        [Fact]
        public void the_window_marks_a_scanned_script_dispatched()
        {
            Db.run("INSERT INTO `scriptList` (`script_id`,`patient_id`) VALUES (90001, 90001)");
            using (dispatched window = new dispatched())
            {
                window.Show();
                // Show creates the controls; Find with false looks only at the window's direct
                // children.
                TextBox txtScriptID = (TextBox)window.Controls.Find("txtScriptID", false)[0];
                Button btnMark = (Button)window.Controls.Find("btnMarkDispatched", false)[0];

                // 90002 has no row, so marking it must set nothing; COUNT(*) comes back as a long,
                // hence 0L.
                txtScriptID.Text = "90002";
                btnMark.PerformClick();
                Assert.Equal(0L, Db.scalar("SELECT COUNT(*) FROM `scriptList` WHERE `script_id` >= 90000 AND `dispatched` = 'Yes'"));

                txtScriptID.Text = "90001";
                btnMark.PerformClick();
                Assert.Equal("Yes", Db.scalar("SELECT `dispatched` FROM `scriptList` WHERE `script_id` = 90001"));
                Assert.IsType<DateTime>(Db.scalar("SELECT `date_dispatched` FROM `scriptList` WHERE `script_id` = 90001"));
                // After a mark the whole text is selected, so the next scan replaces it.
                Assert.Equal(txtScriptID.TextLength, txtScriptID.SelectionLength);

                // Each click hands its connection back, so later scans open no more of them.
                const string connections = "SELECT COUNT(*) FROM information_schema.PROCESSLIST";
                // Counted after the first clicks, so only connections left open by the two further
                // clicks would change it.
                object open = Db.scalar(connections);
                btnMark.PerformClick();
                btnMark.PerformClick();
                Assert.Equal(open, Db.scalar(connections));
            }
        }

        [Fact]
        public void printLabel_prints_the_bag_label_then_the_cut_code()
        {
            // Patient 90001 with script 90011; printLabel takes the script id, printPatient below
            // the patient id.
            Db.patientWithScript(90001, 90011);
            string output = Db.printed(() => print.printLabel("90011"));
            Assert.StartsWith(@"report=reports\BagLabel.rpt", output);
            Assert.Contains("scriptid=90011 fname=Ann surname=Test", output);
            Assert.Contains("needmur=Y", output);
            Assert.EndsWith(cutCode, output);
        }

        [Fact]
        public void printPatient_prints_the_patient_label_then_the_cut_code()
        {
            Db.patientWithScript(90001, 90011);
            string output = Db.printed(() => print.printPatient("90001"));
            Assert.StartsWith(@"report=reports\IDLabel.rpt", output);
            Assert.Contains("number=90001 fname=Ann surname=Test", output);
            Assert.EndsWith(cutCode, output);
        }
    }
}
