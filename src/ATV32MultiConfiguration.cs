/*
 * Lets the user switch an ATV32 drive between a single configuration, several configurations and
 * several motors, then writes the matching parameter values back to the drive. ExecuteFunction
 * first calls AskForMultiConfiguration. That fills the shared m_MultiConfigurationOption from the
 * current CNF1, CNF2 and configuration mode values and from the three stored configuration names,
 * then shows the modal screen, which edits the same option object. On OK, AskConfigurationType
 * turns the edited option into CNF1, CNF2, CHM and CNFS values and saves the names. If the device
 * counts as connected, it then downloads the files and runs the synchronized-write service.
 * Connection state is held in m_IsConnected and is recomputed on each pass.
 */
using DD.SysDev.Device;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ArchitectureLayer.Services;
using System;
using System.Collections;
using ATV32FunctionsTools;
using System.Collections.Generic;
using System.Globalization;
using ParametersManager.Valorizations.Attributes.Values;
using ParametersManager.Valorizations.Attributes.Types;
using ATV32DriveV1DeviceServices.src.Tools;
using ParametersManager.Architecture.Data;
using ArchitectureLayer.Architecture;
using DD.ProtMgr.Architecture;
using ParametersManager.Protocols;
using ATV32DriveV1DeviceServices.src.Protocols;
using DD.SysDev.TopologyOfMonitoring.Architecture;
using ATV32DriveV1DeviceServices.Common;
using ATV32DriveV1DeviceServices.src;

namespace ATV32MultiConfiguration
{
    public class ATV32MultiConfiguration : FunctionService
    {
        public const String _FunctionModelId = "ATV32MultiConfIdFunction";
        public const String _ServiceId = "ATV32MultiConfIdFunction";
        public const String ATTRIBUTE_VALUE = "Value";
        protected ATV32MultiConfigurationOption m_MultiConfigurationOption;
        private const String WRITE_PARAM_SYNCHRO_SERVICE_ID = "WriteSynchronizedParameter";
        private readonly DD.SysDev.Architecture.IDeviceBrick m_DeviceBrick;

        private const string MODEL_PATH = "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel";
        private ParametersManagerBrick provider;
        /// <summary>
        /// Paths of the RAM copies of the CHM, CNFS, CNF1 and CNF2 parameters, looked up through
        /// the device's parameters manager.
        /// </summary>
        public const string CHM_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CHM";
        public const string CNFS_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CNFS";
        public const string CNF1_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CNF1";
        public const string CNF2_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CNF2";
        protected readonly IProtocolsManagerPort protocolsManager;
        private const String ATTRIBUTE_SYNCHRONIZED_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value";
        private const String ATTRIBUTE_CONNEXION_PATH = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";
        private const String ATTRIBUTE_ENUM_YES = "YES";
        private const String ATTRIBUTE_ENUM_OFFLINE = "OFFLINE";
        protected readonly IModel deviceModel;
        protected const byte deviceAddress = 1;
        private const string ACTION_ID = "DownloadDriveV1";
        protected readonly IOCConnection iocConnection;
        protected ConfigurationFileService ConfigFileService;
        private readonly DD.SysDev.Architecture.DeviceBrick systemDevice;
        private bool m_IsConnected;
        private IAttribute downloadStatus;
        private const string CONFIGURATION_DOWNLOAD_PATH = "MDL#DeviceParameters|CFG#ConfDownload|PRM#DownloadStatus|ATB#Value";
        List<string> AvailableConfigurationNames = new List<string> { "Conf0", "Conf1", "Conf2" };
        /// <summary>
        /// The {0} placeholder takes an index, so GetConfsNames reads ConfName0, ConfName1 and
        /// ConfName2 for a three-name list.
        /// </summary>
        const string _ConfNamePath = "MDL#DeviceParameters|CFG#CfgConfigNameZoneVar|PRM#ConfigurationName|ATB#ConfName{0}";

