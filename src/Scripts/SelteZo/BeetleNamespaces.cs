// The maker's Beetle framework namespaces that these scripts import (using lines only: none of their
// types is called). Their code is not among the scripts; declaring them lets the using lines compile.
namespace BWF { }
namespace Beetle.Notifications { }
namespace Beetle.Util.Localization { }
namespace Beetle.MenuController { }
namespace Beetle.Util.Serialization { }
namespace Framework { }
