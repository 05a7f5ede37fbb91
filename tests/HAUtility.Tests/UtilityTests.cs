/*
 * Covers the smaller utilities. These are the AES helper, and the file interface that reads
 * request files from FILE_INTERFACE_FOLDER_PATH and writes response files there. Also tested are
 * the entry store, the default device and vendor lists, XML serialization of HA and configuration
 * objects, and ErrorInfo cloning. Write and ReadResponse play the web side of the file interface:
 * one drops a request file, the other waits for a response file and deserializes it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using HAUtility.Configuration;
using HAUtility.DataDefinition;
using HAUtility.DB;
using HAUtility.Encryption;
using HAUtility.HAFileInterface;
using HAUtility.HAFileInterface.FileMessage;
using HAUtility.NiwInfo;
using HAUtility.Util;
using HAUtility.WebServiceClient;
using Xunit;

namespace HAUtility.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void AESDecryptsWhatItEncryptedUnderTheSameKeyOnly()
        {
            // Encryption changes the text and decryption with the same key gives it back. A
            // different key, or text that isn't Base64, makes Decrypt return null.
            string encrypted = AES256Cipher.Encrypt("HA secret", HAEnvironment.AES256_CIPHER_KEY);
            Assert.NotEqual("HA secret", encrypted);
            Assert.Equal("HA secret", AES256Cipher.Decrypt(encrypted, HAEnvironment.AES256_CIPHER_KEY));
            Assert.Null(AES256Cipher.Decrypt(encrypted, "Another32CharacterKeyForAes256!!"));
            Assert.Null(AES256Cipher.Decrypt("not base64 !", HAEnvironment.AES256_CIPHER_KEY));
        }

        // Written as the web front end does: shared, so that the watcher may read it at once.
        private static string Write(string name, object request)
        {
            string path = Path.Combine(HAEnvironment.FILE_INTERFACE_FOLDER_PATH, name);
            // FileShare.ReadWrite lets the watcher open the file while it is still being written.
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                // A string is written as raw UTF-8 so that malformed documents can be sent;
                // anything else is XML-serialized by its runtime type.
                if (request is string)
                {
                    byte[] text = System.Text.Encoding.UTF8.GetBytes((string)request);
                    file.Write(text, 0, text.Length);
                }
                else
                {
                    new XmlSerializer(request.GetType()).Serialize(file, request);
                }
            }
            return path;
        }

        private static T ReadResponse<T>(string name)
        {
            string path = Path.Combine(HAEnvironment.FILE_INTERFACE_FOLDER_PATH, name);
            // Waits until the file exists and isn't empty, then pauses 200 ms so a partly written
            // file is finished before it is parsed.
            Assert.True(TestSupport.WaitUntil(() => File.Exists(path) && new FileInfo(path).Length > 0));
            Thread.Sleep(200);
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        [Theory]
        [InlineData(HA_SERVICE_TYPE.SERVER_SERVICE, "HAServerExecute_HAWatch.xml", "HAServerExecute_WEBWatch.xml")]
        [InlineData(HA_SERVICE_TYPE.CLIENT_SERVICE, "HAClientExecute_HAWatch.xml", "HAClientExecute_WEBWatch.xml")]
        public void FileInterfacePassesOnEachRequestOnceAndAnswersIt(HA_SERVICE_TYPE type, string requestName, string responseName)
        {
            bool server = type == HA_SERVICE_TYPE.SERVER_SERVICE;
            ConcurrentQueue<RequestFileInfo> messages = new ConcurrentQueue<RequestFileInfo>();
            // The callback copies the name and data into a new RequestFileInfo, queued for later
            // checks.
            using (FileInterface fileInterface = new FileInterface(type, info => messages.Enqueue(new RequestFileInfo(info.FileName, info.Data))))
            {
                fileInterface.Start();
                object request = server ? (object)new RequestToServer { ID = 17, RequestType = FileRequestType.ENABLE } : new RequestToClient { ID = 17, RequestType = FileRequestType.ENABLE };

                string path = Write(requestName, request);
                // A request is passed on once, and the file is deleted after reading.
                Assert.True(TestSupport.WaitUntil(() => messages.Count == 1 && !File.Exists(path)));
                RequestFileInfo info = messages.Single();
                Assert.Equal(requestName, info.FileName);
                Assert.Equal(17UL, server ? ((RequestToServer)info.Data).ID : ((RequestToClient)info.Data).ID);

                // The same request written again is also consumed and deleted. After 300 ms there
                // is still only one message, so it is not passed on twice.
                Write(requestName, request);
                Assert.True(TestSupport.WaitUntil(() => !File.Exists(path)));
                Thread.Sleep(300);
                Assert.Single(messages);

                // A request written in two parts is read once it is whole.
                object next = server ? (object)new RequestToServer { ID = 18, RequestType = FileRequestType.ENABLE } : new RequestToClient { ID = 18, RequestType = FileRequestType.ENABLE };
                MemoryStream document = new MemoryStream();
                new XmlSerializer(next.GetType()).Serialize(document, next);
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    // The first 40 bytes are flushed and the rest follow 500 ms later. The
                    // interface must yield one message with ID 18, not a parse of the partial
                    // file.
                    file.Write(document.ToArray(), 0, 40);
                    file.Flush();
                    Thread.Sleep(500);
                    file.Write(document.ToArray(), 40, (int)document.Length - 40);
                }
                Assert.True(TestSupport.WaitUntil(() => messages.Count == 2 && !File.Exists(path)));
                Assert.Equal(18UL, server ? ((RequestToServer)messages.Last().Data).ID : ((RequestToClient)messages.Last().Data).ID);

                string responsePath = Path.Combine(HAEnvironment.FILE_INTERFACE_FOLDER_PATH, responseName);
                // Removing the old response first means ReadResponse can only succeed on a new
                // one.
                File.Delete(responsePath);
                // A document that isn't a request is answered with the result ERROR_0036.
                Write(requestName, "<NotARequest/>");
                string result = server ? ReadResponse<ResponseFromServer>(responseName).Result : ReadResponse<ResponseFromClient>(responseName).Result;
                Assert.Equal("ERROR_0036", result);

                // Response writes OK for ERROR_0000 into the same response file.
                fileInterface.Response(requestName, ERROR_CODE.ERROR_0000);
                result = server ? ReadResponse<ResponseFromServer>(responseName).Result : ReadResponse<ResponseFromClient>(responseName).Result;
                Assert.Equal("OK", result);
                fileInterface.Stop();
            }
        }

        [Fact]
        public void HADBClientSetsGetsAndRemovesEntries()
        {
            HADBClient db = new HADBClient();
            // A second SetEntry on the same key and field overwrites the first value.
            db.SetEntry("client1", "state", "ACTIVE");
            db.SetEntry("client1", "state", "STANDBY");
            db.SetEntryInHash("client2", "state", "ACTIVE");
            string value;
            Assert.True(db.GetEntry("client1", "state", out value));
            Assert.Equal("STANDBY", value);
            Assert.False(db.GetEntry("client3", "state", out value));

            // RemoveEntry with a field and a value removes only fields holding that value. client2
            // loses its entry but the key remains, and client1 keeps STANDBY.
            db.RemoveEntry("state", "ACTIVE");
            Assert.False(db.GetEntry("client2", "state", out value));
            Assert.True(db.ContainsKey("client2"));
            Assert.True(db.GetEntry("client1", "state", out value));

            // Given a key alone, RemoveEntry drops the whole key; RemoveAllEntry then clears the
            // rest.
            db.RemoveEntry("client1");
            Assert.False(db.ContainsKey("client1"));
            db.RemoveAllEntry();
            Assert.False(db.ContainsKey("client2"));
        }

        [Fact]
        public void NiwInfoDefaultsPointTheDeviceDLLsAtTheProgramFolder()
        {
            NiwInfoSp info = NiwInfoSp.MakeDefault();
            // Device IDs come in this order, the last device's SPPath lies in HA_HOME_PATH, and
            // each of the 33 vendors names one of these devices.
            Assert.Equal(new[] { 5, 8, 9, 14 }, info.lstNiwInfoDeviceID.Select(d => d.DeviceID));
            Assert.Equal(Path.Combine(HAEnvironment.HA_HOME_PATH, "device_onvif.dll"), info.lstNiwInfoDeviceID.Last().SPPath);
            Assert.Equal(33, info.lstNiwInfoVendor.Count);
            Assert.All(info.lstNiwInfoVendor, vendor => Assert.Contains(info.lstNiwInfoDeviceID, d => d.DeviceID == vendor.DeviceID));
        }

        [Fact]
        public void HASerializesToXmlAndBack()
        {
            HA ha = new HA { UID = 3, Type = 772L, Name = "HAServer", OID = DefaultServerConfig.OID_SSM_EVENT, Port = 8090 };
            HA copy;
            // Serialize and Deserialize round-trip through a string.
            Assert.True(HA.Deserialize(ha.Serialize(), out copy));
            Assert.Equal("HAServer", copy.Name);
            Assert.Equal(8090L, copy.Port);

            string file = Path.Combine(HAEnvironment.HA_HOME_PATH, "HA.xml");
            Exception exception;
            // SaveToFile and LoadFromFile report failure through an out exception; both succeed
            // here.
            Assert.True(ha.SaveToFile(file, out exception));
            Assert.True(HA.LoadFromFile(file, out copy, out exception));
            Assert.Equal(DefaultServerConfig.OID_SSM_EVENT, copy.OID);

            // Truncated XML makes Deserialize return false with the exception set.
            Assert.False(HA.Deserialize("<HA><UID>x", out copy, out exception));
            Assert.NotNull(exception);

            // SerializeObject returns bytes, which are decoded as UTF-8 before being passed to
            // DeserializeObject.
            byte[] xml = XMLSerializeManager.SerializeObject(ha);
            Assert.Equal(772L, XMLSerializeManager.DeserializeObject<HA>(System.Text.Encoding.UTF8.GetString(xml)).Type);
        }

        [Fact]
        public void FileConfiguratorLoadsWhatItSaved()
        {
            string file = Path.Combine(HAEnvironment.HA_HOME_PATH, "FileConfigurator.txt");
            // Only the two fields set here are checked after loading.
            FileConfigurator.SaveConfiguration(new RecoveryConfigurations { SCHEDULER_CYCLE = 99, RECID = "rec-9" }, file);
            RecoveryConfigurations loaded = FileConfigurator.LoadConfiguration<RecoveryConfigurations>(file);
            Assert.Equal(99, loaded.SCHEDULER_CYCLE);
            Assert.Equal("rec-9", loaded.RECID);
        }

        [Fact]
        public void ErrorInfoCloneCopiesItsRedisMessage()
        {
            REDIS_MESSAGE message = new REDIS_MESSAGE { MessageType = REDIS_MESSAGE_TYPE.CLIENT_LOGOUT, PublisherAddress = "serverA" };
            // Clone copies the attached REDIS_MESSAGE into a new object with the same Id and
            // fields.
            ErrorInfo clone = (ErrorInfo)new ErrorInfo(ERROR_CODE.ERROR_0017, ErrorMessageType.REDIS_MESSAGE, message).Clone();

            REDIS_MESSAGE copied = (REDIS_MESSAGE)clone.errorMessage;
            Assert.NotSame(message, copied);
            Assert.Equal(message.Id, copied.Id);
            Assert.Equal("serverA", copied.PublisherAddress);
            Assert.Equal(ERROR_CODE.ERROR_0017, clone.errorType);
            // The message text includes the name of the message type.
            Assert.Contains("CLIENT_LOGOUT", clone.GetErrorMessage());
        }
    }
}
