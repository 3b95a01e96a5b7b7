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
		Migrated
	}
}
