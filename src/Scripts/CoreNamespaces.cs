// Namespaces that the SmartFox, gameplay, chat and ranking scripts import (using lines only: none of
// their types is called). Their code is not among the scripts; declaring them lets the using lines compile.
namespace AlriBex.Eventing { }
namespace CyteTec.Utils { }
namespace ifid { }
namespace IFacebook { }
