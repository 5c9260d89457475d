namespace Netrunner.Engine
{
	/// <summary>
	/// Which branch of a nested cost is being built: the one used if it is paid, or the one used if
	/// it is not.
	/// </summary>
	public enum NestedCostBuilderState
	{
		None,
		ConstructingIfPaid,
		ConstructingIfNotPaid
	}

	/// <summary>
	/// Payment progress of a nested cost; Paid follows only from ChoseToPay.
	/// </summary>
	public enum NestedCostPaymentState
	{
		WaitingForDecision, // AI hasn't decided yet
		ChoseToPay, // AI chose to pay
		DeclinedToPay, // AI chose not to pay
		Paid // Decided to pay and paid it
	}
}
