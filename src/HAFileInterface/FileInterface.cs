/*
 * Exchanges request and response messages with another process through XML files in one folder.
 * The constructor picks the request and response serializers by service type. Start creates the
 * folder if needed and one FileSystemWatcher per fixed request file name. Each change event
 * deserializes the file, deletes it, and hands a RequestFileInfo to the OnFileMessage callback
 * when the request's ID differs from the last one passed on. Response writes the reply file under
 * a name derived from the request name, and Dispose releases the watchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using HAUtility.DataDefinition;

namespace HAUtility.HAFileInterface
{
    /// <summary>
    /// Pairs a watched file name with its deserialized request; the watcher keeps one instance and
    /// overwrites its fields for each new request, so a callback that holds on to it sees later
    /// requests.
    /// </summary>
    public class RequestFileInfo
    {
        public string FileName;
        public object Data;

        public RequestFileInfo(string fileName, object data) {
            FileName = fileName;
            Data = data;
        }
    }

    public class FileInterface : IDisposable
    {
        private bool _disposed = false;
        private readonly HA_SERVICE_TYPE _haType;
        private FileSystemWatcher[] _watchers;
        private List<string> _watchFiles;
        private string _messageFolderPath;
        private XmlSerializer _requestXmlSerializer;
        private XmlSerializer _responseXmlSerializer;
        /// <summary>
        /// Last request passed to OnMessage, compared by ID to drop repeats and guarded by
        /// _lockLastRequest.
        /// </summary>
        private RequestFileInfo _lastRequestFileInfo = null;
        private readonly object _lockLastRequest = new object();
        private OnFileMessage OnMessage;

        /// <summary>
        /// ERROR_0000 is written as "OK"; any other code is written as its enum name, such as
        /// "ERROR_0036".
        /// </summary>
        private string ConvertErrorcodeToString(ERROR_CODE errorCode) {
            if (errorCode == ERROR_CODE.ERROR_0000) { return "OK"; }
            return errorCode.ToString();
        }

        public void Response(string fileName, ERROR_CODE errorCode) {
            string responseFileName = ConvertToResponseFileName(fileName);
            string responseFilePath = Path.Combine(_messageFolderPath, responseFileName);
            
            // Deleting first matters because OpenOrCreate on an existing file does not truncate
            // it, so a shorter reply would keep trailing bytes of the previous one; File.Delete
            // does not throw when the file is absent.
            File.Delete(responseFilePath);
            FileStream fileStream = new FileStream(responseFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            
            object response = null;
            // The reply type follows the service type, matching the serializer chosen in the
            // constructor.
            if (_haType == HA_SERVICE_TYPE.SERVER_SERVICE)
            {
                response = new FileMessage.ResponseFromServer() { Result = ConvertErrorcodeToString(errorCode) };
            }
            else
            {
                response = new FileMessage.ResponseFromClient() { Result = ConvertErrorcodeToString(errorCode) };
            }
            
            _responseXmlSerializer.Serialize(fileStream, response);

            fileStream.Dispose();
            fileStream = null;
        }

        //HAServerExecute_HAWatch.xml -> HAServerExecute_WEBWatch.xml
        private string ConvertToResponseFileName(string requestFileName) {
            // Expects at least one '_' in the name; any part after a second '_' is dropped.
            string[] fileNameSplit = requestFileName.Split(new char[] { '_' });
            fileNameSplit[1] = fileNameSplit[1].Replace("HA", "WEB");

            return fileNameSplit[0] + "_" + fileNameSplit[1];
        }

        private void LoadWatchFileList()
        {
            _watchFiles = null;
            // The server watches two request names and the client one; watcher_Changed matches
            // these exactly against the event's Name.
            if (_haType == HA_SERVICE_TYPE.SERVER_SERVICE)
            {
                _watchFiles = new List<string>();
                _watchFiles.Add("HAServerExecute_HAWatch.xml");
                _watchFiles.Add("HAServerChgPwd_HAWatch.xml");
            }
            else {
                _watchFiles = new List<string>();
                _watchFiles.Add("HAClientExecute_HAWatch.xml");
            }
        }
        
        /// <summary>
        /// Reads the folder path once; the watch list and the watchers are built later by Start.
        /// </summary>
        public FileInterface(HA_SERVICE_TYPE haType, OnFileMessage onFileMessage)
        {
            _lastRequestFileInfo = null;

            _haType = haType;
            _messageFolderPath = HAEnvironment.FILE_INTERFACE_FOLDER_PATH;
            if (haType == HA_SERVICE_TYPE.SERVER_SERVICE) {
                _requestXmlSerializer = new XmlSerializer(typeof(FileMessage.RequestToServer));
                _responseXmlSerializer = new XmlSerializer(typeof(FileMessage.ResponseFromServer));
            }
            else {
                _requestXmlSerializer = new XmlSerializer(typeof(FileMessage.RequestToClient));
                _responseXmlSerializer = new XmlSerializer(typeof(FileMessage.ResponseFromClient));
            }

            OnMessage = onFileMessage;
        }

        public void Start() {
            if (!File.Exists(_messageFolderPath))
            {
                //폴더가 없으면 만든다.
                Directory.CreateDirectory(_messageFolderPath);
            }
            
            // The watch list and watchers are built only on the first Start; later calls re-enable
            // the same watchers.
            if (_watchFiles == null) { LoadWatchFileList(); }

            if (_watchers == null) { _watchers = new FileSystemWatcher[_watchFiles.Count]; }

            for (int i = 0; i < _watchFiles.Count; i++)
            {
                // The handler is attached only when a watcher is created, so repeated Start calls
                // add no duplicate subscriptions.
                if (_watchers[i] == null) {
                    _watchers[i] = new FileSystemWatcher(_messageFolderPath, _watchFiles[i]);
                    _watchers[i].Changed += new FileSystemEventHandler(watcher_Changed);
                }
                _watchers[i].EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Only disables events; the watchers stay allocated, so a later Start resumes them.
        /// </summary>
        public void Stop() {
            for (int i = 0; i < _watchFiles.Count; i++) {
                _watchers[i].EnableRaisingEvents = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Watchers are disposed only on the disposing path; the other references are dropped
        /// either way, and _disposed turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _watchers != null) {

                    for (int i = 0; i < _watchFiles.Count; i++) {
                        _watchers[i].Dispose();
                        _watchers[i] = null;
                    }
                    _watchFiles.Clear();
                }

                _watchers = null;
                _watchFiles = null;
                _requestXmlSerializer = null;
                _responseXmlSerializer = null;
                _disposed = true;
            }
        }

        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if ((e.FullPath != null && e.ChangeType == WatcherChangeTypes.Created) || e.ChangeType == WatcherChangeTypes.Changed)
            {
                FileStream fileStream = null;

                try
                {
                    // Only the configured names are processed. The stream is closed before
                    // File.Delete because the handle is opened without delete sharing and would
                    // block the delete.
                    if (_watchFiles.Contains(e.Name) && File.Exists(e.FullPath)) {
                        
                        fileStream = new FileStream(e.FullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                        
                        object data = _requestXmlSerializer.Deserialize(fileStream);
                        
                        fileStream.Close();
                        fileStream.Dispose();
                        fileStream = null;
                        
                        File.Delete(e.FullPath);
                        
                        // The watchers of several request files raise events on their own threads,
                        // so the last request is compared and replaced under a lock.
                        lock (_lockLastRequest)
                        {
                            //기존에 Message를 받은 적이 없으면
                            if (_lastRequestFileInfo == null) {
                                // The first request since construction is passed on without any ID
                                // comparison.
                                _lastRequestFileInfo = new RequestFileInfo(e.Name, data);
                                // OnMessage runs inside the lock, so a slow handler holds back
                                // events from the other watchers; an exception it throws lands in
                                // the general catch below and produces a failure response.
                                if (OnMessage != null) { OnMessage(_lastRequestFileInfo); }
                            }
                            //기존에 Message를 받았으면 reqID를 비교해서, 다른 Message면 전송해준다.
                            else if (_haType == HA_SERVICE_TYPE.SERVER_SERVICE)
                            {
                                // A request with the same ID as the last one passed on is dropped
                                // silently: its file is already deleted and no response is
                                // written. For example, two successive requests carrying ID 7
                                // reach OnMessage only once.
                                if (((FileMessage.RequestToServer)_lastRequestFileInfo.Data).ID != ((FileMessage.RequestToServer)data).ID)
                                {
                                    _lastRequestFileInfo.FileName = e.Name;
                                    _lastRequestFileInfo.Data = data;
                                    if (OnMessage != null) { OnMessage(_lastRequestFileInfo); }
                                }
                            }
                            else {
                                if (((FileMessage.RequestToClient)_lastRequestFileInfo.Data).ID != ((FileMessage.RequestToClient)data).ID) {
                                    _lastRequestFileInfo.FileName = e.Name;
                                    _lastRequestFileInfo.Data = data;
                                    if (OnMessage != null) { OnMessage(_lastRequestFileInfo); }
                                }
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex) when (ex.InnerException is XmlException)
                {
                    // Not yet a whole XML document: the front end is still writing, and its next
                    // write raises another Changed event. The file is left as it is.
                }
                catch (Exception)
                {
                    // Reached for files that cannot be read or cast and for exceptions from
                    // OnMessage; the file is removed and a failure reply carrying ERROR_0036 is
                    // written under the response name.
                    if (fileStream != null) {
                        fileStream.Close();
                        fileStream.Dispose();
                        fileStream = null;
                    }

                    // 처리하지 못하는 Watch 파일 삭제
                    try { File.Delete(e.FullPath); } catch(Exception) { }
                    
                    // 실패응답파일 
                    Response(e.Name, ERROR_CODE.ERROR_0036);
                }
                finally
                {
                    // Closes the stream that the XML catch leaves open when deserialization fails
                    // partway through reading.
                    if (fileStream != null) { fileStream.Close(); fileStream.Dispose(); fileStream = null; }
                }
            }
        }
    }
}
