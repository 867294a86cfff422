// Stand-in of host namespaces that src/ names in its using directives and takes nothing from. A
// namespace with no type does not reach another assembly, so src/ATV32MultiConfiguration.csproj
// compiles this file too.
namespace DD.SysDev.Device { }

namespace ParametersManager.Valorizations.Attributes.Values { }

namespace ParametersManager.Valorizations.Attributes.Types { }

namespace ParametersManager.Architecture.Data { }

namespace ParametersManager.Protocols { }

namespace ATV32DriveV1DeviceServices.Common { }
