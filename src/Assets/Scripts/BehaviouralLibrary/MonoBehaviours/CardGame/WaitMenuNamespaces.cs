// Namespaces that WaitMenuBehaviour imports (using lines only: none of their types is called). Their
// code is not among the scripts; declaring them lets the using lines compile.
namespace ANE.Native { }
namespace CyteTec.Serials { }
