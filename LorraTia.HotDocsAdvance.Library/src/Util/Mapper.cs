/*
 * Converts an object into another type by serializing it to JSON and deserializing that text with
 * a contract resolver supplied by the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;


namespace LorraTia.HotDocsAdvance.Library.Util
{
    public static class Mapper
    {
        public static Model MapDtoToModel<Dto, Model>(Dto dto, IContractResolver customContractResolver)
        {
            try
            {

                var entityJson = Newtonsoft.Json.JsonConvert.SerializeObject(dto);

                var settings = new JsonSerializerSettings()
                {
                    DateFormatString = "YYYY-MM-DD",
                    ContractResolver = customContractResolver
                };

                // The resolver acts on Model's contract. With a CustomContractResolver built for
                // UserDto, Model's Id reads the JSON property "UserId".
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Model>(entityJson, settings);
            }

            catch (Exception ex)
            {
                var message = ex.Message;
                throw;
            }

        }

    }
}
