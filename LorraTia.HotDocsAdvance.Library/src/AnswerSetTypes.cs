/*
 * Describes, through XmlSerializer attributes, the XML of an answer set in the 2017 answer_set
 * namespace. The root answerSet carries title and version attributes and a flat run of answer
 * elements. Each answer is a subclass of answerBaseType, named for its variable and written with
 * an xsi:type naming its class. Single-value kinds hold either one value or a repeat of values,
 * list kinds hold values groups, and the entry classes add a name attribute to a value; the
 * XmlInclude lists let the serializer move between base and derived types both ways.
 */
using System;
using System.Xml.Serialization;

// The answer-set (2017) classes that textAnswerType.cs and textListAnswerType.cs sit beside, written from
// their callers in AnswerFileCreate: one answer per variable, typed by the variable's kind.

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017", IsNullable = false)]
public class answerSet
{
    /// <summary>
    /// No wrapper element: each item becomes an &lt;answer&gt; child of the root, its concrete
    /// class given by xsi:type, e.g. xsi:type="numberAnswerType".
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("answer")]
    public answerBaseType[] Items { get; set; }

    /// <summary>
    /// Written as an attribute; a null value leaves the attribute out.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string title { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string version { get; set; }
}

/// <summary>
/// Every answer kind the Items array may hold must be listed here; an unlisted subclass makes
/// XmlSerializer throw an InvalidOperationException when it meets one.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[XmlInclude(typeof(textAnswerType)), XmlInclude(typeof(textListAnswerType)), XmlInclude(typeof(numberAnswerType)),
 XmlInclude(typeof(numberListAnswerType)), XmlInclude(typeof(dateAnswerType)), XmlInclude(typeof(dateListAnswerType)),
 XmlInclude(typeof(trueFalseAnswerType)), XmlInclude(typeof(trueFalseListAnswerType)), XmlInclude(typeof(multipleChoiceAnswerType))]
public abstract class answerBaseType
{
    /// <summary>
    /// Ties the answer to the variable it answers.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

// text
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[XmlInclude(typeof(textEntryType))]
public class textValueType
{
    /// <summary>
    /// The string is written as the element's text content, not as a child element.
    /// </summary>
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value { get; set; }
}

/// <summary>
/// Same text content plus a name attribute; the XmlInclude on textValueType lets an entry stand
/// where a value is declared, marked with xsi:type.
/// </summary>
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class textEntryType : textValueType
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class textRepeatType
{
    /// <summary>
    /// One &lt;value&gt; per repeat position; IsNullable writes a null item as &lt;value
    /// xsi:nil="true"/&gt;, so positions after an unanswered one keep their place.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public textValueType[] Items { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class textListValueType
{
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public textValueType[] value { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class textListRepeatType
{
    /// <summary>
    /// A repeated list answer: one &lt;values&gt; group per repeat position.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("values", IsNullable = true)]
    public textListValueType[] Items { get; set; }
}

// number
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class numberAnswerType : answerBaseType
{
    /// <summary>
    /// The element name is chosen from the runtime type of Item: a numberRepeatType is written as
    /// &lt;repeat&gt;, a numberValueType as &lt;value&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("repeat", typeof(numberRepeatType))]
    [System.Xml.Serialization.XmlElementAttribute("value", typeof(numberValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[XmlInclude(typeof(numberEntryType))]
public class numberValueType
{
    /// <summary>
    /// Written through XmlConvert, so the text does not depend on culture: 1234.5 is "1234.5"
    /// wherever the program runs.
    /// </summary>
    [System.Xml.Serialization.XmlTextAttribute()]
    public double Value { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class numberEntryType : numberValueType
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class numberRepeatType
{
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public numberValueType[] Items { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class numberListAnswerType : answerBaseType
{
    /// <summary>
    /// Only one element is mapped, so Item is written as a single &lt;values&gt; element holding a
    /// numberListValueType.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("values", typeof(numberListValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class numberListValueType
{
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public numberValueType[] value { get; set; }
}

// date
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class dateAnswerType : answerBaseType
{
    [System.Xml.Serialization.XmlElementAttribute("repeat", typeof(dateRepeatType))]
    [System.Xml.Serialization.XmlElementAttribute("value", typeof(dateValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[XmlInclude(typeof(dateEntryType))]
public class dateValueType
{
    /// <summary>
    /// DataType "date" makes this xs:date: only year, month and day are written, and a value read
    /// back has a time of midnight.
    /// </summary>
    [System.Xml.Serialization.XmlTextAttribute(DataType = "date")]
    public DateTime Value { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class dateEntryType : dateValueType
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class dateRepeatType
{
    /// <summary>
    /// Declared as object[], yet only dateValueType is mapped to &lt;value&gt;, unlike the typed
    /// arrays of the other repeat classes.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("value", typeof(dateValueType), IsNullable = true)]
    public object[] Items { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class dateListAnswerType : answerBaseType
{
    [System.Xml.Serialization.XmlElementAttribute("values", typeof(dateListValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class dateListValueType
{
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public dateValueType[] value { get; set; }
}

// true/false
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class trueFalseAnswerType : answerBaseType
{
    [System.Xml.Serialization.XmlElementAttribute("repeat", typeof(trueFalseRepeatType))]
    [System.Xml.Serialization.XmlElementAttribute("value", typeof(trueFalseValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[XmlInclude(typeof(trueFalseEntryType))]
public class trueFalseValueType
{
    /// <summary>
    /// Written as "true" or "false"; on reading, XmlConvert also accepts "1" and "0".
    /// </summary>
    [System.Xml.Serialization.XmlTextAttribute()]
    public bool Value { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class trueFalseEntryType : trueFalseValueType
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class trueFalseRepeatType
{
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public trueFalseValueType[] Items { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class trueFalseListAnswerType : answerBaseType
{
    [System.Xml.Serialization.XmlElementAttribute("values", typeof(trueFalseListValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class trueFalseListValueType
{
    [System.Xml.Serialization.XmlElementAttribute("value", IsNullable = true)]
    public trueFalseValueType[] value { get; set; }
}

// multiple choice
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class multipleChoiceAnswerType : answerBaseType
{
    /// <summary>
    /// Multiple choice has no repeat mapping, only a single &lt;value&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("value", typeof(multipleChoiceValueType), IsNullable = true)]
    public object Item { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class multipleChoiceValueType
{
    /// <summary>
    /// Each chosen option is a separate &lt;selection&gt; child; an empty or null array writes
    /// none.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("selection")]
    public string[] selection { get; set; }
}
