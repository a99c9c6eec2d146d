namespace Welririx.Billing
{
	/// <summary>
	/// Helper the billing applets create beside their own work; it holds nothing of its own.
	/// </summary>
	public class BillingCommonApplet
	{
	}
}
