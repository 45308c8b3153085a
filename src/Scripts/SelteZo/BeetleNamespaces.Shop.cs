// More of the maker's Beetle framework namespaces, imported by SelteZoButtonShop (using lines only: none
// of their types is called). A namespace may be declared in several files.
namespace Beetle.MenuController { }
namespace Beetle.Network { }
namespace Beetle.Network.Request { }
namespace Beetle.Sound { }
namespace Beetle.Util.Configuration { }
namespace Beetle.Util.Serialization { }