        /// <summary>
        /// The owner must be an IDeviceBrick, because the cast below throws otherwise. The root
        /// device found here is the one the wait dialog is attached to.
        /// </summary>
        public ATV32MultiConfiguration(IArchitectureElement serviceOwner)
            : base(_FunctionModelId, _ServiceId, serviceOwner)
        {
            this.m_DeviceBrick = (DD.SysDev.Architecture.IDeviceBrick)serviceOwner;
            protocolsManager = m_DeviceBrick.ProtocolsManager;
            m_MultiConfigurationOption = new ATV32MultiConfigurationOption();
            systemDevice = (DD.SysDev.Architecture.DeviceBrick)GetRootDevice(m_DeviceBrick);
        }

        /// <summary>
        /// Follows ParentDevice upward until it reaches null or a device that is its own parent,
        /// and returns the last device reached. For example, a module under a drive under a
        /// top-level device returns the top-level device, and a device without a parent returns
        /// itself.
        /// </summary>
        protected DD.SysDev.Architecture.IDeviceBrick GetRootDevice(DD.SysDev.Architecture.IDeviceBrick deviceBrick)
        {
            DD.SysDev.Architecture.IDeviceBrick tempDevice = deviceBrick;
            while (tempDevice.ParentDevice != null && tempDevice.ParentDevice != tempDevice)
            {
                tempDevice = tempDevice.ParentDevice;
            }
            return tempDevice;
        }

        /// <summary>
        /// Returns true when the user cancels, because no write is attempted in that case.
        /// Otherwise it returns the result of applying the choice.
        /// </summary>
        protected override bool ExecuteFunction()
        {
            bool success = true;
            if (AskForMultiConfiguration())
            {
                PleaseDialogBoxManager pleaseDialogBoxManager = new PleaseDialogBoxManager(systemDevice);
                // The wait dialog stays open for the whole apply and download step and is closed
                // afterwards.
                pleaseDialogBoxManager.LaunchWaitDialogBox();
                success &= AskConfigurationType();
                pleaseDialogBoxManager.CloseWaitDialogBox();
            }
            return success;
        }
        /// <summary>
        /// The device counts as connected when the connection status is anything but OFFLINE, or
        /// when the synchronized state reads YES. Either attribute may be absent, and an absent
        /// attribute counts as false.
        /// </summary>
        private void InitializeStates()
        {
            bool isSynchronized = GetBooleanSynchronizedAttribute(ATTRIBUTE_SYNCHRONIZED_PATH);
            bool isConnected = GetBooleanConnexionAttribute(ATTRIBUTE_CONNEXION_PATH);
            m_IsConnected = isConnected || isSynchronized;
        }

