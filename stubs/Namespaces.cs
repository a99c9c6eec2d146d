// Stand-in for the maker's framework: namespaces that the bill-run files import but use nothing from.
namespace Welririx.Core.DataUtil { }
namespace Welririx.Core.Filter { }
namespace Welririx.Core.Utility { }
namespace Welririx.Core.Collections { }
namespace Welririx.Core.Collections.Lists { }
namespace Welririx.Core.Collections.Interfaces { }
namespace Welririx.Core.Collections.Common { }
namespace Welririx.Applets.BillProduction { }
namespace Welririx.Exceptions { }
namespace Welririx.Security { }
namespace Welririx.UI.Word { }
namespace Welririx.UI.Web.Security { }
namespace Welririx.Resources { }
