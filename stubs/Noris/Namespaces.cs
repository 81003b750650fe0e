// Stand-in of the ERP platform (Helios Green / Noris), not the real one: namespaces of the ERP's
// assemblies that the module imports without using a type of them. Each holds only this marker.
namespace ASOL.PlatformTools { internal static class NamespaceMarker { } }
namespace Noris.Clients.Graphic { internal static class NamespaceMarker { } }
namespace Noris.Clients.Layout.LcsForm { internal static class NamespaceMarker { } }
namespace Noris.Clients.Win.Components { internal static class NamespaceMarker { } }
namespace Noris.Clients.Win.Components.AsolDataGrid { internal static class NamespaceMarker { } }
namespace Noris.Clients.Search { internal static class NamespaceMarker { } }
namespace Noris.Cyvelin.Clients.Win.Plugins { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.Managers { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.WinControls { internal static class NamespaceMarker { } }
namespace Noris.LCS.Clients.Plugins { internal static class NamespaceMarker { } }
namespace Noris.LCS.CisSlov { internal static class NamespaceMarker { } }
namespace Noris.LCS.CisSlov.Servers { internal static class NamespaceMarker { } }
namespace Noris.LCS.DbServer { internal static class NamespaceMarker { } }
namespace Noris.LCS.SchemaORG { internal static class NamespaceMarker { } }
namespace Noris.Srv.Client { internal static class NamespaceMarker { } }
namespace Noris.Srv.Reporting { internal static class NamespaceMarker { } }
namespace Noris.Srv.Extensions { internal static class NamespaceMarker { } }
namespace Noris.Srv.Subjekt { internal static class NamespaceMarker { } }
namespace Noris.Srv.Application { internal static class NamespaceMarker { } }
namespace Noris.Schedule { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.WorkTypes { public class HelpParams { } }
namespace Noris.Srv { public class c { } }
namespace Noris.Clients.Win { internal static class NamespaceMarker { } }
namespace Noris.Clients.Win.Components.AppForms { internal static class NamespaceMarker { } }
namespace Noris.UI.DynPage { internal static class NamespaceMarker { } }
namespace LCS.Repo { internal static class NamespaceMarker { } }
namespace LCS.Repo.Attachments { internal static class NamespaceMarker { } }
namespace Noris.Modules.AppGlobals { internal static class NamespaceMarker { } }
namespace Noris.Modules.Dictionary { internal static class NamespaceMarker { } }
namespace Noris.Modules.WorkFlow { internal static class NamespaceMarker { } }
namespace ASOL.Framework.Shared.Data { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.ExtContract { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.Macros { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.WorkflowObjects { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.CowleyObjects { internal static class NamespaceMarker { } }
namespace Noris.LCS.Base.UtilityObjects { internal static class NamespaceMarker { } }
namespace Noris.LCS.Interface { internal static class NamespaceMarker { } }
