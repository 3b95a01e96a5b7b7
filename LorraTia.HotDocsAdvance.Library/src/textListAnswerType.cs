using System;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
public class textListAnswerType : answerBaseType
{

    private object itemField;

    [System.Xml.Serialization.XmlElementAttribute("repeat", typeof(textListRepeatType))]
    [System.Xml.Serialization.XmlElementAttribute("values", typeof(textListValueType), IsNullable = true)]
    public object Item
    {
        get
        {
            return this.itemField;
        }
        set
        {
            this.itemField = value;
        }
    }
}
