/*
 * Polls a set of network interfaces on a background thread and raises OnNICStatusChange whenever
 * one of them reports a different status from the previous poll. StartNICMonitorThread launches
 * the polling loop with a delimited list of NIC keys, and StopNICMonitorThread ends it. Both run
 * under one lock and share the public isNICMonitorThreadStart flag, which the loop reads to decide
 * whether to continue. Subscribers are called on the monitor thread with only the new status, not
 * the interface key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

using log4net;
namespace HAUtility.Network
{
    public class NetworkStatusMonitor
    {
        /// <summary>
        /// NIC상태 변경을 받아서 다음 상태를 refresh하는 thread가 동작중이면 True
        /// </summary>       
        public bool isNICMonitorThreadStart = false;
        /// <summary>
        /// The add accessor removes the delegate before adding it, so a handler is subscribed at
        /// most once.
        /// </summary>
        public event OnNICStatusChangeEventHandler OnNICStatusChange
        {
            add
            {
                if (NICStatusChangedHandler != null)
                {
                    // Handler가 이미 존재한다면, 연결 해제                
                    NICStatusChangedHandler -= value;
                }

                NICStatusChangedHandler += value;
            }

            remove
            {
                if (NICStatusChangedHandler != null)
                {
                    NICStatusChangedHandler -= value;
                }
            }
        }
        private event OnNICStatusChangeEventHandler NICStatusChangedHandler;
        /// <summary>
        /// NICMonitor용 thread
        /// </summary>        
        Thread NICMonitorThread;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Serializes start and stop, so a thread is not created twice or stopped while it is being
        /// created.
        /// </summary>
        private object lockNICMonitorThread = new object();

        /// <summary>
        /// NIC Monitor Thread를 시작하려고 시도하고 결과를 bool로 반환한다.
        /// </summary>
        /// <param name="nicKeyList">delimit한 NIC Key List 스트링</param>
        /// <returns>NIC Monitor Thread 시작 성공 여부 </returns>
        public bool StartNICMonitorThread(string nicKeyList)
        {
            lock (lockNICMonitorThread)
            {
                try
                {
                    //쓰레드가 시작 안되어있을때만 Thread를 만든다.
                    if (isNICMonitorThreadStart == false)
                    {
                        // A null or empty list starts nothing, and the method returns false when
                        // no thread is running.
                        if (!string.IsNullOrEmpty(nicKeyList))
                        {
                            //NIC Monitor thread가 Null이라면 두개 만드는 경우 없도록 여기단에서 lock과 Null체크 두번하기
                            if (NICMonitorThread == null)
                            {
                                // The key list string is passed as the thread's start argument and
                                // parsed inside NICMonitor.
                                NICMonitorThread = new Thread(NICMonitor);
                                NICMonitorThread.Start(nicKeyList);
                                isNICMonitorThreadStart = true;
                            }
                        }
                    }
                    else
                    {
                        log.Debug("[NetworkStatusMonitor] StartNICMonitorThread : Thread is Started");
                    }
                }
                catch (Exception e)
                {
                    isNICMonitorThreadStart = false;
                    log.Error(String.Format("[NetworkStatusMonitor] StartNICMonitorThread : Thread is Start Exception - {0}, {1}", e.Message, e.StackTrace));
                }
                return isNICMonitorThreadStart;
            }
        }

        /// <summary>
        /// NIC Monitor Thread를 종료하려고 시도한다.
        /// </summary>
        /// <returns>NIC Monitor Thread 종료 성공 여부 </returns>
        public bool StopNICMonitorThread()
        {
            lock (lockNICMonitorThread)
            {

                // Clearing the flag first lets the loop exit at its next check. Each pass sleeps
                // 500 ms, so the 1000 ms Join usually covers one pass, and Abort is used only if
                // the thread has not ended by then.
                isNICMonitorThreadStart = false;
                if (NICMonitorThread != null)
                {
                    try
                    {
                        if (!NICMonitorThread.Join(1000))
                        {
                            NICMonitorThread.Abort();

                        }
                        // Cleared so that a later StartNICMonitorThread can create a new thread.
                        NICMonitorThread = null;

                    }
                    catch (Exception e)
                    {
                        log.Error(String.Format("[NetworkStatusMonitor] StopNICMonitorThread : Exception - {0}, {1}", e.Message, e.StackTrace));
                    }
                }
                // Returns the flag that was just cleared.
                return isNICMonitorThreadStart;
            }
        }

        /// <summary>
        /// NIC Key List 스트링안에 NIC중 하나라도 상태가 변경시에 StatusChanged event을 raise하는 Method
        /// </summary>
        /// <param name="objNICKeyList">구분자로 구분된 NIC key 스트링</param>
        private void NICMonitor(object objNICKeyList)
        {
            string sNICKeyList = (string)objNICKeyList; 
            log.Debug(string.Format("[NetworkStatusMonitor] NICMonitor : NICKeyList - {0}", sNICKeyList));
            // Repeated keys appear only once in the dictionaries because of the ContainsKey
            // checks.
            string[] arrNICKey = NetworkConfigurator.GetParsingArray(sNICKeyList);
            
            Dictionary<string, NetworkConfigurator.NIC_STATUS> currNICStatusList = new Dictionary<string, NetworkConfigurator.NIC_STATUS>();
            Dictionary<string, NetworkConfigurator.NIC_STATUS> backupNICStatusList = new Dictionary<string, NetworkConfigurator.NIC_STATUS>();
            Dictionary<string, NetworkConfigurator.NIC_STATUS> tempNICStatusList = new Dictionary<string, NetworkConfigurator.NIC_STATUS>();

            #region Precondition : Initialize backupNICStatusList
            // The first poll becomes the baseline in both curr and backup, so no event fires for
            // the initial state.
            foreach (string key in arrNICKey)
            {
                if (!tempNICStatusList.ContainsKey(key))
                {
                    tempNICStatusList.Add(key, NetworkConfigurator.GetNICStatusFromOneNIC(key));
                }
            }
            foreach (KeyValuePair<string, NetworkConfigurator.NIC_STATUS> pair in tempNICStatusList)
            {
                if (!currNICStatusList.ContainsKey(pair.Key))
                {
                    currNICStatusList.Add(pair.Key, pair.Value);
                    backupNICStatusList.Add(pair.Key, pair.Value);
                }
            }

            #endregion
            
            while (isNICMonitorThreadStart)
            {
                try
                {
                    #region Refresh current NIC properties 

                    tempNICStatusList.Clear();
                    foreach (string key in arrNICKey)
                    {
                        if (!tempNICStatusList.ContainsKey(key))
                        {
                            tempNICStatusList.Add(key, NetworkConfigurator.GetNICStatusFromOneNIC(key));
                        }
                    }
                    currNICStatusList.Clear();
                    foreach (KeyValuePair<string, NetworkConfigurator.NIC_STATUS> pair in tempNICStatusList)
                    {
                        if (!currNICStatusList.ContainsKey(pair.Key))
                        {
                            currNICStatusList.Add(pair.Key, pair.Value);
                        }
                    }
                    #endregion

                    // Both dictionaries hold the same keys, so the nested loop compares each NIC
                    // with its own previous status; if two NICs change in one pass, the handler is
                    // called twice.
                    foreach (KeyValuePair<string, NetworkConfigurator.NIC_STATUS> currPair in currNICStatusList)
                    {
                        foreach (KeyValuePair<string, NetworkConfigurator.NIC_STATUS> backupPair in backupNICStatusList)
                        {
                            

                            if (currPair.Key == backupPair.Key && currPair.Value != backupPair.Value)
                            {
                                OnNICStatusChangeEventHandler handler = NICStatusChangedHandler;
                                if (handler != null)
                                {
                                    log.Debug(string.Format("[NetworkStatusMonitor] NICMonitor : Network Status Changed({0}) - {1} -> {2}", currPair.Key, backupPair.Value, currPair.Value));
                                    handler(currPair.Value);
                                }
                            }
                        }
                    }


                    #region Refresh backup NIC properties
                    // The current poll becomes the baseline for the next pass, so each change is
                    // reported once. If an exception skips this step, the next pass compares
                    // against the older baseline, and the sleep is skipped as well.
                    backupNICStatusList.Clear();
                    foreach (KeyValuePair<string, NetworkConfigurator.NIC_STATUS> pair in currNICStatusList)
                    {
                        if (!backupNICStatusList.ContainsKey(pair.Key))
                        {
                            backupNICStatusList.Add(pair.Key, pair.Value);
                        }
                    }
                    #endregion
                    Thread.Sleep(500);
                }
                catch (Exception exception)
                {
                    // Errors are logged and the loop keeps running until the flag is cleared.
                    log.Error(String.Format("[NetworkStatusMonitor] NICMonitor : Exception - {0}, {1}", exception.Message,exception.StackTrace) );
                }
            }



        }
    }
}
