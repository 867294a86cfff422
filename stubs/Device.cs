// Stand-in of the host's device layer and of the drive itself: a drive built from the stand-in
// drive's data file, and the link to it, a plain table of the values that reach the drive.
// Only what this project calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using ArchitectureLayer.Architecture;
using ATV32ParametersManager;
using DD.ProtMgr.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Parameters;

namespace DD.ProtMgr.Architecture
{
    /// <summary>
    /// The link to the drive.
    /// </summary>
    public interface IProtocolsManagerPort
    {
        /// <summary>
        /// The values that reached the drive, by parameter or attribute id.
        /// </summary>
        IDictionary<string, object> DriveValues { get; }
    }

    public class ProtocolsManagerPort : IProtocolsManagerPort
    {
        private readonly IDictionary<string, object> m_DriveValues = new Dictionary<string, object>();

        public IDictionary<string, object> DriveValues
        {
            get { return m_DriveValues; }
        }
    }
}

namespace DD.SysDev.TopologyOfMonitoring.Architecture
{
    public interface IOCConnection
    {
    }
}

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IArchitectureElement
    {
        IDeviceBrick ParentDevice { get; }
        IProtocolsManagerPort ProtocolsManager { get; }
        ParametersManagerBrick ParametersManager { get; }
        ParametersManagerBrick ExtraDataParametersManager { get; }
    }

    /// <summary>
    /// The drive. Its data file holds "path = value" lines: the Environment model's go to
    /// ExtraDataParametersManager, the others to ParametersManager, and "ElementPath" is where the
    /// parameter model is registered in the kernel.
    /// </summary>
    public class DeviceBrick : IDeviceBrick
    {
        private const string WRITE_PARAM_SYNCHRO_SERVICE_ID = "WriteSynchronizedParameter";
        private readonly IKernel m_Kernel;
        private readonly IProtocolsManagerPort m_ProtocolsManager = new ProtocolsManagerPort();
        private readonly ATV32ParametersManagerPort m_ParametersManager = new ATV32ParametersManagerPort();
        private readonly ParametersManagerBrick m_ExtraDataParametersManager = new ParametersManagerBrick();

        public DeviceBrick(IKernel kernel, string dataFile)
        {
            m_Kernel = kernel;
            foreach (string line in File.ReadAllLines(dataFile))
            {
                int separator = line.IndexOf(" = ", StringComparison.Ordinal);
                if (line.StartsWith("#", StringComparison.Ordinal) || separator < 0)
                {
                    continue;
                }
                string path = line.Substring(0, separator);
                string text = line.Substring(separator + 3);
                if (path == "ElementPath")
                {
                    kernel.ElementsProvider.AddElement(text, m_ParametersManager);
                }
                else
                {
                    (path.StartsWith("MDL#Environment|", StringComparison.Ordinal) ? m_ExtraDataParametersManager : m_ParametersManager).Load(path, text);
                }
            }
            kernel.ServicesManager.AddInternalService(WRITE_PARAM_SYNCHRO_SERVICE_ID, WriteSynchronizedParameter);
        }

        public IKernel Kernel
        {
            get { return m_Kernel; }
        }

        public IDeviceBrick ParentDevice
        {
            get { return null; }
        }

        public IProtocolsManagerPort ProtocolsManager
        {
            get { return m_ProtocolsManager; }
        }

        public ParametersManagerBrick ParametersManager
        {
            get { return m_ParametersManager; }
        }

        public ParametersManagerBrick ExtraDataParametersManager
        {
            get { return m_ExtraDataParametersManager; }
        }

        /// <summary>
        /// Writes each parameter's Value to its owner's drive, and answers that it succeeded.
        /// </summary>
        private static object[] WriteSynchronizedParameter(IArchitectureElement owner, object[] parameters)
        {
            IDeviceBrick device = (IDeviceBrick)owner;
            foreach (IParameter parameter in parameters)
            {
                device.ProtocolsManager.DriveValues[parameter.Id] = parameter.GetAttribute("Value").AsObject();
            }
            return new object[] { true };
        }
    }
}
