/*
 * Tests rxassist_wpf's id parsing, bin moves and label and sheet printing against the test
 * database, which the constructor clears before each test. Db.patientWithScript takes the patient
 * id and then the script id, and Db.printed returns what the given print call sent, an empty
 * string being read as nothing printed.
 */
using System;
using rxassist_wpf;
using Xunit;

namespace tests
{
    /// <summary>
    /// settings.xml names this machine's zone prefix as A.
    /// </summary>
    public class RxAssistTests
    {
        const string cutCode = "\x1B\x64\x30";

        public RxAssistTests()
        {
            Db.clear();
        }

        long newBox(string label)
        {
            // The value Db.run returns is used as the new box's id, as in "B" + box.
            return Db.run("INSERT INTO `boxList` (`label_text`) VALUES (@0)", label);
        }

        [Fact]
        public void ids_are_read_with_and_without_this_zones_prefix()
        {
            Assert.True(base_functions.isBox("B12"));
            Assert.True(base_functions.isBox("AB12"));
            Assert.False(base_functions.isBox("CB12"));
            Assert.False(base_functions.isBox("12"));
            Assert.True(base_functions.isScript("A12"));
            Assert.True(base_functions.isPrivate("PRX12"));
            Assert.True(base_functions.isPrivate("APRX12"));
            Assert.False(base_functions.isPrivate("12"));
            Assert.True(base_functions.isID("AI12"));
            Assert.False(base_functions.isValidID("CPRX12"));

            Db.patientWithScript(90001, 90001, "Yes");
            long box = newBox("test");
            Assert.Equal(90001, base_functions.getID("AI90001"));
            // Getters return null when the row is missing or the code has the wrong form: 90002
            // has no patient, a bare number gives no script, and CB names another zone.
            Assert.Null(base_functions.getID("I90002"));
            Assert.Equal(90001, base_functions.getScript("APRX90001"));
            Assert.Null(base_functions.getScript("90001"));
            Assert.Equal((int)box, base_functions.getBox("B" + box));
            Assert.Null(base_functions.getBox("CB" + box));
        }

        [Fact]
        public void setBin_moves_a_script_and_stamps_the_date_of_its_bin()
        {
            Db.patientWithScript(90001, 90001);
            // Reads binid, then one flag for each date column that is set: dispatched, delivered,
            // failed.
            const string dates = "SELECT CONCAT(`binid`, ':', `date_dispatched` IS NOT NULL, `date_delivered` IS NOT NULL, `date_failed` IS NOT NULL) FROM `scriptList` WHERE `script_id` = 90001";

            // Trace: bin 5 stamps nothing (5:000), bin 6 the dispatch date (6:100), bin 3 the
            // delivery date (3:110), bin 8 the failure date (8:111); earlier dates stay set, and
            // the PRX scan into bin 0 changes nothing.
            base_functions.setBin("90001", 5);
            Assert.Equal("5:000", Db.scalar(dates));
            base_functions.setBin("A90001", 6);
            Assert.Equal("6:100", Db.scalar(dates));
            base_functions.setBin("90001", 3);
            Assert.Equal("3:110", Db.scalar(dates));
            base_functions.setBin("90001", 8);
            Assert.Equal("8:111", Db.scalar(dates));
            base_functions.setBin("PRX90001", 0);
            Assert.Equal("8:111", Db.scalar(dates));
        }

        [Fact]
        public void setBin_of_a_box_moves_every_script_in_it()
        {
            long box = newBox("test");
            Db.patientWithScript(90001, 90001);
            Db.patientWithScript(90001, 90002, "Yes");
            Db.patientWithScript(90001, 90003);
            Db.run("UPDATE `scriptList` SET `boxid` = @0 WHERE `script_id` IN (90001, 90002)", box);

            // Only the two scripts in the box move to bin 4 and get a failure date; 90003, outside
            // it, stays in bin 0.
            base_functions.setBin("B" + box, 4);
            Assert.Equal("4,4,0", Db.scalar("SELECT GROUP_CONCAT(`binid` ORDER BY `script_id`) FROM `scriptList` WHERE `script_id` >= 90000"));
            Assert.Equal(2L, Db.scalar("SELECT COUNT(*) FROM `scriptList` WHERE `script_id` >= 90000 AND `date_failed` IS NOT NULL"));
        }

