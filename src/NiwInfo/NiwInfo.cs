/*
 * Describes the device types the program knows. NiwInfoDeviceID pairs a numeric device ID with a
 * library path, and NiwInfoVendor holds the display text for one model, including the device ID
 * that serves it. NiwInfoSp bundles both lists. MakeDefault fills them with a fixed catalogue in
 * which the vendor factories tie every model to one of the IDs 5, 8, 9 or 14, each of which has a
 * path entry. Paths are built from NiwInfoManager.SystemPath at the moment MakeDefault runs.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


namespace HAUtility.NiwInfo
{
    /// <summary>
    /// 해당 장비가 NIW AddDeviceAddIP()호출시 인자로 활용되는 DeviceID를 가지고 있음
    /// </summary>
    public class NiwInfoDeviceID
    {
        /// <summary>
        /// In MakeDefault each number appears once and matches the DeviceID that the vendor
        /// factories assign.
        /// </summary>
        public int DeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// NiwInfoManager.SystemPath with a library file name appended directly; this code adds no
        /// separator.
        /// </summary>
        public string SPPath
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 해당 정보는 UI에 보더줄 정보(제조사, 시리즈)
    /// </summary>
    public class NiwInfoVendor
    {
        public string Vendor
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Corresponds to the NiwInfoDeviceID with the same number in MakeDefault: 14 for ONVIF, 9
        /// for the common type, 5 for the ipcam type and 8 for the ssnp type.
        /// </summary>
        public int DeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// Set to 1 by MakeCommonType and MakeIpcamType, and to 0 by MakeSsnpType and
        /// MakeOnvifType.
        /// </summary>
        public int Update
        {
            get;
            set;
        }

        /// <summary>
        /// Plain display text that this code does not parse. The factories leave the URL field or a
        /// DDNS field empty where AddressType does not list that form.
        /// </summary>
        public string AddressType
        {
            get;
            set;
        }

        public string IP
        {
            get;
            set;
        }

        public string URL
        {
            get;
            set;
        }

        public string QuavilorDDNS
        {
            get;
            set;
        }

        public string iPOLiSDDNS
        {
            get;
            set;
        }

        /// <summary>
        /// A single generic entry with a fixed name, device ID 9 and device port 4520.
        /// </summary>
        public static NiwInfoVendor MakeCommonType()
        {
            return new NiwInfoVendor
            {
                Vendor = "Quavilor",
                Name = "Quavilor Network Camera/Encoder",
                DeviceID = 9,
                Update = 1,
                AddressType = "IP, URL, dalbeRex DDNS",
                IP = "IP, HTTP PORT(80), DEVICE PORT(4520)",
                URL = "URL, HTTP PORT(80), DEVICE PORT(4520)",
                iPOLiSDDNS = "DDNS ID, DISABLE MAC",
                QuavilorDDNS = ""
            };
        }

        /// <summary>
        /// One entry per model name, all on device ID 5 with the same port text; only Name varies.
        /// </summary>
        public static NiwInfoVendor MakeIpcamType(string name)
        {
            return new NiwInfoVendor
            {
                Vendor = "Quavilor",
                Name = name,
                DeviceID = 5,
                Update = 1,
                AddressType = "IP, URL, Quavilor DDNS",
                IP = "IP, HTTP SPIN PORT(80), DISABLE DEVICE PORT(60001)",
                URL = "URL, HTTP SPIN PORT(80), DISABLE DEVICE PORT(60001)",
                iPOLiSDDNS = "",
                QuavilorDDNS = "HTTP SPIN PORT(80), DISABLE DEVICE PORT(60001), MAC"
            };
        }

        /// <summary>
        /// Device ID 8. devicePort is written into both the IP and the URL text, so
        /// MakeSsnpType(name, 4000) gives IP = "IP, HTTP PORT(80), DEVICE PORT(4000)", while HTTP
        /// stays 80.
        /// </summary>
        public static NiwInfoVendor MakeSsnpType(string name, int devicePort)
        {
            return new NiwInfoVendor
            {
                Vendor = "Quavilor",
                Name = name,
                DeviceID = 8,
                Update = 0,
                AddressType = "IP, URL, dalbeRex DDNS",
                IP = string.Format("IP, HTTP PORT(80), DEVICE PORT({0})", devicePort),
                URL = string.Format("URL, HTTP PORT(80), DEVICE PORT({0})", devicePort),
                iPOLiSDDNS = "DDNS ID, DISABLE MAC",
                QuavilorDDNS = ""
            };
        }

        /// <summary>
        /// A single generic entry with device ID 14 that offers only the IP form.
        /// </summary>
        public static NiwInfoVendor MakeOnvifType()
        {
            return new NiwInfoVendor
            {
                Vendor = "Quavilor",
                Name = "ONVIF",
                DeviceID = 14,
                Update = 0,
                AddressType = "IP",
                IP = string.Format("IP, HTTP PORT(80), MODE(TCP)"),
                URL = "",
                iPOLiSDDNS = "",
                QuavilorDDNS = ""
            };
        }
    }

    /// <summary>
    /// Pairs the ID-to-library table with the list of models shown to the user.
    /// </summary>
    public class NiwInfoSp
    {
        public List<NiwInfoDeviceID> lstNiwInfoDeviceID
        {
            get;
            set;
        }

        public List<NiwInfoVendor> lstNiwInfoVendor
        {
            get;
            set;
        }

        /// <summary>
        /// Both lists must exist before MakeDefault's initializer runs. Its "{ ... }" form calls
        /// Add on the existing list instead of assigning a new one, and would throw on a null list.
        /// </summary>
        public NiwInfoSp()
        {
            this.lstNiwInfoDeviceID = new List<NiwInfoDeviceID>();
            this.lstNiwInfoVendor = new List<NiwInfoVendor>();
        }

        /// <summary>
        /// Builds 4 path entries and 33 model entries: ONVIF first, then the common type, then 16
        /// ipcam models and 15 ssnp models with device ports of 80 or 4000.
        /// </summary>
        public static NiwInfoSp MakeDefault()
        {
            return new NiwInfoSp
            {
                lstNiwInfoDeviceID = 
                {
                    new NiwInfoDeviceID()
                    {
                        // Each of the four IDs appears exactly once, and every ID a vendor factory
                        // sets has a matching entry here.
                        DeviceID = 5, SPPath = NiwInfoManager.SystemPath + "device_ipcam.dll"
                    },

                    new NiwInfoDeviceID()
                    {
                        DeviceID = 8, SPPath = NiwInfoManager.SystemPath + "device_ssnp.dll"
                    },

                    new NiwInfoDeviceID()
                    {
                        DeviceID = 9, SPPath = NiwInfoManager.SystemPath + "device_ipcam2.dll"
                    },
                    
                    new NiwInfoDeviceID()
                    {
                        DeviceID = 14, SPPath = NiwInfoManager.SystemPath + "device_onvif.dll"
                    }       
                },

                lstNiwInfoVendor =
                {
                    NiwInfoVendor.MakeOnvifType(),
                    NiwInfoVendor.MakeCommonType(),                  

                    NiwInfoVendor.MakeIpcamType("SNC-B2315"), 
                    NiwInfoVendor.MakeIpcamType("SNC-B2331"),
                    NiwInfoVendor.MakeIpcamType("SNC-B2335"),
                    NiwInfoVendor.MakeIpcamType("SNC-B5368"),
                    NiwInfoVendor.MakeIpcamType("SNC-B5395"),
                    NiwInfoVendor.MakeIpcamType("SNC-B5399"),
                    NiwInfoVendor.MakeIpcamType("SNC-C6225"),

                    NiwInfoVendor.MakeIpcamType("SNC-C7225"),
                    NiwInfoVendor.MakeIpcamType("SNC-C7478"),

                    NiwInfoVendor.MakeIpcamType("SNC-M300"), 
                    NiwInfoVendor.MakeIpcamType("SND-3080"),
                    NiwInfoVendor.MakeIpcamType("SND-3080C"),
                    NiwInfoVendor.MakeIpcamType("SND-3081"),
                    NiwInfoVendor.MakeIpcamType("SNB-2000"),
                    NiwInfoVendor.MakeIpcamType("SNB-3000"),
                    NiwInfoVendor.MakeIpcamType("SNV-3080"),                    

                    NiwInfoVendor.MakeSsnpType("SNC-1300", 80),
                    NiwInfoVendor.MakeSsnpType("SNC-550", 4000),
                    NiwInfoVendor.MakeSsnpType("SNC-570", 4000),
                    NiwInfoVendor.MakeSsnpType("SND-460V", 4000),
                    NiwInfoVendor.MakeSsnpType("SND-560", 4000),
                    NiwInfoVendor.MakeSsnpType("SNP-1000A", 4000),
                    NiwInfoVendor.MakeSsnpType("SNP-3300A", 4000),
                    NiwInfoVendor.MakeSsnpType("SNP-3301", 80),
                    NiwInfoVendor.MakeSsnpType("SNP-3301H", 80),
                    NiwInfoVendor.MakeSsnpType("SNP-3350", 80),
                    NiwInfoVendor.MakeSsnpType("SNP-3370", 80),
                    NiwInfoVendor.MakeSsnpType("SNP-3370TH", 80),
                    NiwInfoVendor.MakeSsnpType("SNP-3750", 80),
                    NiwInfoVendor.MakeSsnpType("SNS-100", 4000),	
                    NiwInfoVendor.MakeSsnpType("SNS-400", 4000),	
                }
            };
        }
    }
}
