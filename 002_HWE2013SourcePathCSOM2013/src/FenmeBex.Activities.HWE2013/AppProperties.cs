/*
 * Holds the product settings (license data, a version string and an application URL) and keeps
 * them as one XML string in a web application's property bag under the key Globals.ClientId.
 * Restore reads and deserializes that string. If the key is absent, it returns a default instance.
 * Update serializes the current instance and writes it back. Both run inside
 * SPSecurity.RunWithElevatedPrivileges, so a Restore after an Update on the same web application
 * returns the saved values.
 */
using System.Xml.Serialization;
using System;
using Microsoft.SharePoint.Administration;
using System.IO;
using FenmeBex.Activities.HWE2013.Licensing;
using Microsoft.SharePoint;
using System.Xml;
using System.Text;

namespace FenmeBex.Activities.HWE2013
{
    [Serializable]
    public class AppProperties
    {
        [XmlElement]
        public LicenseInfo LicenseInfo { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string AppPath { get; set; }

        public AppProperties()
        {
            // These defaults are what Restore returns when the web application has no stored
            // entry.
            LicenseInfo = new LicenseInfo();
            Version = "0.0.0.0";
        }

        public static AppProperties Restore()
        {
            return Restore(SPContext.Current.Site.WebApplication);
        }

        public static AppProperties Restore(SPWebApplication webApplication)
        {
            AppProperties settings = new AppProperties();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPWebApplication a = webApplication;

                if (a.Properties.ContainsKey(Globals.ClientId))
                {
                    string properties = a.Properties[Globals.ClientId].ToString();
                    XmlSerializer serializer = new XmlSerializer(typeof(AppProperties));
                    using (StringReader reader = new StringReader(properties))
                    {
                        XmlReader xmlReader = XmlReader.Create(reader);
                        // This replaces the default instance. Because the delegate captures
                        // settings, the assignment made inside the elevated block is what the
                        // method returns.
                        settings = serializer.Deserialize(xmlReader) as AppProperties;
                    }
                }
            });

            return settings;
        }

        public void Update(SPWebApplication webApplication)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPWebApplication a = webApplication;

                XmlSerializer serializer = new XmlSerializer(typeof(AppProperties));
                StringBuilder builder = new StringBuilder();

                using (XmlWriter writer = XmlWriter.Create(builder))
                {
                    serializer.Serialize(writer, this);
                }

                // Hashtable.Add throws on an existing key, so an existing entry is overwritten
                // through the indexer instead.
                if (!a.Properties.ContainsKey(Globals.ClientId))
                {
                    a.Properties.Add(Globals.ClientId, builder.ToString());
                }
                else
                {
                    a.Properties[Globals.ClientId] = builder.ToString();
                }

                // Persists the property bag change. Without this call the new value stays only in
                // memory.
                a.Update();
            });
        }
    }
}
