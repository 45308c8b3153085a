// The maker's namespaces that the backend-client, notification and ranking scripts import (using lines
// only: none of their types is called). Their code is not among the scripts; declaring them lets the
// using lines compile.
namespace Alberix.BackendNotification { }
namespace CyteTec.Audio { }
namespace CyteTecGUI.Image { }
namespace ifid { }
namespace IFacebook { }
