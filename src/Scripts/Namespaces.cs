// Namespaces of the maker's libraries that the scripts import (using lines only: none of their types is
// called). Their code is not among the scripts; declaring them lets the using lines compile.
namespace Alberix.BackendNotification { }
namespace AlriBex.Eventing { }
namespace ANE.Native { }
namespace Beetle.Commons { }
namespace Beetle.Config { }
namespace Beetle.MenuController { }
namespace Beetle.Network { }
namespace Beetle.Network.Request { }
namespace Beetle.Notifications { }
namespace Beetle.Sound { }
namespace Beetle.UnityAnalytics { }
namespace Beetle.Util.Configuration { }
namespace Beetle.Util.Localization { }
namespace Beetle.Util.Serialization { }
namespace BWF { }
namespace CyteTec.Audio { }
namespace CyteTec.Serials { }
namespace CyteTec.Textures { }
namespace CyteTec.Utils { }
namespace CyteTecGUI.Image { }
namespace Framework { }
namespace IFacebook { }
namespace ifid { }
namespace NvIFacebookExtensions { }
namespace Wooga.Utils { }
