/*
 * Wraps Nancy.OData's AsOData so that its "Atom feeds not implemented" failure becomes an
 * InvalidRequestException asking for an application/json Accept header, while any other
 * NotImplementedException is rethrown unchanged.
 */
using Nancy;
using Nancy.OData;
using System;
using System.Collections.Generic;

namespace OTExchange.Core.Client.OData
{
    public static class ResponseFormatterExtensions
    {
        public static Response AsOData<T>(this IResponseFormatter formatter, IEnumerable<T> modelItems, HttpStatusCode code = HttpStatusCode.OK)
        {
            try
            {
                return ODataExtensions.AsOData(formatter, modelItems, code);
            }
            catch (NotImplementedException e)
            {
                // The match is on the exact message text, so only that one failure is translated.
                if (e.Message == "Atom feeds not implemented")
                {
                    throw new InvalidRequestException("Invalid request, please set your Accept header to `application/json`");
                }

                throw;
            }
        }
    }
}
