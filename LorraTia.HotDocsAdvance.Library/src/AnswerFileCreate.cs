/*
 * Builds answer-set XML from name/value answers. Each template variable's type picks a converter,
 * which parses the matching answers and appends one typed answer object to a shared list. Assemble
 * then serializes that list into a single answer set string. CreateAnswerFileFromAPI takes the
 * variable list from its caller and only returns the XML. CreateAnswerFile reads the variables
 * from the extracted template package, handles more list and choice types, and also writes a
 * '_Sent' copy under the base directory. Answers that fail to parse become 'Nil' placeholder
 * entries, which Assemble rewrites to nil values in the returned string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace LorraTia.HotDocsAdvance.Library
{
    internal static class AnswerFileCreate
    {
        /// <summary>
        /// Pairs one answer's Name and Value with the Type of the template variable it matched, so
        /// each converter can read the type without going back to the variable list.
        /// </summary>
        internal struct TempAnswerSet
        {
            internal string Name;
            internal string Value;
            internal string Type;
        }

        /// <summary>
        /// Walks the given variables in order and dispatches on the variable type for each one that
        /// has at least one answer of the same name. Variables with no answer, or with a type that
        /// no branch matches, add nothing. Type names come from the VarDataFromAPI enum:
        /// multi-select maps to a text list and single-select to plain text. Nothing is written to
        /// disk.
        /// </summary>
        internal static string CreateAnswerFileFromAPI(WorkItemVariableAnswerSet workItemVariableAnswerSet, 
                                              List<WorkItemVariable> wiVars)
        {
            var answerBases = new List<answerBaseType>();

            foreach (WorkItemVariable wiVar in wiVars)
            {
                // The query is deferred, so FirstOrDefault, each Count call and the converter's
                // own loop each re-run the name filter over the whole AnswerSet.
                var selAnswerSet = workItemVariableAnswerSet.AnswerSet
                                                            .Where(xy => xy.Name == wiVar.Name)
                                                            .Select(xy => new TempAnswerSet
                                                            {
                                                                Name = xy.Name,
                                                                Value = xy.Value,
                                                                Type = wiVar.Type
                                                            });

                // When no answer matches, this is the default struct with null fields; the Count
                // check below keeps it from being used.
                var answerSet = selAnswerSet.FirstOrDefault();
                // Two or more answers with the same name mark a repeated variable. For example,
                // three 'Child' answers give a repeat with three entries, while a single answer
                // gives a single value.
                var isRepeatedAnswer = (selAnswerSet.Count() > 1);
                if (selAnswerSet.Count() != 0)
                {
                    // Types are compared as strings against the mapped type names, and the first
                    // equal branch wins.
                    if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes_VarDataFromAPI.TextVarType))
                    {
                        AnswerFileCreate.Text(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes_VarDataFromAPI.NumberVarType))
                    {
                        AnswerFileCreate.Number(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes_VarDataFromAPI.TrueFalseVarType))
                    {
                        AnswerFileCreate.TrueFalse(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes_VarDataFromAPI.DateVarType))
                    {
                        AnswerFileCreate.Date(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes_VarDataFromAPI.MultiSelectVarType))
                    {
                        // Multi-select answers always become a text list, even with one answer,
                        // and isRepeatedAnswer is not passed on.
                        AnswerFileCreate.TextList(answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes_VarDataFromAPI.SingleSelectVarType))
                    {
                        // Single-select answers are stored like text answers, so several answers
                        // with one name become a text repeat.
                        AnswerFileCreate.Text(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);                        
                    }
                }
            }
            // Null directory and file name are accepted here because writeToFile is false, so
            // Assemble never builds a path from them.
            return AnswerFileCreate.Assemble(answerBases, null, null, false);
        }


        /// <summary>
        /// Uses the same per-variable dispatch as CreateAnswerFileFromAPI, with two differences.
        /// The variable list is read from the package at templatePackagePathExtracted, and the
        /// types come from the AnswerTypes enum, which adds number, date and true/false lists plus
        /// multiple choice. The XML is both returned and written to disk.
        /// </summary>
        internal static string CreateAnswerFile(Guid templatePackageVersionId, 
                                              Settings settings, 
                                              WorkItemVariableAnswerSet workItemVariableAnswerSet,
                                              string templatePackagePathExtracted,
                                              string answerFileName = "")
        {
            // Example: answerFileName 'case1' gives 'case1_AnswerFile.anx', which the '_Sent' step
            // turns into 'case1_AnswerFile_Sent.anx'. With the default empty name the file becomes
            // '_AnswerFile_Sent.anx'.
            string fileNameOfSentAnswerFile = answerFileName + "_AnswerFile.anx";
            // The folder is <Dir_Base>/<package version id>/AnswerFiles, so every answer file for
            // one template package version lands in the same place.
            var componentAnswerFileDir = Path.Combine(Path.Combine(settings.Dir_Base, templatePackageVersionId.ToString()), "AnswerFiles");
            
            // CreateDirectory leaves an existing folder as is, and it must run before Assemble
            // opens its StreamWriter in that folder.
            Directory.CreateDirectory(componentAnswerFileDir);

            // Inserts '_Sent' between the base name and the '.anx' extension.
            var onlyFileNameOfSentAnswerFile = Path.GetFileNameWithoutExtension(fileNameOfSentAnswerFile) + "_Sent" + Path.GetExtension(fileNameOfSentAnswerFile);


            // Variables come from the template package itself, so answers whose names match no
            // template variable are dropped.
            ICollection<WorkItemVariable> wivars = TemplatePackageVersionService.GetTemplateVariables(templatePackagePathExtracted, settings, null);

            var answerBases = new List<answerBaseType>();

            foreach (WorkItemVariable wiVar in wivars)
            {
                var selAnswerSet = workItemVariableAnswerSet.AnswerSet
                                                            .Where(xy => xy.Name == wiVar.Name)
                                                            .Select(xy => new AnswerFileCreate.TempAnswerSet
                                                            {
                                                                Name = xy.Name,
                                                                Value = xy.Value,
                                                                Type = wiVar.Type
                                                            });

                var answerSet = selAnswerSet.FirstOrDefault();
                var isRepeatedAnswer = (selAnswerSet.Count() > 1);
                if (selAnswerSet.Count() != 0)
                {

                    if(answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.Text))
                    {
                        AnswerFileCreate.Text(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if(answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.Number))
                    {
                        AnswerFileCreate.Number(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if(answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.TrueFalse))
                    {
                        AnswerFileCreate.TrueFalse(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.Date))
                    {
                        AnswerFileCreate.Date(isRepeatedAnswer, answerBases, answerSet, selAnswerSet);
                    }
                    else if(answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.TextList))
                    {
                        // The list converters take every matching answer, so a single answer still
                        // becomes a one-item list.
                        AnswerFileCreate.TextList(answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.NumberList))
                    {
                        AnswerFileCreate.NumberList(answerBases, answerSet, selAnswerSet);
                    }
                    else if(answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.DateList))
                    {
                        AnswerFileCreate.DateList(answerBases, answerSet, selAnswerSet);
                    }
                    else if (answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.TrueFalseList))
                    {
                        AnswerFileCreate.TrueFalseList(answerBases, answerSet, selAnswerSet);
                    }
                    else if(answerSet.Type == RepoEnumMappings.MapHotDocsValue(Enums.AnswerTypes.MultipleChoice))
                    {
                        string[] selections;
                        // Listing '\r\n' before '\r' and '\n' stops a Windows line break from
                        // yielding an empty selection between its two characters.
                        // StringSplitOptions.None keeps other empty lines, e.g. 'A\n\nB' gives the
                        // selections 'A', '' and 'B'.
                        selections = answerSet.Value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                        // Only the first matching answer's value is split; further answers with
                        // the same name are not used for multiple choice.
                        answerBases.Add(new multipleChoiceAnswerType() { name = answerSet.Name, Item = new multipleChoiceValueType() { selection = selections } });
                    }
                }
            
            }

            return Assemble(answerBases, componentAnswerFileDir, onlyFileNameOfSentAnswerFile, true);
        }

        /// <summary>
        /// Wraps the answers in an answerSet with an empty title and version '2.0' and serializes
        /// it to a string. When writeToFile is true it serializes the set a second time, to the
        /// file, and only then are componentAnswerFileDir and fileNameOfSentAnswerFile read.
        /// </summary>
        private static string Assemble(List<answerBaseType> answerBases,
                                       string componentAnswerFileDir,
                                       string fileNameOfSentAnswerFile,
                                       bool writeToFile = true)
        {
            var answerSet = new answerSet() { title = "", version = "2.0" };

            // Items keep the order in which the converters appended them, which follows the
            // variable list order.
            answerSet.Items = answerBases.ToArray();

            string output = "";
            // The same serializer instance is reused for the file write below.
            var serializer = new XmlSerializer(typeof(answerSet));
            using (var stringWriter = new StringWriter())
            {
                serializer.Serialize(stringWriter, answerSet);
                output = stringWriter.ToString();
            }

            // The four replacements target the serialized text of the 'Nil' placeholder entries,
            // which carry their type's default value (minimum date, false, 0, empty text). Each is
            // turned into an xsi:nil value so it is not read as a real answer. They match exact
            // text only, so any change in how these elements are written would leave the
            // placeholders unchanged.
            output = output.Replace("<value xsi:type=\"dateEntryType\" name=\"Nil\">0001-01-01</value>", "<value xsi:nil=\"true\"/>");
            output = output.Replace("<value xsi:type=\"trueFalseEntryType\" name=\"Nil\">false</value>", "<value xsi:nil=\"true\"/>");
            output = output.Replace("<value xsi:type=\"numberEntryType\" name=\"Nil\">0</value>", "<value xsi:nil=\"true\"/>");
            output = output.Replace("<value xsi:type=\"textEntryType\" name=\"Nil\" />", "<value xsi:nil=\"true\"/>");

            if (writeToFile)
            {
                // StreamWriter creates or overwrites the file, and the using block flushes and
                // closes it.
                using (StreamWriter sw = new StreamWriter(Path.Combine(componentAnswerFileDir, fileNameOfSentAnswerFile)))
                {
                    serializer.Serialize(sw, answerSet);
                }
            }
            return output;



        }


        /// <summary>
        /// Parses with DateTime.TryParse under the current culture. A single answer becomes one
        /// date value or a Nil entry. A repeated variable gets a dateRepeatType with one entry per
        /// answer in answer order, e.g. a valid date followed by 'n/a' gives a date value then a
        /// Nil entry.
        /// </summary>
        internal static void Date(bool isRepeated, List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            DateTime dateTemp;
            if (!isRepeated)
            {
                if (DateTime.TryParse(answerSet.Value, out dateTemp))
                    answerBases.Add(new dateAnswerType() { name = answerSet.Name, Item = new dateValueType() { Value = dateTemp } });
                else
                    answerBases.Add(new dateAnswerType() { name = answerSet.Name, Item = new dateEntryType() { name = "Nil" } });
            }
            else
            {
                // Held as object so date values and Nil entries can share one Items array.
                List<object> dateTemporary = new List<object>();
                foreach (var entry in answerSetMulti)
                {
                    if (DateTime.TryParse(entry.Value, out dateTemp))
                    {
                        dateTemporary.Add(new dateValueType() { Value = dateTemp });
                    }
                    else
                    {
                        dateTemporary.Add(new dateEntryType() { name = "Nil" });
                    }
                }
                
                answerBases.Add(new dateAnswerType() { name = answerSet.Name, Item = new dateRepeatType() { Items = dateTemporary.ToArray() } });
            }
            return;
        }

        /// <summary>
        /// Unlike Date, this always builds a list from every matching answer regardless of count.
        /// Unparseable entries become Nil placeholders in place, so positions still line up with
        /// the answers.
        /// </summary>
        internal static void DateList(List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            List<dateValueType> dateTemp = new List<dateValueType>();

            DateTime dateTemporary;
            foreach (var entry in answerSetMulti)
            {
                if (DateTime.TryParse(entry.Value, out dateTemporary))
                {
                    dateTemp.Add(new dateValueType() { Value = dateTemporary });

                }
                else
                {
                    dateTemp.Add(new dateEntryType() { name = "Nil" });
                }
            }
            
            answerBases.Add(new dateListAnswerType() { name = answerSet.Name, Item = new dateListValueType() { value = dateTemp.ToArray() } });
            return;
        }

        /// <summary>
        /// double.TryParse uses the current culture and accepts thousands separators, so under
        /// en-US '1,5' parses as 15. Text that fails, such as 'abc' or an empty value, becomes a
        /// Nil entry.
        /// </summary>
        internal static void Number(bool isRepeated, List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            double numberTemp;
            if (!isRepeated)
            {
                if (double.TryParse(answerSet.Value, out numberTemp))
                    answerBases.Add(new numberAnswerType() { name = answerSet.Name, Item = new numberValueType() { Value = numberTemp } });
                else
                    answerBases.Add(new numberAnswerType() { name = answerSet.Name, Item = new numberEntryType() { name = "Nil" } });
            }
            else
            {
                // One entry per answer, in answer order, goes into a numberRepeatType.
                List<numberValueType> numberTemporary = new List<numberValueType>();
                foreach (var entry in answerSetMulti)
                {
                    if (double.TryParse(entry.Value, out numberTemp))
                    {
                        numberTemporary.Add(new numberValueType() { Value = numberTemp });

                    }
                    else
                    {
                        numberTemporary.Add(new numberEntryType() { name = "Nil" });
                    }
                }
                
                answerBases.Add(new numberAnswerType() { name = answerSet.Name, Item = new numberRepeatType() { Items = numberTemporary.ToArray() } });
            }
            return;
        }


        /// <summary>
        /// Uses the same parsing as Number but always produces a number list, even for a single
        /// answer.
        /// </summary>
        internal static void NumberList(List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            List<numberValueType> numberTemp = new List<numberValueType>();

            double numberTemporary;
            foreach (var entry in answerSetMulti)
            {
                if (double.TryParse(entry.Value, out numberTemporary))
                {
                    numberTemp.Add(new numberValueType() { Value = numberTemporary });

                }
                else
                {
                    numberTemp.Add(new numberEntryType() { name = "Nil" });
                }
            }
            
            answerBases.Add(new numberListAnswerType() { name = answerSet.Name, Item = new numberListValueType() { value = numberTemp.ToArray() } });
            return;
        }

        /// <summary>
        /// Null or empty text becomes a Nil entry. Any other text, including whitespace only, is
        /// kept verbatim.
        /// </summary>
        internal static void Text(bool isRepeated, List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            if (!isRepeated)
            {
                if (!String.IsNullOrEmpty(answerSet.Value))
                    answerBases.Add(new textAnswerType() { name = answerSet.Name, Item = new textValueType() { Value = answerSet.Value } });
                else
                    answerBases.Add(new textAnswerType() { name = answerSet.Name, Item = new textEntryType() { name = "Nil" } });

            }
            else
            {
                // Each answer adds exactly one entry, so the repeat keeps the answer count and
                // order.
                List<textValueType> textTemporary = new List<textValueType>();

                foreach (var entry in answerSetMulti)
                {
                    if (!String.IsNullOrEmpty(entry.Value))
                    {
                        textTemporary.Add(new textValueType() { Value = entry.Value });
                    }
                    else
                    {
                        textTemporary.Add(new textEntryType() { name = "Nil" });
                    }
                }
                answerBases.Add(new textAnswerType() { name = answerSet.Name, Item = new textRepeatType() { Items = textTemporary.ToArray() } });
            }
            return;
        }

        /// <summary>
        /// Applies the same value rules as Text, but always emits a text list of every matching
        /// answer, with no separate repeat case.
        /// </summary>
        internal static void TextList(List<answerBaseType> answerBases, 
                                      AnswerFileCreate.TempAnswerSet answerSet,
                                      IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {

            List<textValueType> textTemporary = new List<textValueType>();

            foreach (var entry in answerSetMulti)
            {
                if (!String.IsNullOrEmpty(entry.Value))
                {
                    textTemporary.Add(new textValueType() { Value = entry.Value });
                }
                else
                {
                    textTemporary.Add(new textEntryType() { name = "Nil" });
                }
            }
            answerBases.Add(new textListAnswerType() { name = answerSet.Name, Item = new textListValueType() { value = textTemporary.ToArray() } });
            return;
        }


        /// <summary>
        /// Boolean.TryParse accepts only 'true' or 'false' in any letter case, with surrounding
        /// white space allowed. Values such as 'yes' or '1' become Nil entries.
        /// </summary>
        internal static void TrueFalse(bool isRepeated, List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            Boolean trueFalse;
            if (!isRepeated)
            {
                if (Boolean.TryParse(answerSet.Value, out trueFalse))
                    answerBases.Add(new trueFalseAnswerType() { name = answerSet.Name, Item = new trueFalseValueType() { Value = trueFalse } });
                else
                    answerBases.Add(new trueFalseAnswerType() { name = answerSet.Name, Item = new trueFalseEntryType() { name = "Nil" } });
                
            }
            else
            {
                List<trueFalseValueType> trueFalseTemporary = new List<trueFalseValueType>();
                foreach (var entry in answerSetMulti)
                {
                    if (Boolean.TryParse(entry.Value, out trueFalse))
                    {
                        trueFalseTemporary.Add(new trueFalseValueType() { Value = trueFalse });

                    }
                    else
                    {
                        trueFalseTemporary.Add(new trueFalseEntryType() { name = "Nil" });
                    }
                }
                
                answerBases.Add(new trueFalseAnswerType() { name = answerSet.Name, Item = new trueFalseRepeatType() { Items = trueFalseTemporary.ToArray() } });
            }
            return;
        }

        /// <summary>
        /// Always emits a true/false list with one entry per answer, and a Nil entry wherever
        /// parsing fails.
        /// </summary>
        internal static void TrueFalseList(List<answerBaseType> answerBases, AnswerFileCreate.TempAnswerSet answerSet, IEnumerable<AnswerFileCreate.TempAnswerSet> answerSetMulti)
        {
            List<trueFalseValueType> trueFalseTemp = new List<trueFalseValueType>();
            Boolean trueFalseTemporary;
            foreach (var entry in answerSetMulti)
            {
                if (Boolean.TryParse(entry.Value, out trueFalseTemporary))
                {
                    trueFalseTemp.Add(new trueFalseValueType() { Value = trueFalseTemporary });

                }
                else
                {
                    trueFalseTemp.Add(new trueFalseEntryType() { name = "Nil" });
                }
            }
            answerBases.Add(new trueFalseListAnswerType() { name = answerSet.Name, Item = new trueFalseListValueType() { value = trueFalseTemp.ToArray() } });
            return;
        }
    }
}
