// The files import these namespaces without taking anything from them; a namespace exists for
// the compiler only while a type is declared in it, so each holds one empty marker.

namespace ZALRIVO.PG5.Fupla.Services.Symbols { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.Utils { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.Utils.MacroUtils { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.Reporting { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.ProjectManagement { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.FBoxDefinition { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.FBoxDefinition.Operands { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.CoreServices { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.Definitions { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.Logging { internal static class NamespaceMarker { } }
namespace ZALRIVO.PG5.Fupla.Services.ExtensionsMethods { internal static class NamespaceMarker { } }
