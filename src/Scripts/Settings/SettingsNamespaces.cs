// The maker's Beetle framework namespaces that the top-bar and settings scripts import (using lines only:
// none of their types is called). Their code is not among the scripts; declaring them lets the using lines compile.
namespace Beetle.Config { }
namespace Beetle.Commons { }
namespace Beetle.MenuController { }
namespace Beetle.Sound { }
namespace Beetle.Util.Serialization { }
namespace Framework { }
namespace Beetle.Network { }
namespace Beetle.Network.Request { }
namespace Beetle.UnityAnalytics { }
