// Namespaces that the files import and nothing else declares.
namespace Parameter { }
namespace RetailUtility { }
namespace DocumentoNegocioSimple { }
namespace DraritorPOS.Vistas { }
