// Stand-in of the drive's device services: the configuration download, the mode read from the
// local parameters, and the please-wait window. Only what this project calls is here.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ATV32ParametersManager;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ArchitectureLayer.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ATV32DriveV1DeviceServices.src.Protocols
{
    public class ConfigurationFileService
    {
        private readonly IDeviceBrick m_Device;
        private readonly IProtocolsManagerPort m_ProtocolsManager;

        public ConfigurationFileService(IKernel kernel, IDeviceBrick device, IProtocolsManagerPort protocolsManager)
        {
            m_Device = device;
            m_ProtocolsManager = protocolsManager;
        }

        /// <summary>
        /// Downloads the device's configuration to the drive: the RAM parameters' values and the
        /// configuration names.
        /// </summary>
        public void DownloadFilesManager()
        {
            ParametersManagerBrick parameters = m_Device.ParametersManager;
            foreach (ModelElement parameter in ((ModelElement)parameters.GetElement("MDL#DeviceParameters|CFG#RAM")).Children)
            {
                m_ProtocolsManager.DriveValues[parameter.Id] = parameter.GetAttribute("Value").AsObject();
            }
            foreach (ModelElement name in ((ModelElement)parameters.GetElement("MDL#DeviceParameters|CFG#CfgConfigNameZoneVar|PRM#ConfigurationName")).Children)
            {
                m_ProtocolsManager.DriveValues[name.Id] = name.AsObject();
            }
        }
    }
}

namespace ATV32DriveV1DeviceServices.src.Tools
{
    public static class ConfigurationTools
    {
        public enum ConfigurationMode
        {
            UNCONFIGURED,
            MULTICONFMODE,
            MULTIMOTORMODE
        }

        /// <summary>
        /// Named as CNFS's labels.
        /// </summary>
        public enum ConfigurationId
        {
            CNF0,
            CNF1,
            CNF2
        }

        private const string RAM_VALUE_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";

        /// <summary>
        /// CHM not 0 gives MULTIMOTORMODE, else CNF1 or CNF2 not 0 gives MULTICONFMODE.
        /// </summary>
        public static ConfigurationMode _GetLocalConfigurationMode(ATV32ParametersManagerPort parametersManager)
        {
            if (GetRamValue(parametersManager, "CHM") != 0)
            {
                return ConfigurationMode.MULTIMOTORMODE;
            }
            if (GetRamValue(parametersManager, "CNF1") != 0 || GetRamValue(parametersManager, "CNF2") != 0)
            {
                return ConfigurationMode.MULTICONFMODE;
            }
            return ConfigurationMode.UNCONFIGURED;
        }

        public static ConfigurationId _GetLocalActiveConfiguration(ATV32ParametersManagerPort parametersManager)
        {
            string label = parametersManager.GetAttribute(string.Format(RAM_VALUE_PATH, "CNFS")).AsString();
            return (ConfigurationId)Enum.Parse(typeof(ConfigurationId), label);
        }

        private static int GetRamValue(ATV32ParametersManagerPort parametersManager, string parameterId)
        {
            return Convert.ToInt32(parametersManager.GetAttribute(string.Format(RAM_VALUE_PATH, parameterId)).AsObject(), CultureInfo.InvariantCulture);
        }
    }

    public static class ParametersManagerTools
    {
        /// <summary>
        /// The parameter's "DefaultValue" attribute, null where it has none.
        /// </summary>
        public static IAttribute _GetParameterDefaultValueAttribute(IParameter parameter)
        {
            return parameter.GetAttribute("DefaultValue");
        }
    }
}

namespace ATV32FunctionsTools
{
    /// <summary>
    /// A small modeless window that stands while the device is written.
    /// </summary>
    public class PleaseDialogBoxManager
    {
        private readonly Form m_WaitDialogBox = new Form
        {
            Text = "Please wait",
            FormBorderStyle = FormBorderStyle.FixedDialog,
            ControlBox = false,
            StartPosition = FormStartPosition.CenterScreen,
            ClientSize = new Size(260, 60)
        };

        public PleaseDialogBoxManager(DeviceBrick device)
        {
            m_WaitDialogBox.Controls.Add(new Label { Text = "Writing the configuration...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        public void LaunchWaitDialogBox()
        {
            m_WaitDialogBox.Show();
            Application.DoEvents();
        }

        public void CloseWaitDialogBox()
        {
            m_WaitDialogBox.Close();
        }
    }
}
