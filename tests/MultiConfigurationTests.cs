/*
 * Plays the user's part in full runs of the function on a drive loaded from Drive.txt. Each test
 * sets any starting state, such as RAM values, the multi-configuration flag or ConnexionStatus,
 * then calls Execute with a callback that works the open screen. It then checks the RAM model as
 * labels, the port's flags and the table of values that reached the drive. The online tests see
 * that table filled through the kernel's WriteSynchronizedParameter service, which the last test
 * replaces to inspect the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;
using ATV32MultiConfiguration;
using ATV32ParametersManager;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Parameters;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the function as the host does, on the stand-in drive, and answers its screen.
    /// </summary>
    public class MultiConfigurationTests
    {
        private const string RAM_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";
        private const string NAME_PATH = "MDL#DeviceParameters|CFG#CfgConfigNameZoneVar|PRM#ConfigurationName|ATB#ConfName{0}";
        private const string CONNEXION_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own kernel and drive, and one
        /// test's changes do not reach another.
        /// </summary>
        private readonly DeviceBrick m_Drive = new DeviceBrick(new Kernel(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drive.txt"));

        /// <summary>
        /// Executes the function; once its screen is open, hands it to the answer.
        /// </summary>
        private bool Execute(Action<ATV32MultiConfigurationScreen> answer)
        {
            // Application.Idle fires on this thread while the screen's modal loop waits for input,
            // so the callback reaches the open screen while Execute is still blocked in
            // ShowDialog.
            EventHandler onIdle = null;
            onIdle = (sender, e) =>
            {
                ATV32MultiConfigurationScreen screen = Application.OpenForms.OfType<ATV32MultiConfigurationScreen>().FirstOrDefault();
                if (screen != null)
                {
                    // The handler unsubscribes first so the answer runs once, even though Idle
                    // keeps firing while the screen stays open.
                    Application.Idle -= onIdle;
                    answer(screen);
                }
            };
            Application.Idle += onIdle;
            try
            {
                return new ATV32MultiConfiguration.ATV32MultiConfiguration(m_Drive).Execute();
            }
            finally
            {
                // This also removes the handler when the screen never opened or the function
                // threw.
                Application.Idle -= onIdle;
            }
        }

        private string Value(string parameterId)
        {
            // AsString gives the label where the parameter has possible values; for example, CHM
            // holding 1 reads as "YES".
            return m_Drive.ParametersManager.GetAttribute(string.Format(RAM_PATH, parameterId)).AsString();
        }

        private string Name(int index)
        {
            return m_Drive.ParametersManager.GetAttribute(string.Format(NAME_PATH, index)).AsString();
        }

        private ATV32ParametersManagerPort Port
        {
            get { return (ATV32ParametersManagerPort)m_Drive.ParametersManager; }
        }

        [Fact]
        public void ScreenOpensFilledFromTheDrive()
        {
            string[] seen = null;
            Execute(screen =>
            {
                seen = new[] { screen.m_Switch1.Text, screen.m_Switch2.Text, screen.m_Names[0].Text, screen.m_Names[1].Text, screen.m_Names[2].Text };
                Assert.True(screen.m_MultiConf.Checked);
                Assert.Equal(new object[] { "NO", "LI1", "LI2", "LI3", "LI4", "LI5", "LI6" }, screen.m_Switch1.Items.Cast<object>());
                // Without a click the dialog would stay open and Execute would never return.
                screen.m_Cancel.PerformClick();
            });

            Assert.Equal(new[] { "LI3", "LI4", "Pump", "Fan", "Conveyor" }, seen);
            Assert.Equal("MULTICONFMODE", m_Drive.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#ConfModeInfo|PRM#CONFMODE|ATB#DefaultValue").AsString());
        }

        [Fact]
        public void CancelWritesNothing()
        {
            // The connection lives in the Environment model, which the drive keeps in
            // ExtraDataParametersManager. Being online here means an empty table below shows that
            // Cancel sent nothing.
            m_Drive.ExtraDataParametersManager.GetAttribute(CONNEXION_PATH).ChangeFrom(this, "ONLINE");

            bool result = Execute(screen =>
            {
                screen.m_Single.Checked = true;
                screen.m_Names[0].Text = "Other";
                screen.m_Cancel.PerformClick();
            });

            Assert.True(result);
            // The screen's edits are discarded, and the values still read as the data file left
            // them.
            Assert.Equal(new[] { "NO", "LI3", "LI4", "CNF1", "Pump" }, new[] { Value("CHM"), Value("CNF1"), Value("CNF2"), Value("CNFS"), Name(0) });
            Assert.Empty(m_Drive.ProtocolsManager.DriveValues);
        }

        [Fact]
        public void SingleModeClearsTheSwitchesAndGoesBackToCnf0()
        {
            Port.IsMultiConf = true;
            // CHM and the flag start set, so the test can see single mode clear both.
            m_Drive.ParametersManager.GetAttribute(string.Format(RAM_PATH, "CHM")).ChangeFrom(this, 1);

            bool result = Execute(screen =>
            {
                screen.m_Single.Checked = true;
                screen.m_Ok.PerformClick();
            });

            Assert.True(result);
            Assert.Equal(new[] { "NO", "NO", "NO", "CNF0" }, new[] { Value("CHM"), Value("CNF1"), Value("CNF2"), Value("CNFS") });
            Assert.False(Port.IsMultiConf);
            Assert.True(Port.IsConsistencyEnabled);
            Assert.Empty(m_Drive.ProtocolsManager.DriveValues);
        }

        [Fact]
        public void MultiConfigurationModeWritesTheChosenSwitches()
        {
            m_Drive.ParametersManager.GetAttribute(string.Format(RAM_PATH, "CHM")).ChangeFrom(this, 1);

            Execute(screen =>
            {
                screen.m_MultiConf.Checked = true;
                screen.m_Switch1.Text = "LI2";
                // An empty switch ends up as NO in CNF2, as the assertion below checks, and the
                // preset CHM falls back to NO.
                screen.m_Switch2.Text = "";
                screen.m_Ok.PerformClick();
            });

            Assert.Equal(new[] { "NO", "LI2", "NO" }, new[] { Value("CHM"), Value("CNF1"), Value("CNF2") });
            Assert.False(Port.IsMultiConf);
        }

        [Fact]
        public void MultiMotorModeSetsChm()
        {
            Execute(screen =>
            {
                screen.m_MultiMotor.Checked = true;
                screen.m_Switch1.Text = "LI5";
                screen.m_Switch2.Text = "LI6";
                screen.m_Ok.PerformClick();
            });

            Assert.Equal(new[] { "YES", "LI5", "LI6" }, new[] { Value("CHM"), Value("CNF1"), Value("CNF2") });
            Assert.True(Port.IsMultiConf);
        }

        [Fact]
        public void NamesAreTrimmedAndReadBackNextTime()
        {
            Execute(screen =>
            {
                screen.m_Names[0].Text = "  Main pump ";
                screen.m_Names[2].Text = "Belt ";
                screen.m_Ok.PerformClick();
            });
            string[] seen = null;
            // A second run on the same drive fills the screen from what the first run stored.
            Execute(screen =>
            {
                seen = screen.m_Names.Select(name => name.Text).ToArray();
                screen.m_Cancel.PerformClick();
            });

            // Spaces around the names are removed before storing, and the untouched second name
            // keeps its old value.
            Assert.Equal(new[] { "Main pump", "Fan", "Belt" }, seen);
        }

        [Fact]
        public void OnlineTheConfigurationReachesTheDrive()
        {
            m_Drive.ExtraDataParametersManager.GetAttribute(CONNEXION_PATH).ChangeFrom(this, "ONLINE");

            bool result = Execute(screen =>
            {
                screen.m_MultiMotor.Checked = true;
                screen.m_Switch1.Text = "LI1";
                screen.m_Names[1].Text = " Fan 2";
                screen.m_Ok.PerformClick();
            });

            Assert.True(result);
            var drive = m_Drive.ProtocolsManager.DriveValues;
            // The values reach the drive as numbers rather than labels, and the trimmed name
            // arrives under the attribute id ConfName1.
            Assert.Equal(new object[] { 1, 1, 4, "Fan 2" }, new[] { drive["CHM"], drive["CNF1"], drive["CNF2"], drive["ConfName1"] });
        }

        [Fact]
        public void OnlineTheSynchronizedWriteAnswersTheResult()
        {
            m_Drive.ExtraDataParametersManager.GetAttribute(CONNEXION_PATH).ChangeFrom(this, "ONLINE");
            string[] written = null;
            // A later registration under the same id replaces the drive's own service; this one
            // checks the state during the write and answers false.
            m_Drive.Kernel.ServicesManager.AddInternalService("WriteSynchronizedParameter", (owner, parameters) =>
            {
                Assert.Same(m_Drive, owner);
                Assert.False(Port.IsConsistencyEnabled);
                // The please-wait window must be showing while the write runs.
                Assert.Contains(Application.OpenForms.Cast<Form>(), form => form.Text == "Please wait" && form.Visible);
                written = parameters.Cast<IParameter>().Select(parameter => parameter.Id).ToArray();
                return new object[] { false };
            });

            bool result = Execute(screen => screen.m_Ok.PerformClick());

            // The service's false answer becomes the function's answer, yet afterwards the wait
            // window is closed and consistency is enabled again.
            Assert.False(result);
            // All three parameters arrive in one call, in this order.
            Assert.Equal(new[] { "CNF1", "CNF2", "CHM" }, written);
            Assert.Empty(Application.OpenForms);
            Assert.True(Port.IsConsistencyEnabled);
        }
    }
}
