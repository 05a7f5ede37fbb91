/*
 * Converts objects to XML bytes, and XML text back to objects, with XmlSerializer for type T.
 * Neither method throws: a failure gives null from SerializeObject and default(T) from
 * DeserializeObject, so a caller cannot tell a failed call from a real null or default value.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace HAUtility.WebServiceClient
{
    public class XMLSerializeManager
    {
        #region Serialize 관련 메서드
        static String UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        static Byte[] StringToUTF8ByteArray(String xml)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(xml);
            return byteArray;
        }

        public static byte[] SerializeObject<T>(T obj)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(T));

                xs.Serialize(ms, obj);

                byte[] bytes = new byte[ms.Length];
                // Serialize leaves the position at the end of the stream; without rewinding, Read
                // would copy nothing and the array would stay all zeros.
                ms.Position = 0;
                ms.Read(bytes, 0, (int)ms.Length);

                return bytes;

            }
            catch
            {
                return null;
            }
        }
        public static T DeserializeObject<T>(string xml)
        {
            try
            {
                using (MemoryStream memStm = new MemoryStream())
                {
                    // The text is encoded as UTF-8 bytes, and the stream is rewound to 0 so
                    // Deserialize reads from the first byte.
                    byte[] data = StringToUTF8ByteArray(xml);
                    memStm.Write(data, 0, data.Length);
                    memStm.Position = 0;

                    XmlTextWriter xtw = new XmlTextWriter(memStm, Encoding.UTF8);
                    using (xtw)
                    {
                        if (memStm != null)
                        {
                            XmlSerializer xs = new XmlSerializer(typeof(T));
                            var retValue = xs.Deserialize(memStm); // 객체 대입

                            if (retValue != null)
                                return (T)retValue;
                            else
                                return default(T);
                        }
                        else
                            return default(T);
                    }
                }
            }
            catch
            {
                // Malformed XML, XML for another root type and a null string all end here. For a
                // value type the result is its zero value, for example 0 from
                // DeserializeObject<int>.
                return default(T);
            }
        }
        #endregion
    }
}
