// Namespaces that the coins shop and VIP button scripts import (using lines only: none of their types is
// called). Their code is not among the scripts; declaring them lets the using lines compile.
namespace Wooga.Utils { }
namespace NvIFacebookExtensions { }
namespace Beetle.Util.Serialization { }
