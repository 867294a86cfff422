/*
 * Holds the settings passed between the multi-configuration function and its screen: the
 * configuration type, the labels chosen for the two switches, three configuration names, the list
 * of allowed labels, a connection flag and an active configuration. ConfigurationsNames builds a
 * new three-item list on every read, so a name changes here only through the Conf1Name, Conf2Name
 * and Conf3Name setters.
 */
using ArchitectureLayer.Architecture;
using ATV32DriveV1DeviceServices.src.Tools;
using ParametersManager.Valorizations;
using System.Collections.Generic;

namespace ATV32MultiConfiguration
{
    public class ATV32MultiConfigurationOption
    {
        /// <summary>
        /// Members are numbered from 1, so a newly created option holds 0 in ectConfigurationType,
        /// which matches no named member, until a value is assigned.
        /// </summary>
        public enum eConfigurationType
        {
            eSingle = 1,
            eMultiConf,
            eMultiMotor
        }

        public string DeviceVersionValue;
        public IKernel kernel;
        private eConfigurationType ectConfigurationType;
        private string epsParamSwitch1;
        private string epsParamSwitch2;
        private string conf1Name;
        private string conf2Name;
        private string conf3Name;
        private List<string> allowedValues;
        private bool isConnected;
        private ConfigurationTools.ConfigurationId activeConf;
        public ATV32MultiConfigurationOption()
        {
        }
        public ATV32MultiConfigurationOption(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public eConfigurationType EctConfigurationType
        {
            set { this.ectConfigurationType = value; }
            get { return this.ectConfigurationType; }
        }

        public string EpsParamSwitch1
        {
            set { this.epsParamSwitch1 = value; }
            get { return this.epsParamSwitch1; }
        }

        public string EpsParamSwitch2
        {
            set { this.epsParamSwitch2 = value; }
            get { return this.epsParamSwitch2; }
        }

        public string Conf1Name
        {
            set { this.conf1Name = value; }
            get { return this.conf1Name; }
        }
        public string Conf2Name
        {
            set { this.conf2Name = value; }
            get { return this.conf2Name; }
        }
        public string Conf3Name
        {
            set { this.conf3Name = value; }
            get { return this.conf3Name; }
        }

        /// <summary>
        /// Returns a new list on every call, in the order Conf1Name, Conf2Name, Conf3Name. Changing
        /// the returned list does not change the stored names.
        /// </summary>
        public List<string> ConfigurationsNames
        {
            get
            {
                return new List<string>(3) { this.Conf1Name, this.Conf2Name, this.Conf3Name };
            }
        }
        public List<string> AllowedValues
        {
            set { this.allowedValues = value; }
            get { return this.allowedValues; }
        }
        public bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }
        public ConfigurationTools.ConfigurationId ActiveConf
        {
            get { return activeConf; }
            set { activeConf = value; }
        }

    }
}
