// Stand-in of the host's parameters manager: an in-memory parameter model, loaded from the
// stand-in drive's data file, whose elements are found by path. Only what this project calls is here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        string AsString();
        object AsObject();
        bool ChangeFrom(object sender, object value);
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        string Id { get; }
        IAttribute GetAttribute(string name);
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
        IParameter GetParameter(string name);
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel
    {
        IConfiguration GetConfiguration(string name);
    }

    /// <summary>
    /// One step of a path: a model, a configuration, a parameter or an attribute. Its children are
    /// kept by their step ("CFG#RAM", "ATB#Value"); an attribute holds a value, a parameter may hold
    /// the labels of its possible values.
    /// </summary>
    public class ModelElement : IModel, IConfiguration, IParameter, IAttribute
    {
        private readonly Dictionary<string, ModelElement> m_Children = new Dictionary<string, ModelElement>();
        private readonly ModelElement m_Parent;
        private readonly string m_Id;
        private object m_Value;

        public ModelElement(string id, ModelElement parent)
        {
            m_Id = id;
            m_Parent = parent;
        }

        public string Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// Key to label, or null where the parameter has no possible values.
        /// </summary>
        public Dictionary<int, string> PossibleValues { get; set; }

        public IEnumerable<ModelElement> Children
        {
            get { return m_Children.Values; }
        }

        /// <summary>
        /// The child of that step; null when missing, unless it is to be created.
        /// </summary>
        public ModelElement GetChild(string step, bool create)
        {
            ModelElement child;
            if (!m_Children.TryGetValue(step, out child) && create)
            {
                child = new ModelElement(step.Substring(step.IndexOf('#') + 1), this);
                m_Children[step] = child;
            }
            return child;
        }

        public IConfiguration GetConfiguration(string name)
        {
            return GetChild("CFG#" + name, false);
        }

        public IParameter GetParameter(string name)
        {
            return GetChild("PRM#" + name, false);
        }

        public IAttribute GetAttribute(string name)
        {
            return GetChild("ATB#" + name, false);
        }

        public object AsObject()
        {
            return m_Value;
        }

        /// <summary>
        /// The label of the value where the parameter has possible values, else the value as text.
        /// </summary>
        public string AsString()
        {
            string label;
            if (m_Parent.PossibleValues != null && m_Parent.PossibleValues.TryGetValue(Convert.ToInt32(m_Value, CultureInfo.InvariantCulture), out label))
            {
                return label;
            }
            return Convert.ToString(m_Value, CultureInfo.InvariantCulture);
        }

        public bool ChangeFrom(object sender, object value)
        {
            m_Value = value;
            return true;
        }
    }
}

namespace ParametersManager.Architecture
{
    /// <summary>
    /// A parameter model: "MDL#m|CFG#c|CFG#c2|PRM#p|ATB#a" names a model, nested configurations, a
    /// parameter and an attribute.
    /// </summary>
    public class ParametersManagerBrick
    {
        private readonly ModelElement m_Root = new ModelElement(null, null);

        public IModel GetModel(string name)
        {
            return m_Root.GetChild("MDL#" + name, false);
        }

        /// <summary>
        /// The element that the path names, or null where a step is missing.
        /// </summary>
        public object GetElement(string path)
        {
            return Walk(path, false);
        }

        public IAttribute GetAttribute(string path)
        {
            return GetElement(path) as IAttribute;
        }

        /// <summary>
        /// Loads one line of a data file: an attribute's path with its value, or a parameter's path
        /// with its possible values ("0 NO, 1 YES").
        /// </summary>
        public void Load(string path, string text)
        {
            ModelElement element = Walk(path, true);
            if (path.Contains("|ATB#"))
            {
                element.ChangeFrom(this, text);
            }
            else
            {
                element.PossibleValues = text.Split(',').Select(pair => pair.Trim().Split(' '))
                    .ToDictionary(pair => int.Parse(pair[0], CultureInfo.InvariantCulture), pair => pair[1]);
            }
        }

        /// <summary>
        /// Follows the path's steps from the root, creating the missing ones when asked.
        /// </summary>
        private ModelElement Walk(string path, bool create)
        {
            ModelElement element = m_Root;
            foreach (string step in path.Split('|'))
            {
                element = element == null ? null : element.GetChild(step, create);
            }
            return element;
        }
    }
}

namespace ATV32ParametersManager
{
    using ParametersManager.Architecture;

    /// <summary>
    /// The drive's parameter model.
    /// </summary>
    public class ATV32ParametersManagerPort : ParametersManagerBrick
    {
        private readonly ParametersInterpreter m_ActiveInterpreter;

        public ATV32ParametersManagerPort()
        {
            m_ActiveInterpreter = new ParametersInterpreter(this);
            IsConsistencyEnabled = true;
        }

        public ParametersInterpreter ActiveInterpreter
        {
            get { return m_ActiveInterpreter; }
        }

        public bool IsMultiConf { get; set; }

        public bool IsConsistencyEnabled { get; private set; }

        public void DisableConsistency()
        {
            IsConsistencyEnabled = false;
        }

        public void EnableConsistency()
        {
            IsConsistencyEnabled = true;
        }
    }

    public class ParametersInterpreter
    {
        private readonly ParametersManagerBrick m_ParametersManager;

        public ParametersInterpreter(ParametersManagerBrick parametersManager)
        {
            m_ParametersManager = parametersManager;
        }

        /// <summary>
        /// Key to label of a RAM parameter's possible values.
        /// </summary>
        public Dictionary<int, string> GetParameterPossibleValues(string parameterId)
        {
            return ((ModelElement)m_ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#" + parameterId)).PossibleValues;
        }
    }
}
