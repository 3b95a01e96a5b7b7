/*
 * Request bodies for process, void and refund calls. They share payer, payment method, merchant
 * profile and application ids through RequestPaymentBase.
 */
namespace LantaDor.Models.Payment
{
	public class RequestPaymentBase
	{
		public string PaymentMethodId { get; set; }
		public string PayerId { get; set; }
		public string MerchantProfileId { get; set; }
		public string ApplicationId { get; set; }
	}
	public class RequestProcessPayment : RequestPaymentBase
	{
		public int Amount { get; set; }
		public int MerchantId { get; set; }
	}

	public class RequestVoidPayment : RequestPaymentBase
	{
		/// <summary>
		/// Void and refund identify the earlier transaction by this id.
		/// </summary>
		public string TransactionHistoryId { get; set; }
	}

	public class RequestRefundPayment : RequestPaymentBase
	{
		public string TransactionHistoryId { get; set; }
		public int Amount { get; set; }
	}

}
