/*
 * Converts an XML settings file into the JSON layout that JsonFileSettingsManager reads. Each
 * Settings/Category element with a schema-instance type attribute becomes one JSON object, keyed
 * by that attribute's value, with one property per child element. Values are typed by trying bool,
 * then int, then falling back to string. It returns false without writing when the XML file is
 * absent or any step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace VelnoRa.Common.Settings
{
    public static class OldSettingsConverter
    {
        public static bool TryConvert(string xmlSettingsFilePath, string jsonSettingsFilePath, ILogger log)
        {
            if (!File.Exists(xmlSettingsFilePath))
                return false;
            try
            {
                var xDocument = XDocument.Load(xmlSettingsFilePath);

                var settingsComponents = xDocument.XPathSelectElements("Settings/Category");
                var jsonComponents = new Dictionary<string, JObject>();
                // The type attribute is read from the XML Schema instance namespace, so a category
                // whose type attribute has no namespace is skipped.
                var xNamespace = (XNamespace)"http://www.w3.org/2001/XMLSchema-instance";
                foreach (var settingsComponent in settingsComponents)
                {
                    var typeAttribute = settingsComponent.Attribute(xNamespace + "type");
                    if (typeAttribute == null)
                        continue;
                    var jsonComponent = new JObject();
                    foreach (var xmlSetting in settingsComponent.Elements())
                    {
                        var propertyName = GetSettingsPropertyName(xmlSetting.Name.LocalName);
                        var stringValue = xmlSetting.Value;
                        bool boolValue;
                        // Example: "true" becomes a JSON boolean, "42" a number and "abc" a
                        // string. One named property is excluded from integer parsing and always
                        // stays a string.
                        if (bool.TryParse(stringValue, out boolValue))
                            jsonComponent[propertyName] = boolValue;
                        else
                        {
                            int intValue;
                            if (propertyName != "EaglesoftDatabasePort" && int.TryParse(stringValue, out intValue))
                                jsonComponent[propertyName] = intValue;
                            else
                                jsonComponent[propertyName] = stringValue;
                        }
                    }
                    // Categories without child elements are dropped. Two categories with the same
                    // type value make Dictionary.Add throw, which fails the whole conversion.
                    if (jsonComponent.HasValues)
                        jsonComponents.Add(typeAttribute.Value, jsonComponent);
                }

                var serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
                var json = JsonConvert.SerializeObject(jsonComponents, serializerSettings);
                File.WriteAllText(jsonSettingsFilePath, json);
                return true;
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.Error(ex, "Failed to convert old settings file.");
                return false;
            }
        }

        private static string GetSettingsPropertyName(string xmlElementName)
        {
            // Only this one element is renamed; every other element name becomes a property name
            // unchanged.
            return xmlElementName == "PrinterName" ? "ImporterOptions" : xmlElementName;
        }
    }
}
