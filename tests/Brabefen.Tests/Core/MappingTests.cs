/*
 * Tests PropertyMapper, which pairs a source object's properties with a destination object's and
 * writes the pairs to XML, and an iSourceTargetSettings subclass that keeps one target per source
 * key. Each mapper test sets source and destination objects before AutoMap or FromXml, then
 * inspects MappedProperties. The XML test writes a mapper and reads it into a fresh mapper set up
 * with the same two types. ColourSettings supplies fixed key lists and builds every mapping
 * through its own GetMapping, so the settings test can see replacement by source key, change
 * events and an XML round trip.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Brabefen.Data;
using Xunit;

namespace Brabefen.Tests.Core
{
    public class MappingTests
    {
        /// <summary>
        /// Contact and Customer share only Title and Email; Phone has no match on the destination
        /// and Region none on the source, which is what the AutoMap results rest on.
        /// </summary>
        public class Contact
        {
            public string Title { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
        }

        public class Customer
        {
            public string Title { get; set; }
            public string Email { get; set; }
            public string Region { get; set; }
        }

        [Fact]
        public void PropertyMapperMapsSourcePropertiesToDestinationPropertiesByName()
        {
            PropertyMapper mapper = new PropertyMapper();
            mapper.SetSource(new Contact());
            mapper.SetDestination(new Customer());

            // Plain AutoMap keeps only name matches, so Phone and Region produce no mapping.
            mapper.AutoMap();
            Assert.Equal(new[] { "Email->Email", "Title->Title" },
                mapper.MappedProperties.Cast<PropertyMapping>().Select(m => m.SourceProperty.Name + "->" + m.DestString).OrderBy(s => s).ToArray());

            // with all columns, the unmatched source is kept without a destination
            mapper.AutoMap(true);
            PropertyMapping phone = mapper.MappedProperties.Cast<PropertyMapping>().Single(m => m.SourceProperty.Name == "Phone");
            Assert.Null(phone.DestProperty);

            // a destination still to be created is marked
            mapper.AutoMap();
            // After a plain AutoMap, AddNewProperties gives the unmatched Phone a mapping flagged
            // to create its destination, shown with a trailing '*'.
            mapper.AddNewProperties();
            phone = mapper.MappedProperties.Cast<PropertyMapping>().Single(m => m.SourceProperty.Name == "Phone");
            Assert.True(phone.CreateDestination);
            Assert.Equal("Phone*", phone.DestString);
        }

        [Fact]
        public void PropertyMapperXmlKeepsMappingsAndValueMappings()
        {
            PropertyMapper mapper = new PropertyMapper();
            mapper.SetSource(new Contact());
            mapper.SetDestination(new Customer());
            mapper.AutoMap();
            PropertyMapping email = mapper.MappedProperties.Cast<PropertyMapping>().Single(m => m.SourceProperty.Name == "Email");
            // A non-default Valid, a value mapping and a default mapping make the written XML show
            // that each is kept.
            email.Valid = false;
            email.ValueMappings = new ValueMappingList();
            email.ValueMappings.Add(new ValueMapping("a@x", "b@y"));
            email.ValueMappings.DefaultMapping = new ValueMapping("", "none@y");

            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // ToXml writes into an element the caller opens; the PropertyMapper root here is
                // the element FromXml reads back below.
                writer.WriteStartElement("PropertyMapper");
                mapper.ToXml(writer);
                writer.WriteEndElement();
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            // Valid is written as "False", the text of bool.ToString, and each Mapping names its
            // fields in Source/Field and Destination/Field.
            XmlElement mapping = (XmlElement)doc.SelectSingleNode("//Mapping[Source/Field/@Name='Email']");
            Assert.Equal("False", mapping.GetAttribute("Valid"));
            Assert.Equal("Email", ((XmlElement)mapping.SelectSingleNode("Destination/Field")).GetAttribute("Name"));
            Assert.Equal("b@y", ((XmlElement)mapping.SelectSingleNode("ValueMapping")).GetAttribute("TargetValue"));
            Assert.Equal("none@y", ((XmlElement)mapping.SelectSingleNode("DefaultMapping")).GetAttribute("TargetValue"));

            // Source and destination are set before FromXml so the field names in the XML can be
            // resolved to properties; the two name-matched mappings come back.
            PropertyMapper read = new PropertyMapper();
            read.SetSource(new Contact());
            read.SetDestination(new Customer());
            read.FromXml(doc.DocumentElement);
            Assert.Equal(2, read.MappedProperties.Count);
            PropertyMapping readEmail = read.MappedProperties.Cast<PropertyMapping>().Single(m => m.SourceProperty.Name == "Email");
            Assert.False(readEmail.Valid);
            Assert.Equal("Email", readEmail.DestProperty.Name);
        }

        private class ColourSettings : iSourceTargetSettings
        {
            public override string[] SourceData { get { return new[] { "red", "green" }; } }
            public override string[] TargetData { get { return new[] { "rot", "gruen" }; } }
            public override void InitializeMappings() { }

            protected override STMapping GetMapping(string sourceKey, string targetKey)
            {
                // Uses the source key's length as the second value and the upper-cased target as
                // tag, so a TargetTag of "GRUEN" proves the mapping came from this method.
                return new STMapping(sourceKey, sourceKey.Length, targetKey, targetKey.ToUpperInvariant());
            }
        }

        [Fact]
        public void SourceTargetSettingsKeepOneMappingPerSourceAndRoundTripTheirXml()
        {
            ColourSettings settings = new ColourSettings();
            int changes = 0;
            CollectionChangeAction last = CollectionChangeAction.Add;
            settings.MappingsChanged += (s, e) => { changes++; last = e.Action; };

            // Adding "green" a second time replaces its mapping instead of adding one: two
            // mappings, three events, and the last event is Refresh, not Add.
            settings.AddMapping("red", "rot");
            settings.AddMapping("green", "blau");
            settings.AddMapping("green", "gruen");
            Assert.Equal(2, settings.Mappings.Count);
            Assert.Equal("gruen", settings.Mappings["green"].TargetName);
            Assert.Equal("GRUEN", settings.Mappings["green"].TargetTag);
            Assert.Equal(3, changes);
            Assert.Equal(CollectionChangeAction.Refresh, last);

            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                settings.ToXml(writer);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            Assert.Equal("Mappings", doc.DocumentElement.Name);

            ColourSettings read = new ColourSettings();
            // A fresh settings object rebuilds both mappings, with their targets, from the written
            // element.
            read.FromXml(doc.DocumentElement);
            Assert.Equal(2, read.Mappings.Count);
            Assert.Equal("rot", read.Mappings["red"].TargetName);
            Assert.Equal("gruen", read.Mappings["green"].TargetName);
        }
    }
}
