// Stand-in of the host framework's architecture layer: the kernel with its element and service
// registries, and the base of every function service. Only what this project calls is here.
using System;
using System.Collections.Generic;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// What owns a service: a device, for a function service.
    /// </summary>
    public interface IArchitectureElement
    {
        IKernel Kernel { get; }
    }

    public interface IKernel
    {
        ElementsProvider ElementsProvider { get; }
        ServicesManager ServicesManager { get; }
    }

    public class Kernel : IKernel
    {
        private readonly ElementsProvider m_ElementsProvider = new ElementsProvider();
        private readonly ServicesManager m_ServicesManager = new ServicesManager();

        public ElementsProvider ElementsProvider
        {
            get { return m_ElementsProvider; }
        }

        public ServicesManager ServicesManager
        {
            get { return m_ServicesManager; }
        }
    }

    /// <summary>
    /// The kernel's elements, registered by path.
    /// </summary>
    public class ElementsProvider
    {
        private readonly Dictionary<string, object> m_Elements = new Dictionary<string, object>();

        public void AddElement(string path, object element)
        {
            m_Elements[path] = element;
        }

        /// <summary>
        /// The element registered under the path, or null when there is none of that type.
        /// </summary>
        public T GetElement<T>(string path) where T : class
        {
            object element;
            m_Elements.TryGetValue(path, out element);
            return element as T;
        }
    }

    /// <summary>
    /// The kernel's internal services, registered by id; a later registration replaces an earlier one.
    /// </summary>
    public class ServicesManager
    {
        private readonly Dictionary<string, Func<IArchitectureElement, object[], object[]>> m_InternalServices =
            new Dictionary<string, Func<IArchitectureElement, object[], object[]>>();

        public void AddInternalService(string id, Func<IArchitectureElement, object[], object[]> service)
        {
            m_InternalServices[id] = service;
        }

        /// <summary>
        /// Runs the service with its owner and parameters; an unknown id gives null.
        /// </summary>
        public object[] ExecuteInternalService(string id, IArchitectureElement owner, object[] parameters)
        {
            Func<IArchitectureElement, object[], object[]> service;
            return m_InternalServices.TryGetValue(id, out service) ? service(owner, parameters) : null;
        }
    }
}

namespace ArchitectureLayer.Services
{
    using ArchitectureLayer.Architecture;

    /// <summary>
    /// What a screen answers.
    /// </summary>
    public enum ModalResult
    {
        mrOk,
        mrCancel
    }

    /// <summary>
    /// Base of every function: the host creates it on its owner and calls Execute.
    /// </summary>
    public abstract class FunctionService
    {
        protected IKernel kernel;
        protected IArchitectureElement owner;

        protected FunctionService(string functionModelId, string serviceId, IArchitectureElement owner)
        {
            this.owner = owner;
            this.kernel = owner.Kernel;
        }

        public bool Execute()
        {
            return ExecuteFunction();
        }

        protected abstract bool ExecuteFunction();
    }
}
