/*
 * Builds three random address lines around a given care-of name when constructed, filling Label2,
 * Label3 and Label4. The constructor loads two fixed lists before GetLabels picks from them. One
 * is a list of street suffixes, the other a list of templates where "aaa" stands for three random
 * letters and "###" for a number. A street line and a "c/o" line land in Label2 and Label3 in
 * random order, and the filled template always goes to Label4.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix
{
    public class RandomAddressLabel
    {

        private static Random random = new Random();

        public string Label2 { get; set; }
        public string Label3 { get; set; }
        public string Label4 { get; set; }
        private List<string> StreetAbbrev { get; set; }
        public string CareOfName { get; set; }
        private List<string> MysteryLabel { get; set; }

        public RandomAddressLabel(string careOfName)
        {
            CareOfName = careOfName;
            SetStreetAbbrev();
            SetMysteryLabel();
            GetLabels();
        }

		private void SetStreetAbbrev()
        {
            StreetAbbrev = new List<string> { "AVENUE", "AVE", "STREET", "ST", "BOULEVARD", "BLVD", "BYPASS", "BYP ", "CENTRE", "CTR ", "CIRCLE", "CRESCENT", "CRES", "DRIVE", "DR", "FREEWAY", "FWY", "GARDENS", "GDNS", "HEIGHTS", "HTS", "HIGHWAY", "HWY", "LANE", "LN", "ROAD", "RD", "POBOX", "TURNPIKE", "TPKE" };
        }

        private void SetMysteryLabel()
        {
            MysteryLabel = new List<string> { "Company aaa", "aaa Inc.", "aaa Co.", "Suite ###", "Suite aaa", "P.O. Box ###", "PO Box ###", "Post Office Box ###", "Floor ###", "Building ###", "Bldg ###", "# ###", "aaa Center", "### Fl", "Unit ###", "Unit aaa", "Bldg# ###", "Bldg ### Suite aaa" };
        }

        private void GetLabels()
        {
            // House number 5 to 9998, then a title-cased random word of 5 to 11 letters and a
            // title-cased suffix, e.g. "417 Qwrmt Blvd".
            string baseAddress = random.Next(5, 9999).ToString();
            baseAddress = baseAddress + " " + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(PostgresDML_Schema.RandomString(random.Next(5, 12)).ToLower());
            var index = random.Next(StreetAbbrev.Count);
            baseAddress = baseAddress + " " + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(StreetAbbrev[index].ToLower());

            string careOf = "c/o " + CareOfName;

            var index2 = random.Next(MysteryLabel.Count);
            string label = MysteryLabel[index2];

            string randomSuiteOrUnitNum = random.Next(1, 99).ToString();
            string randomSuiteOrUnit = PostgresDML_Schema.RandomString(3);
            // Template "Bldg ### Suite aaa" with number 42 and letters "QXR" gives "Bldg 42 Suite
            // QXR"; the number ranges from 1 to 98.
            label = label.Replace("aaa", randomSuiteOrUnit).Replace("###", randomSuiteOrUnitNum);

            // Next(1, 3) yields only 1 or 2, so one of the two branches always runs.
            var shuffleLabel = random.Next(1, 3);
            if (shuffleLabel == 1)
            {
                Label2 = baseAddress;
                Label3 = careOf;
                Label4 = label;
            }
            else if (shuffleLabel == 2)
            {
                Label2 = careOf;
                Label3 = baseAddress;
                Label4 = label;
            }
        }
    }

}
