using System;
using System.Xml;
using System.Xml.Schema;
namespace LorraTia.HotDocsAdvance.Library.Repo
{
    public static class SchemaValidation
    {
        static private void Validate()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add("http://www.hotdocs.com/schemas/answer_set/2017", @"HD.xsd");
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new ValidationEventHandler(xmlSettingsValidationEventHandler);
            XmlReader reader = XmlReader.Create(@"HD.xml", settings);
            while (reader.Read()) ;
        }


        static private void xmlSettingsValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.hotdocs.com/schemas/answer_set/2017")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
public enum saveEnum
{
    /// <remarks/>
    @true,

    /// <remarks/>
    @false,

    /// <remarks/>
    nochange,
}