        /////////////////////////////////////////////////////////////////////
        protected bool AskConfigurationType()
        {
            IParameter CNF1;
            IParameter CNF2;
            IParameter CHM;
            IParameter CNFS;

            bool success = true;
            ConfigFileService = new ConfigurationFileService(this.kernel, m_DeviceBrick, this.protocolsManager);
            CNF1 = m_DeviceBrick.ParametersManager.GetElement(CNF1_PARAMETER_PATH) as IParameter;
            CNF2 = m_DeviceBrick.ParametersManager.GetElement(CNF2_PARAMETER_PATH) as IParameter;
            CHM = m_DeviceBrick.ParametersManager.GetElement(CHM_PARAMETER_PATH) as IParameter;
            CNFS = m_DeviceBrick.ParametersManager.GetElement(CNFS_PARAMETER_PATH) as IParameter;
            downloadStatus = m_DeviceBrick.ParametersManager.GetElement(CONFIGURATION_DOWNLOAD_PATH) as IAttribute;
            ATV32ParametersManager.ATV32ParametersManagerPort parametersManager = m_DeviceBrick.ParametersManager as ATV32ParametersManager.ATV32ParametersManagerPort;
            InitializeStates();
            parametersManager.DisableConsistency();

            // The download status attribute is used as the lock object, so the parameter writes
            // and the download cannot overlap with other code that locks the same attribute.
            lock (downloadStatus)
            {

                // Single mode clears both switch assignments and CHM. CNFS is written to 1 only
                // when its current text is not CNF0.
                if (m_MultiConfigurationOption.EctConfigurationType == ATV32MultiConfigurationOption.eConfigurationType.eSingle)
                {
                    success &= CNF1.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, 0);
                    success &= CNF2.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, 0);
                    success &= CHM.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, 0);
                    IAttribute CNFSAttr = CNFS.GetAttribute(ATTRIBUTE_VALUE);
                    if (CNFSAttr.AsString() != "CNF0")
                    {
                        success &= CNFSAttr.ChangeFrom(this, 1);
                    }
                    parametersManager.IsMultiConf = false;
                }
                else
                {
                    // A switch whose label is empty, or not found among CNF1's or CNF2's possible
                    // values, keeps the value 0.
                    int valCNF1 = 0;
                    int valCNF2 = 0;

                    if (!string.IsNullOrEmpty(m_MultiConfigurationOption.EpsParamSwitch1))
                    {
                        var interpreter = parametersManager.ActiveInterpreter;
                        Dictionary<int, string> desc = interpreter.GetParameterPossibleValues(CNF1.Id);

                        // Reverse lookup from the label chosen on the screen to its numeric code.
                        // For example, if the possible values contain a pair with key 5 and the
                        // chosen label, valCNF1 becomes 5.
                        foreach (var kvp in desc)
                        {
                            if (kvp.Value.Equals(m_MultiConfigurationOption.EpsParamSwitch1))
                            {
                                valCNF1 = kvp.Key;
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(m_MultiConfigurationOption.EpsParamSwitch2))
                    {
                        var interpreter = parametersManager.ActiveInterpreter;
                        Dictionary<int, string> desc = interpreter.GetParameterPossibleValues(CNF2.Id);

                        foreach (var kvp in desc)
                        {
                            if (kvp.Value.Equals(m_MultiConfigurationOption.EpsParamSwitch2))
                            {
                                valCNF2 = kvp.Key;
                                break;
                            }
                        }
                    }

                    success &= CNF1.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, valCNF1);
                    success &= CNF2.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, valCNF2);

                    // Multi-motor sets CHM to 1 and IsMultiConf to true. Multi-configuration sets
                    // CHM to 0 and leaves IsMultiConf as it was.
                    if (m_MultiConfigurationOption.EctConfigurationType == ATV32MultiConfigurationOption.eConfigurationType.eMultiMotor)
                    {
                        success &= CHM.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, 1);
                        parametersManager.IsMultiConf = true;
                    }
                    else
                    {
                        success &= CHM.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, 0);
                    }
                }
                success &= SetConfsNames(m_MultiConfigurationOption.ConfigurationsNames);

                // The download and the synchronized write of CNF1, CNF2 and CHM run only when
                // InitializeStates, called earlier in this method, found the device connected or
                // synchronized.
                if (m_IsConnected)
                {
                    ConfigFileService.DownloadFilesManager();
                    var internalServicesResults = kernel.ServicesManager.ExecuteInternalService(
                        WRITE_PARAM_SYNCHRO_SERVICE_ID,
                        owner,
                        new object[] { CNF1, CNF2, CHM });

                    // When the service returns a bool as its first result, that value replaces
                    // success entirely, including any failure recorded by the earlier writes.
                    if (internalServicesResults != null && internalServicesResults.Length != 0 &&
                        internalServicesResults[0].GetType() == typeof(bool))
                    {
                        success = (bool)internalServicesResults[0];
                    }
                }
            }

            parametersManager.EnableConsistency();
            return success;
        }
        /////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Shows the multi-configuration screen.
        /// </summary>
        /// <returns><c>true</c> if the user confirmed.</returns>
        protected bool AskForMultiConfiguration()
        {
            // The option object is filled from the device before the screen opens, so the screen
            // starts from the current state and edits that same object.
            GetCurrentMultiConfState();

            ModalResult result;
            result = ATV32MultiConfigurationScreen.ShowModal(m_DeviceBrick, this.protocolsManager, new object[] { m_MultiConfigurationOption }, this.kernel);

            return result == ModalResult.mrOk;
        }

        /////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Modify the functions settings in function of device properties.
        /// </summary>
        protected bool GetCurrentMultiConfState()
        {
            IParameter CNF1;
            IParameter CNF2;
            bool retrieve = true;
            ATV32ParametersManager.ATV32ParametersManagerPort parametersManager = m_DeviceBrick.ParametersManager as ATV32ParametersManager.ATV32ParametersManagerPort;
            Dictionary<int, string> parameterDescription;
            ConfigurationTools.ConfigurationMode configurationMode;
            uint value;
            uint value2;
            List<string> allowedValuesLabel;
            CNF1 = m_DeviceBrick.ParametersManager.GetElement(CNF1_PARAMETER_PATH) as IParameter;
            CNF2 = m_DeviceBrick.ParametersManager.GetElement(CNF2_PARAMETER_PATH) as IParameter;
            // The labels come from CNF1's possible values in dictionary order. The same label list
            // is also used below to match CNF2's value and is given to the screen as
            // AllowedValues.
            parameterDescription = parametersManager.ActiveInterpreter.GetParameterPossibleValues(CNF1.Id);
            allowedValuesLabel = new List<string>();
            foreach (KeyValuePair<int, string> kvp in parameterDescription)
            {
                allowedValuesLabel.Add(kvp.Value);
            }

            InitializeStates();
            // This replaces the value set by InitializeStates just above with the connection
            // status alone, so the synchronized state is ignored for this check.
            m_IsConnected = GetBooleanConnexionAttribute(ATTRIBUTE_CONNEXION_PATH);
            if (!m_IsConnected)
            {
                // When offline, the locally computed configuration mode is stored as the default
                // value of CONFMODE in the DeviceParameters model. Each missing model,
                // configuration, parameter or attribute step is skipped without error.
                configurationMode = ConfigurationTools._GetLocalConfigurationMode(parametersManager);
                provider = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(MODEL_PATH);
                IModel model = provider.GetModel("DeviceParameters");
                if (model != null)
                {
                    IConfiguration configuration = model.GetConfiguration("ConfModeInfo");
                    if (configuration != null)
                    {
                        IParameter parameter = configuration.GetParameter("CONFMODE");
                        if (parameter != null)
                        {
                            IAttribute attribute = ParametersManagerTools._GetParameterDefaultValueAttribute(parameter);
                            if (attribute != null)
                            {
                                attribute.ChangeFrom(this, configurationMode);
                            }
                        }
                    }
                }

                // reading the Active configuration
                if (configurationMode != ConfigurationTools.ConfigurationMode.UNCONFIGURED)
                {
                    ConfigurationTools.ConfigurationId activeConf = ConfigurationTools._GetLocalActiveConfiguration(parametersManager);
                }
                m_MultiConfigurationOption.IsConnected = false;
            }

            // Convert.ToUInt16 throws an OverflowException if either value lies outside 0 to
            // 65535.
            value = Convert.ToUInt16(CNF1.GetAttribute(ATTRIBUTE_VALUE).AsObject(), CultureInfo.InvariantCulture);
            value2 = Convert.ToUInt16(CNF2.GetAttribute(ATTRIBUTE_VALUE).AsObject(), CultureInfo.InvariantCulture);
            configurationMode = ConfigurationTools._GetLocalConfigurationMode(parametersManager);
            // Maps MULTIMOTORMODE to eMultiMotor and MULTICONFMODE to eMultiConf. Every other
            // mode, UNCONFIGURED included, maps to eSingle.
            if (configurationMode == ConfigurationTools.ConfigurationMode.MULTIMOTORMODE)
            {
                m_MultiConfigurationOption.EctConfigurationType = ATV32MultiConfigurationOption.eConfigurationType.eMultiMotor;
            }
            else
            {
                m_MultiConfigurationOption.EctConfigurationType = configurationMode == ConfigurationTools.ConfigurationMode.MULTICONFMODE ? ATV32MultiConfigurationOption.eConfigurationType.eMultiConf : ATV32MultiConfigurationOption.eConfigurationType.eSingle;
            }

            // If the current text of the attribute matches none of the labels, EpsParamSwitch1
            // keeps its previous value. The loop below treats EpsParamSwitch2 the same way.
            for (int i = 0; i < allowedValuesLabel.Count; i++)
            {
                if (allowedValuesLabel[i].Equals(CNF1.GetAttribute(ATTRIBUTE_VALUE).AsString()))
                {
                    m_MultiConfigurationOption.EpsParamSwitch1 = allowedValuesLabel[i];
                    break;
                }
            }
            for (int i = 0; i < allowedValuesLabel.Count; i++)
            {
                if (allowedValuesLabel[i].Equals(CNF2.GetAttribute(ATTRIBUTE_VALUE).AsString()))
                {
                    m_MultiConfigurationOption.EpsParamSwitch2 = allowedValuesLabel[i];
                    break;
                }
            }

            m_MultiConfigurationOption.AllowedValues = allowedValuesLabel;
            retrieve = retrieve && GetConfsNames(m_MultiConfigurationOption.ConfigurationsNames);
            return retrieve;
        }

        /////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Reads whether the device is synchronized.
        /// </summary>
        /// <param name="in_AttributePath">Path of the Attribute.</param>

        private bool GetBooleanSynchronizedAttribute(String in_AttributePath)
        {
            bool result = false;

            IAttribute attribute = m_DeviceBrick.ExtraDataParametersManager.GetAttribute(in_AttributePath);

            if (attribute == null && m_DeviceBrick.ParentDevice != null)
            {
                attribute = m_DeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(in_AttributePath);
            }

            if (attribute != null)
            {
                result = (attribute.AsString() == ATTRIBUTE_ENUM_YES);
            }

            return result;
        }

        /// <summary>
        /// Uses the same lookup as the synchronized check, with parent fallback. It returns false
        /// only when the attribute is missing or reads OFFLINE, so any other status counts as
        /// connected.
        /// </summary>
        private bool GetBooleanConnexionAttribute(String in_AttributePath)
        {

            bool result = false;

            IAttribute attribute = m_DeviceBrick.ExtraDataParametersManager.GetAttribute(in_AttributePath);

            if (attribute == null && m_DeviceBrick.ParentDevice != null)
            {
                attribute = m_DeviceBrick.ParentDevice.ExtraDataParametersManager.GetAttribute(in_AttributePath);
            }

            if (attribute != null)
            {
                result = (attribute.AsString() != ATTRIBUTE_ENUM_OFFLINE);
            }

            return result;
        }

        /// <summary>
        /// For each index, reads the name at the formatted path and stores it in the list. Indexes
        /// 0, 1 and 2 are also copied into Conf1Name, Conf2Name and Conf3Name. A null name leaves
        /// both the list entry and the option property unchanged. The method always returns true.
        /// </summary>
        protected bool GetConfsNames(IList<string> configurationsNames)
        {
            bool success = true;
            for (int i = 0; i < configurationsNames.Count; i++)
            {
                string confNamePath = string.Format(_ConfNamePath, i);
                string confName = m_DeviceBrick.ParametersManager.GetAttribute(confNamePath).AsString();
                if (confName != null)
                {
                    configurationsNames[i] = confName;
                    if (i == 0)
                    {
                        m_MultiConfigurationOption.Conf1Name = confName;
                    }
                    else if (i == 1)
                    {
                        m_MultiConfigurationOption.Conf2Name = confName;
                    }
                    else if (i == 2)
                    {
                        m_MultiConfigurationOption.Conf3Name = confName;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Writes exactly the first three names, each with leading and trailing spaces trimmed,
        /// into ConfName0 to ConfName2 of the ConfigurationName parameter. Each of those three
        /// entries must be non-null, because Trim is called on them. If the model or the
        /// configuration is missing, nothing is written and the method returns true.
        /// </summary>
        protected bool SetConfsNames(IList<string> configurationsNames)
        {
            bool success = true;
            IModel model = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(MODEL_PATH).GetModel("DeviceParameters");
            string[] _ConfNames = { "ConfName0", "ConfName1", "ConfName2" };
            if (model != null)
            {
                IConfiguration configuration = model.GetConfiguration("CfgConfigNameZoneVar");
                if (configuration != null)
                {
                    IParameter parameter = configuration.GetParameter("ConfigurationName");
                    for (int i = 0; i < 3; i++)
                    {
                        if (parameter != null)
                        {
                            success &= parameter.GetAttribute(_ConfNames[i]).ChangeFrom(this, configurationsNames[i].Trim(new char[] { ' ' }));
                        }
                    }
                }
            }

            return success;

        }

        protected bool RetrieveFromConfsNames()
        {
            return true;
        }
    }
}
