using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
	/// <summary>The bills component the infoviewer keeps in its list; the bills themselves come from the run.</summary>
	public class BillCollection : Component, IBillCollection
	{
		protected override int Key { get { return 0; } set { } }

		public override Result LoadByKey()
		{
			return Result.Success;
		}
	}
}
