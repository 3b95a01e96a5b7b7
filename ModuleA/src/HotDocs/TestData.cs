/*
 * Builds a fixed, in-memory answer set for one matter, so answer handling can be exercised without
 * a live source. The single method creates a WorkItemVariableAnswerSet, appends name and value
 * pairs in a set order and returns it. Nothing is shared between calls, so each call yields a new
 * object. Every value is a string, whatever kind of answer it stands for, and several names are
 * added more than once to give repeated values.
 */
using System.Collections.Generic;
using LorraTia.HotDocsAdvance.Library;

namespace ModuleA.HotDocs
{
    public static class TestData
    {
        /// <summary>
        /// Entries are added in the order shown and the list keeps that order, so a caller
        /// iterating AnswerSet sees them in exactly this sequence.
        /// </summary>
        public static WorkItemVariableAnswerSet TestData_QTypesNoAux()
        {
            // The list starts empty here, so none of the Add calls below meets a null AnswerSet.
            var wiAnswers = new WorkItemVariableAnswerSet
            {
                MatterId = "AA000MN",
                AnswerSet = new List<VariableAndAnswer>()
            };

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "BossName",
                Value = "Pat Sample"
            });
            // The value keeps Windows line breaks (carriage return plus line feed) between its
            // four lines, giving a multi-line answer.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Comments",
                Value = "Multiline Comment\r\nAnother Line\r\nYet another line....\r\nStill another"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "EmployeeName",
                Value = "Chris Example"
            });

            // Names may contain spaces. This name and Witness Date below are each added three
            // times, giving three values in order under one name; for example, the second Witness
            // Name is Casey.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Witness Name",
                Value = "Jordan"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Witness Name",
                Value = "Casey"
            });
            wiAnswers.AnswerSet.Add(
                new VariableAndAnswer
                {
                    Name = "Witness Name",
                    Value = "a Robin"
                });
            // Dates use the year-month-day text form and stay in entry order, not sorted: 01, 16,
            // then 08.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
                {
                    Name = "Witness Date",
                    Value = "2019-05-01"
                });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
                {
                    Name = "Witness Date",
                    Value = "2019-05-16"
                });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
                {
                    Name = "Witness Date",
                    Value = "2019-05-08"
                });

            // Numbers are stored as text, and this group includes a zero among its three values.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "NumOfTimes",
                Value = "2"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "NumOfTimes",
                Value = "0"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "NumOfTimes",
                Value = "3"
            });

            // Boolean answers are the lowercase strings true and false, repeated three times like
            // the other grouped names.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Valid",
                Value = "true"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Valid",
                Value = "false"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Valid",
                Value = "false"
            });

            // A decimal amount with two places, again stored as text.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "DebtAmount",
                Value = "251.21"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "EmployeeAge",
                Value = "21"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "DebtDueDate",
                Value = "2019-05-02"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "CertifyTF",
                Value = "true"
            });

            // AllThatApply and OfficeSupplies each get two values under one name, unlike the
            // three-value groups around them.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "AllThatApply",
                Value = "This applies"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "AllThatApply",
                Value = "This also applies"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "OfficeSupplies",
                Value = "Pencil"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "OfficeSupplies",
                Value = "Eraser"
            });
            // Each Series name below gets three values. Read by position, the second entry of each
            // group is 2019-05-15, 2, false, Bike and Item2.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesDate",
                Value = "2019-05-14"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesDate",
                Value = "2019-05-15"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesDate",
                Value = "2019-05-18"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesCount",
                Value = "2"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesCount",
                Value = "2"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesCount",
                Value = "3"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesIsReal",
                Value = "true"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesIsReal",
                Value = "false"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesIsReal",
                Value = "true"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesItem",
                Value = "Car"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesItem",
                Value = "Bike"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesItem",
                Value = "Skateboard"
            });

            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesSelect",
                Value = "Item1"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesSelect",
                Value = "Item2"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "SeriesSelect",
                Value = "Item3"
            });

            // These four names take a single true value each and are stored exactly as given,
            // spaces included, with no trimming or renaming.
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Other Info",
                Value = "true"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Witnesses",
                Value = "true"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "People Details",
                Value = "true"
            });
            wiAnswers.AnswerSet.Add(new VariableAndAnswer
            {
                Name = "Debt Info",
                Value = "true"
            });


            // The returned set holds 42 entries in total.
            return wiAnswers;
        }
    }
}