        [Fact]
        public void printAbstractor_prints_a_bag_label_and_counts_a_bag_unless_the_scan_is_a_reprint()
        {
            Db.patientWithScript(90001, 90001);
            Db.patientWithScript(90001, 90002, "Yes");
            // One count per script, in script id order.
            const string bags = "SELECT GROUP_CONCAT(`bags` ORDER BY `script_id`) FROM `scriptList` WHERE `script_id` >= 90000";

            string output = Db.printed(() => print.printAbstractor("90001"));
            Assert.StartsWith(@"report=reports\BagLabel.rpt", output);
            Assert.Contains("tblScript: scriptid=90001 fname=Ann surname=Test", output);
            Assert.EndsWith(cutCode, output);
            Assert.Equal("1,0", Db.scalar(bags));

            // An r in front reprints: the label prints but the count stays at 1,0.
            Assert.Contains("scriptid=90001", Db.printed(() => print.printAbstractor("r90001")));
            Assert.Equal("1,0", Db.scalar(bags));

            // Both the PRX and the RAPRX scans print 90002, yet only one adds a bag, giving 1,1.
            Assert.Contains("scriptid=90002", Db.printed(() => print.printAbstractor("PRX90002")));
            Assert.Contains("scriptid=90002", Db.printed(() => print.printAbstractor("RAPRX90002")));
            Assert.Equal("1,1", Db.scalar(bags));

            // An unknown script and a box of another zone print nothing.
            Assert.Equal("", Db.printed(() => print.printAbstractor("90009")));
            Assert.Equal("", Db.printed(() => print.printAbstractor("CB90001")));
        }

        [Fact]
        public void printAbstractor_prints_the_label_of_a_scanned_box()
        {
            long box = newBox("test Oak House");
            string output = Db.printed(() => print.printAbstractor("AB" + box));
            Assert.StartsWith(@"report=reports\BoxLabel.rpt", output);
            Assert.Contains("boxes: id=" + box + " label_text=test Oak House", output);
            Assert.EndsWith(cutCode, output);
            // A null box prints nothing.
            Assert.Equal("", Db.printed(() => print.printBoxLabel(null)));
        }

        [Fact]
        public void printPatient_prints_the_patient_id_label()
        {
            Db.patientWithScript(90001, 90001);
            string output = Db.printed(() => print.printPatient("90001"));
            Assert.StartsWith(@"report=reports\IDLabel.rpt", output);
            Assert.Contains("tblPatients: fname=Ann surname=Test title=Mrs", output);
            Assert.EndsWith(cutCode, output);
        }

        [Fact]
        public void printDropSheet_adds_the_public_home_to_the_homes_of_the_scripts()
        {
            Db.patientWithScript(90001, 90001);
            report rpt = new report();
            rpt.queryScripts = "SELECT `script_id` AS `scriptid`, `scriptList`.`home` FROM `scriptList` WHERE `script_id` = 90001";
            rpt.queryHomes = "SELECT `hnumber`,`name` FROM `tblhomes` WHERE `hnumber` IN (0)";
            // With includesPublic set, the Public home appears under tblHomes for hnumber 0, the
            // home the script carries.
            rpt.includesPublic = true;

            string output = Db.printed(() => print.printDropSheet(rpt));
            Assert.StartsWith(@"report=reports\Dropsheet.rpt", output);
            Assert.Contains("tblScript: scriptid=90001 home=0", output);
            Assert.Contains("tblHomes: hnumber=0 name=Public", output);
        }
    }
}
