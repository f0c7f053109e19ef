/*
 * Namespaces the console's files name in using directives but that hold nothing the console uses; each is declared
 * once here so those directives resolve.
 */
namespace SelneNia.UI.Icons { internal static class NamespaceAnchor { } }
namespace SelneNia.UI.States { internal static class NamespaceAnchor { } }
namespace SelneNia.UI.Utility { internal static class NamespaceAnchor { } }
namespace SelneNia.UI.Screens.MainScreen { internal static class NamespaceAnchor { } }
namespace SelneNia.Definitions.Logic.DBDefragmenter { internal static class NamespaceAnchor { } }
namespace SelneNia.IO.XML { internal static class NamespaceAnchor { } }
namespace SelneNia.Core.Util.Collections { internal static class NamespaceAnchor { } }
namespace SelneNia.Core.Util.Fonts { internal static class NamespaceAnchor { } }
namespace SelneNia.Core.Drawing { internal static class NamespaceAnchor { } }
namespace SelneNiaCore.Configurations { internal static class NamespaceAnchor { } }
namespace SelneNiaCore.IO.XML.Classes { internal static class NamespaceAnchor { } }
namespace SelneNiaCore.UI.Controls { internal static class NamespaceAnchor { } }
namespace SelneNiaCore.UI.Screens.MDIChildren { internal static class NamespaceAnchor { } }
namespace SelneNiaCore.Misc { internal static class NamespaceAnchor { } }
namespace SelneNiaCore.Queries.UserCreated { internal static class NamespaceAnchor { } }
namespace ExtensionMethods { internal static class NamespaceAnchor { } }
namespace Gfx { internal static class NamespaceAnchor { } }
