/*
 * Checks edit-mode rules of the static project services with no unit connected. It covers the tree
 * a new project builds, adding, renaming and deleting units, saving and loading the project file
 * with and without a password, and input checks for names, thresholds, logging cycles and
 * passwords. Tree indices count group nodes as well as units, so index 2 is the second unit only
 * while group 1 holds at least two units.
 */
using System.IO;
using System.Linq;
using Power_Supply_Monitoring_Tool.Model;
using Xunit;

namespace Psmt.Tests
{
    /// <summary>Edit-mode jobs: the project file, the units, thresholds and system settings.</summary>
    public class ProjectTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this gives every test a fresh project
        /// instead of the units and settings left in static state.
        /// </summary>
        public ProjectTests()
        {
            Tool.NewProject();
        }

        [Fact]
        public void NewProjectHasThreeGroupsAndOneUnit()
        {
            // Each group is followed by its units in the tree; a new project puts its single unit
            // in group 1.
            Assert.Equal(new[] { "Group1", "PowerSupply1", "Group2", "Group3" }, ProjectDataService.Tree.Select(t => t.name));
            Assert.Equal(1, ProjectDataService.GetDeviceCount());
            // With no unit configured, the run button stays disabled.
            Assert.False(ProjectDataService.IsEnableRunningButton);
        }

        [Fact]
        public void UnitAddedWhileAUnitIsSelectedKeepsItsName()
        {
            ProjectDataService.SelectedDeviceInGroup(0);
            ProjectDataService.AddDevice();
            // With unit 1 selected, it keeps PowerSupply1 and the new unit follows it as
            // PowerSupply2.
            Assert.Equal(new[] { "Group1", "PowerSupply1", "PowerSupply2", "Group2", "Group3" }, ProjectDataService.Tree.Select(t => t.name));
        }

        [Fact]
        public void GraphScalesAreReadBeforeLoggingStarts()
        {
            // A new project already has a three-label voltage scale, read without logging having
            // started.
            Assert.Equal(new[] { "18.0", "24.0", "30.0" }, GraphicService.GetYAxisScaleListForVoltageGraph());
        }

        [Fact]
        public void SavedProjectLoadsBackBehindItsPassword()
        {
            string file = Path.Combine(ServiceLab.TempFolder(), "plant.psm");
            ProjectDataService.AddDevice();
            Assert.True(ProjectDataService.CheckInputPassword("abc123"));
            Assert.True(FileControlService.SaveOfProjectFile(file));
            // ProjectName is the file name without its .psm extension.
            Assert.Equal("plant", FileControlService.ProjectName);

            Tool.NewProject();
            string password;
            // Reads only the stored password, before the project itself is loaded.
            Assert.True(FileControlService.LoadOfPasswordOnly(file, out password));
            Assert.Equal("abc123", password);
            ProjectDataService.workPassword = password;
            // CheckPasswword compares against workPassword, and a prefix of the right password is
            // refused.
            Assert.False(ProjectDataService.CheckPasswword("abc12"));
            Assert.True(ProjectDataService.CheckPasswword("abc123"));
            Assert.True(FileControlService.LoadOfProjectFile(file));
            Assert.Equal(2, ProjectDataService.GetDeviceCount());
            Assert.True(ProjectDataService.IsEnablePasword);
            // ProjectFilePath is compared in full-path form.
            Assert.Equal(Path.GetFullPath(file), FileControlService.ProjectFilePath);
        }

        [Fact]
        public void ProjectWithoutPasswordLoadsAndOtherFilesAreRefused()
        {
            string folder = ServiceLab.TempFolder();
            string file = Path.Combine(folder, "open.psm");
            Assert.True(FileControlService.SaveOfProjectFile(file));
            string password;
            Assert.True(FileControlService.LoadOfPasswordOnly(file, out password));
            // A project saved without a password reads back an empty one and loads with
            // IsEnablePasword false.
            Assert.Equal("", password);
            Assert.True(FileControlService.LoadOfProjectFile(file));
            Assert.False(ProjectDataService.IsEnablePasword);

            string other = Path.Combine(folder, "other.psm");
            File.WriteAllText(other, "not a project");
            // A file that is not a project fails the password read, and a missing file fails the
            // load; both return false.
            Assert.False(FileControlService.LoadOfPasswordOnly(other, out password));
            Assert.False(FileControlService.LoadOfProjectFile(Path.Combine(folder, "missing.psm")));
        }

