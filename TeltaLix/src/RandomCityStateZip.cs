/*
 * Picks one random row from the zipcodes table through PostgresDML at construction and copies its
 * city, state, zip code and area code into the properties.
 */
using System;
using System.Linq;

namespace TeltaLix
{
    public class RandomCityStateZip
    {
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
		public string AreaCode { get; set; }

		private static Random random = new Random();

		public RandomCityStateZip(PostgresDML postgresDML)
        {
            GetCityStateZip(postgresDML);
        }

        private void GetCityStateZip(PostgresDML postgresDML)
        {
            Parameters parameterCollection = new Parameters();

            string query = "";
            parameterCollection = new Parameters();
            // order by random() LIMIT 1 lets the database pick the row; city APO and zip codes
            // starting with 00 are excluded.
            query = "select city, state, zipcode, areacode, pk from zipcodes where city <> 'APO' and zipcode not like '00%' order by random() LIMIT 1";
            var ccsz = postgresDML.Query<ZipCodes>(query, parameterCollection).FirstOrDefault();

            City = ccsz.City;
            State = ccsz.State;
            Zip = ccsz.ZipCode;
			AreaCode = ccsz.Areacode;
        }
    }
}
