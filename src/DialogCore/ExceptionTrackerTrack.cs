/*
 * Defines the shape of an exception report that XmlSerializer turns into an XML document rooted at
 * ExceptionTrackerTrack. The root class holds tracker metadata, a list of exception entries,
 * process and assembly names, free key/value system properties, and hardware and operating system
 * sections, with each nested type mapping its properties to fixed element names. Every value is
 * kept as a string, so formatting of dates, memory sizes or uptime is left to whoever fills the
 * object.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ExceptionTrackerDialog.DialogCore
{
    [Serializable]
    [XmlRoot("ExceptionTrackerTrack")]
    public class ExceptionTrackerTrack
    {
        /// <summary>
        /// Only the exception and SystemPropertys lists are created here; Prozesse, Assemblies and
        /// the single-object sections stay null until a caller assigns them, and XmlSerializer
        /// writes no element for a null member.
        /// </summary>
        public ExceptionTrackerTrack()
        {
            exception       = new List<Ex>();
            SystemPropertys = new List<DataItem>();
        }

        #region Public Propertys
            [XmlElement("et")]
            public ExceptionTracker et { get; set; }               // ExceptionTrackerDaten

            /// <summary>
            /// Written as an exception element wrapping one ex element per list entry, in list
            /// order.
            /// </summary>
            [XmlArray("exception")]
            [XmlArrayItem("ex")]
            public List<Ex >                exception { get; set; }          // Exception Informationen

            /// <summary>
            /// Each process name becomes a name element inside prozesse; the Assemblies list below
            /// uses the same item name inside its own assemblies wrapper.
            /// </summary>
            [XmlArray("prozesse")]
            [XmlArrayItem("name")]
            public List<string> Prozesse { get; set; }

            [XmlArray("assemblies")]
            [XmlArrayItem("name")]
            public List<string> Assemblies { get; set; }

            /// <summary>
            /// With no XML attributes, this list is written under its property name
            /// SystemPropertys, with one DataItem element per entry, each holding property and
            /// value children.
            /// </summary>
            public List<DataItem> SystemPropertys { get; set; }
        
            [XmlElement("hardware")]
            public Hardware hardware { get; set; }                // Hardware Informationen

            [XmlElement("os")]
            public Betriebssystem OperatingSystem { get; set; }   // Betriebssystem Informationen
        #endregion

        #region Klassendefinition
            [Serializable]
            public class ExceptionTracker
            {
                /// <summary>
                /// The date and time are separate strings, so the report keeps whatever text the
                /// caller formats for each.
                /// </summary>
                [System.Xml.Serialization.XmlElement("date")]
                public string date { get; set; }

                [System.Xml.Serialization.XmlElement("time")]
                public string time { get; set; }

                [System.Xml.Serialization.XmlElement("region")]
                public string region { get; set; }

                [System.Xml.Serialization.XmlElement("etversion")]
                public string etversion { get; set; }

                [System.Xml.Serialization.XmlElement("ExceptionDescriptionByUser")]
                public string ExceptionDescriptionByUser { get; set; }
            }

            [Serializable]
            public class Ex
            {
                /// <summary>
                /// Stored under the element name ExceptionLevel rather than Level, so readers of
                /// the XML must look for that name.
                /// </summary>
                [XmlElement("ExceptionLevel")]
                public string Level { get; set; }

                [XmlElement("Type")]
                public string Type { get; set; }

                [XmlElement("Message")]
                public string Message { get; set; }

                [XmlElement("HelpLink")]
                public string HelpLink { get; set; }

                [XmlElement("Source")]
                public string Source { get; set; }

                [XmlElement("StackTrace")]
                public string StackTrace { get; set; }

                [XmlElement("TargetSite")]
                public string TargetSite { get; set; }
            }

            /// <summary>
            /// Each member is written as a lowercase child of the os element; for example, the
            /// Version property becomes version.
            /// </summary>
            [Serializable]
            public class Betriebssystem
            {
                [XmlElement("uptime")]
                public string Uptime { get; set; }               // Systemlaufzeit

                [XmlElement("name")]
                public string Name { get; set; }                 // Name 

                [XmlElement("servicepack")]
                public string ServicePack { get; set; }          // Servicepack

                [XmlElement("plattform")]
                public string Plattform { get; set; }            // Plattform 

                [XmlElement("version")]
                public string Version { get; set; }              // Versionsnummer (Build)

                [XmlElement("bootmodus")]
                public string Bootmodus { get; set; }            // normaler Start / abgesicherter Modus

                [XmlElement("currentuser")]
            public string CurrentUser { get; set; }          // aktueller Benutzer

                [XmlElement("computername")]
                public string ComputerName { get; set; }         // Computername
            }

            [Serializable]
            public class Hardware
            {
                /// <summary>
                /// Memory values are plain strings, so the unit and format are whatever text the
                /// caller puts in.
                /// </summary>
                [XmlElement("prozessor")]
                public string Prozessor { get; set; }            // Prozessor

                [XmlElement("TotalPhysicalMemory")]
                public string TotalPhysicalMemory { get; set; }  // Gesamter physikalischer Speicher

                [XmlElement("FreePhysicalMemory")]
                public string FreePhysicalMemory { get; set; }   // Freier physikalischer Speicher
            }
        #endregion
    }

    /// <summary>
    /// Holds one system property as a key/value pair; XmlSerializer writes its public fields, not
    /// properties, as property and value elements.
    /// </summary>
    public class DataItem
    {
        [XmlElement("property")]
        public string Key;
    
        [XmlElement("value")]
        public string Value;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when reading the
        /// XML back in.
        /// </summary>
        public DataItem()
        { }

        public DataItem( string key, string value )
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
