/*
 * Keeps the phonebook component's settings in an XML file and offers basic process control. Power
 * always reports the process as online, and ShutDown ends the process. PhonebookConfig holds one
 * component's settings. PhonebookConfigList keeps a list of these settings, which Read loads from
 * disk and Write saves back through a single shared XmlSerializer.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PhonebookServer.DataAPI.NamedPipesInterface
{
    internal class Power
    {
        public Power() { }

        public bool CheckOnline() { return true; }

        /// <summary>
        /// Environment.Exit ends the whole process at once, using the exit code last set on
        /// Environment.
        /// </summary>
        public void ShutDown() { Environment.Exit(Environment.ExitCode); }
    }
}

namespace PhonebookServer.Config
{
    [Serializable]
    public class PhonebookConfig
    {
        /// <summary>
        /// Default path: ComponentConfig.xml in the application's base directory.
        /// </summary>
        public static string CONFIG_FILE = AppDomain.CurrentDomain.BaseDirectory + @"ComponentConfig.xml";

        // Whether phonebook component enabled
        public bool Enable { get; set; }

        // pipe name, work with component
        public string PipeName { get; set; }

        // phonebook server ip address
        public string ServerAddress { get; set; }

        // phonebook server port
        public int Port { get; set; }

        // basic auth name
        public string AuthName { get; set; }

        // basic auth password
        public string AuthPwd { get; set; }
    }

    [Serializable]
    public class PhonebookConfigList : BindingList<PhonebookConfig>
    {
        /// <summary>
        /// Built once for the list type and shared by Read and Write.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(PhonebookConfigList));

        //Load config from .xml file
        public static PhonebookConfigList Read(string file)
        {
            PhonebookConfigList configSet;

            // A missing file is not an error, because the caller gets an empty list instead.
            if (File.Exists(file))
            {
                using (Stream input = File.OpenRead(file))
                {
                    configSet = (PhonebookConfigList)serializer.Deserialize(input);
                }
            }
            else
            {
                configSet = new PhonebookConfigList();
            }

            return configSet;
        }

        //Write config to .xml file
        public void Write(string file)
        {
            string dirName = Path.GetDirectoryName(file);

            // Creating the folder first lets File.Open succeed when the target folder doesn't
            // exist yet.
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            // FileMode.Create truncates an existing file, so the saved list replaces the old
            // contents.
            using (Stream output = File.Open(file, System.IO.FileMode.Create))
            {
                serializer.Serialize(output, this);
            }
        }
    }
}
