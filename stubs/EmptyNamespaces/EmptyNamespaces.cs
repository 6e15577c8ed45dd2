// Stand-in for three SDK namespaces that game files import but use nothing from: an empty
// namespace is enough for a using directive.
namespace FutureA { }

namespace EasyMobile { }

namespace DorteRia.PlayHop { }
