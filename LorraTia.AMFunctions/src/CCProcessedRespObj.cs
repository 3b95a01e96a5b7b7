/*
 * Mirrors a nested payment response. The top-level object carries status codes, messages and an
 * Item, and the Item holds a Transaction and a RequestResult. Every property is an auto-property
 * that can be filled by name, and amounts, rates and fees stay strings.
 */
using System;

namespace LorraTia.AMFunctions
{
    public class CCProcessedRespObj
    {
        public string Message { get; set; }
        public string DisplayMessage { get; set; }
        public int ReturnCode { get; set; }
        public string Etag { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// It is stored as a raw long; no conversion to a DateTime happens in this type.
        /// </summary>
        public long ResponseDateTimeTicks { get; set; }
        public int HttpStatus { get; set; }
        public Item Item { get; set; }
        public string ApplicationIdentifier { get; set; }
    }

    public class Transaction
    {
        public string AVSCode { get; set; }
        public string AuthorizationCode { get; set; }
        public string CurrencyConversionRate { get; set; }
        public string CurrencyConvertedAmount { get; set; }
        public string CurrencyConvertedCurrencyCode { get; set; }
        /// <summary>
        /// It is typed object rather than RequestResult, so unlike Item.RequestResult it needs a
        /// cast or conversion before its fields can be read.
        /// </summary>
        public object RequestResult { get; set; }
        public string TransactionHistoryId { get; set; }
        public string TransactionId { get; set; }
        public string TransactionResult { get; set; }
        public string CVVResponseCode { get; set; }
        public string GrossAmt { get; set; }
        public string NetAmt { get; set; }
        public string PerTransFee { get; set; }
        public string Rate { get; set; }
        public string GrossAmtLessNetAmt { get; set; }
    }

    public class RequestResult
    {
        public string ResultValue { get; set; }
        public string ResultCode { get; set; }
        public string ResultMessage { get; set; }
    }

    public class Item
    {
        public Transaction Transaction { get; set; }
        public RequestResult RequestResult { get; set; }
    }

}