        [Fact]
        public void UnitsAreAddedRenamedAndDeleted()
        {
            Assert.True(ProjectDataService.IsEnableDeviceAddButton);
            ProjectDataService.AddDevice();
            Assert.Equal(new[] { "Group1", "PowerSupply1", "PowerSupply2", "Group2", "Group3" }, ProjectDataService.Tree.Select(t => t.name));

            ProjectDataService.GroupDeviceTreeIndex = 2;
            // Index 2 is PowerSupply2, and renaming it to the other unit's name is refused.
            Assert.False(ProjectDataService.RenameGroupDevice("PowerSupply1"));
            Assert.True(ProjectDataService.RenameGroupDevice("Rectifier A"));
            Assert.Equal("Rectifier A", ProjectDataService.Tree[2].name);

            // DeleteDevice removes the selected unit, PowerSupply2 here.
            ProjectDataService.DeleteDevice();
            Assert.Equal(1, ProjectDataService.GetDeviceCount());
            Assert.Equal(new[] { "Group1", "PowerSupply1", "Group2", "Group3" }, ProjectDataService.Tree.Select(t => t.name));
        }

        [Fact]
        public void AGroupHoldsSixUnits()
        {
            // Five more units give group 1 six, so adding is disabled while a group-1 node is
            // selected.
            for (int i = 1; i < 6; i++)
                ProjectDataService.AddDevice();
            Assert.False(ProjectDataService.IsEnableDeviceAddButton);
            // Index 7 is Group2 (Group1 at 0, units at 1 to 6), and with it selected the next unit
            // goes into Group2.
            ProjectDataService.GroupDeviceTreeIndex = 7;
            Assert.True(ProjectDataService.IsEnableDeviceAddButton);
            ProjectDataService.AddDevice();
            Assert.Equal(7, ProjectDataService.GetDeviceCount());
        }

        /// <summary>
        /// Blank names, including ones made of ideographic spaces (U+3000), and a 21-character name
        /// are refused.
        /// </summary>
        [Theory]
        [InlineData("Rectifier", true)]
        [InlineData("", false)]
        [InlineData("   ", false)]
        [InlineData("\u3000\u3000", false)]
        [InlineData("123456789012345678901", false)]
        public void NamesFollowTheRules(string name, bool accepted)
        {
            Assert.Equal(accepted, ProjectDataService.CheckGroupDeviceName(name));
        }

        /// <summary>
        /// Slot 0 keeps one decimal, so 23.47 is stored as 23.5; 100 is refused while 99.9 passes,
        /// slot 3 refuses 30.1, and an empty slot 4 is accepted and stored empty.
        /// </summary>
        [Theory]
        [InlineData(0, "23.47", true, "23.5")]
        [InlineData(0, "99.9", true, "99.9")]
        [InlineData(0, "100", false, "")]
        [InlineData(1, "12a", false, "")]
        [InlineData(2, "1.2.3", false, "")]
        [InlineData(2, ".", false, "")]
        [InlineData(3, "30.1", false, "")]
        [InlineData(4, "262.8", true, "262.8")]
        [InlineData(4, "", true, "")]
        public void ThresholdInputIsChecked(int slot, string text, bool accepted, string stored)
        {
            string output;
            Assert.Equal(accepted, ProjectDataService.CheckInputThreshold(0, slot, text, out output));
            Assert.Equal(stored, output);
            // Only an accepted value reaches the unit's threshold list, and a refused one leaves
            // output empty.
            if (accepted)
                Assert.Equal(stored, ProjectDataService.GetDeviceThresholdParameter()[0].threshold[slot]);
        }

        [Fact]
        public void SystemSettingsKeepTheirRules()
        {
            Assert.Equal(new[] { "1 s", "10 s", "1 min", "1 h" }, ProjectDataService.GetLoggingCycleList().item);
            // The file-save cycle offers 24 choices, and the last, index 23, can be selected.
            Assert.Equal(24, ProjectDataService.GetLoggingFileSaveCycleList().item.Length);
            ProjectDataService.SetLoggingSaveCycleListIndex(23);
            Assert.Equal(23, ProjectDataService.GetLoggingFileSaveCycleList().selectedIndex);

            Assert.True(ProjectDataService.CheckInputLoggingCycle(2));
            Assert.Equal(10, ProjectDataService.GetLoggingCycle());
            Assert.Equal(60, ProjectDataService.GraphLoggingCycleTime);

            for (int i = 1; i < 6; i++)
                ProjectDataService.AddDevice();
            // Six units still allow cycle 0; a seventh in Group2 makes cycle 0 refused while cycle
            // 1 is still accepted.
            Assert.True(ProjectDataService.CheckInputLoggingCycle(0));
            ProjectDataService.GroupDeviceTreeIndex = 7;
            ProjectDataService.AddDevice();
            Assert.False(ProjectDataService.CheckInputLoggingCycle(0));
            Assert.True(ProjectDataService.CheckInputLoggingCycle(1));

            // A password with a symbol and a digits-only one are refused, and an accepted one is
            // kept in Pasword.
            Assert.False(ProjectDataService.CheckInputPassword("pass-1"));
            Assert.False(ProjectDataService.CheckInputPassword("123456789"));
            Assert.True(ProjectDataService.CheckInputPassword("Pass1234"));
            Assert.Equal("Pass1234", ProjectDataService.Pasword);
        }
    }
}
