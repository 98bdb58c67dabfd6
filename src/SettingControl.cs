/*
 * Holds the application's settings in a SettingStructure that is read from and written to an XML
 * file beside the executable with XmlSerializer, and exposes each field through a pass-through
 * property. Construction reads the file at once. When the file opens, mobilSpecial then overrides
 * several fields with fixed values, so those values win over whatever the file holds. writeXML
 * saves the current xmlSettings back, replacing the file. BatteryXMLStructure2 is a separate
 * record of one battery reading, and xmlobj starts as an empty one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using CodeBetter.Json;
using System.Reflection;
using System.Windows.Forms;
using System.Net;



using RemoteBatteryWatcherWM.Properties;

namespace RemoteBatteryWatcherWM
{
    class SettingControl
    {
        public BatteryXMLStructure2 xmlobj;
        public SettingStructure xmlSettings;

        /// <summary>
        /// Both objects are created before getSettingStructure, so a failed read still leaves
        /// xmlSettings at its defaults: false, zero and null.
        /// </summary>
        public SettingControl()
        {
            xmlobj = new BatteryXMLStructure2();
            xmlSettings = new SettingStructure();
            getSettingStructure();
        }

        //---------書き込み
        public bool writeXML()
        {
            log.Debug("writeXML: start");
            XmlSerializer serializer;
            Common common;
            FileStream writer;
            if (SETTING_FILE_NAME != null)
            {
                serializer = new XmlSerializer(typeof(SettingStructure));
                try
                {
                    common = new Common();
                    // FileMode.Create replaces any existing file, so afterwards the file holds
                    // only the current xmlSettings.
                    writer = new FileStream(common.GetAssemblyDirectory() + "\\" + SETTING_FILE_NAME, FileMode.Create);
                    log.Info("Writing XML file to " + writer.Name);
                    serializer.Serialize(writer, xmlSettings); //ファイルストリームに出力
                    writer.Close();
                    return true;
                }
                catch
                {
                    // Any failure, from opening the file to serializing, is reported only as
                    // false, with nothing logged.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        //---------読み込み
        public bool readXML()
        {
            log.Debug("readXML: start");
            FileStream reader;
            XmlSerializer serializer;
            Common common;
            // Unlike writeXML, an empty name is refused here as well as null.
            if (SETTING_FILE_NAME != null && 0 < SETTING_FILE_NAME.Length)
            {
                serializer = new XmlSerializer(typeof(SettingStructure));
                try
                {
                    common = new Common();
                    log.Info("Reading XML file from " + SETTING_FILE_NAME);
                    reader = new FileStream(common.GetAssemblyDirectory() + "\\" + SETTING_FILE_NAME, FileMode.Open);
                    // A malformed file is logged by the inner catch and xmlSettings keeps its
                    // previous object. The method still closes the stream, applies mobilSpecial
                    // and returns true; only a failure to open, or an exception after that, gives
                    // false.
                    try
                    {
                        xmlSettings = (SettingStructure)serializer.Deserialize(reader);
                    }
                    catch (Exception exc) { log.Error(string.Format("Exception : {0}", exc.Message)); }
                    reader.Close();
                    // This runs only after the file was opened, so when the file is missing the
                    // fixed values are not applied and the defaults stay.
                    mobilSpecial();
                    return true;
                }
                catch (Exception exc) { log.Error(string.Format("Exception : {0}", exc.Message)); return false; }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Overrides the loaded settings with fixed values: threshold 20, Google server mode and
        /// Google sharing on, file server mode, file sharing and startup registration off.
        /// </summary>
        private void mobilSpecial()
        {
            xmlSettings.LOW_THRESHOLD = 20;
            xmlSettings.SERVER_MODE_FILE = false;
            xmlSettings.SHARE_FILE = false;
            xmlSettings.SHARE_GOOGLE = true;
            xmlSettings.STARTUP_REGIST = false;
            
            // The watching list becomes just this device. DEVICE_NAME, or the host name when none
            // is set, is wrapped in a one-element list, and Converter serializes it into the
            // string stored in WATCHING_LIST.
            List<string> list = new List<String>();
            list.Add(DEVICE_NAME);
            xmlSettings.WATCHING_LIST = Converter.Serialize(list);

            xmlSettings.SERVER_MODE_GOOGLE = true;
        }

        //SERVER/CLIENTモード
        /// <summary>
        ///  SERVER_MODE_GOOGLE
        /// </summary>
        public bool SERVER_MODE_GOOGLE
        {
            get
            {
                return xmlSettings.SERVER_MODE_GOOGLE;
            }
            set
            {
                xmlSettings.SERVER_MODE_GOOGLE = value;
            }
        }

        /// <summary>
        /// SERVER_MODE_FILE
        /// </summary>
        public bool SERVER_MODE_FILE
        {
            get { return xmlSettings.SERVER_MODE_FILE; }
            set
            {
                xmlSettings.SERVER_MODE_FILE = value;
            }
        }

        /// <summary>
        /// DEVICE_NAME
        /// </summary>
        public string DEVICE_NAME
        {
            get
            {
                // Only null falls back to the host name, and that name is not stored back into
                // xmlSettings; an empty string is returned as it is.
                string name = xmlSettings.DEVICE_NAME;
                if (name == null)
                {
                    // Assume we are running on a desktop PC.
                    // Use hostname instead.
                    return System.Net.Dns.GetHostName();
                }
                return name;
            }
            set
            {
                xmlSettings.DEVICE_NAME = value;
            }
        }

        /// <summary>
        /// ローカルパソコンの名前を取得する
        /// </summary>
        /// <returns>ローカルパソコンの名前</returns>
        private static string getLocalComputerName()
        {
            string computerName = null;
            // The property is found by name through reflection, so this returns null when
            // SystemInformation has no public ComputerName property. GetValue is called with a
            // null target because the property is static.
            Type sysInfo = typeof(SystemInformation);
            System.Reflection.PropertyInfo[] sysInfoProperties = sysInfo.GetProperties();

            foreach (System.Reflection.PropertyInfo property in sysInfoProperties)
            {
                if (property.Name == "ComputerName")
                {
                    computerName = property.GetValue(null, null).ToString();
                    break;
                }
            }
            return computerName;



        }



        /// <summary>
        /// インターバル
        /// </summary>
        public int INTERVAL
        {
            get { return xmlSettings.INTERVAL; }
            set
            {
                xmlSettings.INTERVAL = value;
            }
        }

        /// <summary>
        /// STARTUP_REGIST
        /// </summary>
        public bool STARTUP_REGIST
        {
            get
            {
                return xmlSettings.STARTUP_REGIST;
            }
            set
            {
                xmlSettings.STARTUP_REGIST = value;
            }
        }

        /// <summary>
        /// SHARE_GOOGLE共有
        /// </summary>
        public bool SHARE_GOOGLE
        {
            get { return xmlSettings.SHARE_GOOGLE; }
            set
            {
                xmlSettings.SHARE_GOOGLE = value;
            }
        }

        /// <summary>
        /// SHARE_FILE共有
        /// </summary>
        public bool SHARE_FILE
        {
            get { return xmlSettings.SHARE_FILE; }
            set
            {
                xmlSettings.SHARE_FILE = value;
            }
        }

        /// <summary>
        /// LOW_THRESHOLD
        /// </summary>
        public int LOW_THRESHOLD
        {
            get { return xmlSettings.LOW_THRESHOLD; }
            set
            {
                xmlSettings.LOW_THRESHOLD = value;
            }
        }

        /// <summary>
        /// SETTING_FILE_NAME
        /// </summary>
        public string SETTING_FILE_NAME
        {
            // The name comes from the resource table, so it cannot be changed at run time. readXML
            // and writeXML both build the path as the assembly directory, a separator and this
            // name.
            get { return Resources.SETTING_FILE_NAME; }
        }

        /// <summary>
        /// TOKEN_SAVE_FILE_NAME
        /// </summary>
        public string TOKEN_SAVE_FILE_NAME
        {
            get { return Resources.TOKEN_SAVE_FILE_NAME; }
        }


        /// <summary>
        /// 監視デバイス名リスト
        /// 取り扱いはJSON。
        /// </summary>
        public string WATCHING_LIST
        {
            get
            {
                return xmlSettings.WATCHING_LIST;
            }
            set
            {
                xmlSettings.WATCHING_LIST = value;
            }
        }

        public bool isServerMode()
        {
            // True when either server mode flag is set; with mobilSpecial applied,
            // SERVER_MODE_GOOGLE is true, so this returns true.
            return (SERVER_MODE_GOOGLE || SERVER_MODE_FILE);
        }


        public void getSettingStructure()
        {
            readXML();
            // This is logged whether or not readXML succeeded, so a failed read shows the default
            // 0 for both values.
            log.Info(string.Format("SettingControl: Interval={0}, LowThreshold={1}.", INTERVAL, LOW_THRESHOLD));
        }
    }

    public class BatteryXMLStructure2
    {
        public BatteryXMLStructure2()
        {
        }
        public string devicename;
        /// <summary>
        /// A new reading starts as connected until another value is assigned.
        /// </summary>
        public string connectStatus = Defines.BatteryManager.CONNECTED;
        public System.DateTime datetime;
        public int batteryPlugged;
        public int batteryLevel;
        public int interval;
        public BatteryXMLStructure2 Clone()
        {
            // MemberwiseClone makes a shallow copy. Every field is a value type or an immutable
            // string, so the copy shares no state that can change.
            return (BatteryXMLStructure2)this.MemberwiseClone();
        }

    }
    /// <summary>
    /// XmlSerializer reads and writes these public fields by name, and it needs the public
    /// parameterless constructor to create the object when deserializing.
    /// </summary>
    public class SettingStructure
    {
        public SettingStructure()
        {
        }
        public bool SERVER_MODE_GOOGLE;
        public bool SERVER_MODE_FILE;
        public string DEVICE_NAME;
        public int INTERVAL;
        public bool STARTUP_REGIST;
        public bool SHARE_GOOGLE;
        public bool SHARE_FILE;
        public int LOW_THRESHOLD;
        public string WATCHING_LIST;
    }
}
