namespace LantaDor.Common.Enums
{
	/// <summary>
	/// Numbering starts at 1, so 0 is not a defined member, and a default field is invalid.
	/// </summary>
	public enum LocalStatus
	{
		Active = 1,
		Deleted,
		Expired,
		PaymentFailed,
		MaxPaymentAttempt,
		PaymentFailedAndActive,
		PaidSuccessfully,
		ToBeMigrated,
		Migrated,
		// The payment service (019): a 2.0 PayNow payment taken by the gateway, not yet posted.
		Pending,
		// The payment service's name for 7 (a 1.0 PayNow payment recorded with its date).
		PayNow_Success = PaidSuccessfully
	}
}
