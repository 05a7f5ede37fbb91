/*
 * Publishes Redis messages through a RedisPublisher and tracks non-reply messages until a matching
 * reply arrives. Publish stores each tracked message by Id in publishMessagesWithTimeoutDB with
 * its own one-shot timer. PublishMessageClearOne removes the entry when the reply comes back, and
 * PublishTimeoutTimerFunc removes it and reports ERROR_0017 when the timer fires first. A periodic
 * manage timer republishes entries flagged as timed out and drops those retried more than five
 * times. Respond turns a received message into a reply with swapped addresses, heartbeats bypass
 * all tracking, and Start must run before publishing because it creates the table, the publisher
 * and the manage timer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using log4net;

using HAUtility;
using HAUtility.DataDefinition;

namespace HAUtility.Redis
{
    public class RedisPublishManager
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared 5000 ms value, used as the manage timer's due time and period and as the default
        /// per-message timeout.
        /// </summary>
        private static readonly int publish_timeout_ms = RedisMessageInfo.DEFAULT_TIMEOUT;
        private ErrorCallback errorCallback;

        private Object lockPublishMessage = new Object();
        /// <summary>
        /// Pending messages keyed by REDIS_MESSAGE.Id; created by Start, set to null by Stop, and
        /// read or changed under lockPublishMessage in the publish, clear, timer and Stop paths.
        /// </summary>
        private Dictionary<string, RedisMessageInfo> publishMessagesWithTimeoutDB;
        private Timer MessageManageTimer;
        public RedisPublisher redisPublisher;
        private string publisherAddress;
        private string publishChannel;
        private string redisAddress;
        private int redisPort;

        //Modules Status
        private Timer CheckModulesStatusTimer;
        /// <summary>
        /// Counts CheckModulesStatus polls that found the publisher in a different state; it is
        /// compared for equality with the maximum, so the timeout error is raised once.
        /// </summary>
        private int timeoutCount;
        private readonly object lockStatus = new object();
        /// <summary>
        /// Backing field; read and write it through Status or GetStatus so that lockStatus is
        /// taken.
        /// </summary>
        private ModuleStatus _status { get; set; }
        /// <summary>
        /// Every read and write goes through lockStatus, so timer threads and callers see one
        /// consistent value; GetStatus exposes the same value read-only.
        /// </summary>
        private ModuleStatus Status
        {
            get
            {
                lock (lockStatus)
                {
                    return _status;
                }
            }
            set
            {
                lock (lockStatus)
                {
                    _status = value;
                }
            }
        }

        public ModuleStatus GetStatus
        {
            get
            {
                lock (lockStatus)
                {
                    return _status;
                }
            }
        }

        /// <summary>
        /// Only stores settings and marks the manager Stopped; nothing connects until Start.
        /// </summary>
        public RedisPublishManager(string publisherAddress, string publishChannel, ErrorCallback errorCallback)
        {
            this.publisherAddress = publisherAddress;
            this.publishChannel = publishChannel;
            this.errorCallback = errorCallback;
            Status = ModuleStatus.Stopped;
        }

        /// <summary>
        /// Calls made while Starting or Started are ignored. From Stopped or Error it builds a
        /// fresh table, publisher and manage timer, and a failure at any step leaves Status at
        /// Error and reports ERROR_0003.
        /// </summary>
        public void Start(string redisAddress, int redisPort)
        {
            try
            {
                if (Status == ModuleStatus.Starting || Status == ModuleStatus.Started) {
                    log.Debug("[RedisPublishManager] Start : Already Started"); return;
                }

                Status = ModuleStatus.Starting;

                publishMessagesWithTimeoutDB = new Dictionary<string, RedisMessageInfo>();
                this.redisAddress = redisAddress;
                this.redisPort = redisPort;

                redisPublisher = new RedisPublisher(this.redisAddress, this.redisPort, errorCallback);
                redisPublisher.Start();
                // The manage timer first fires after 5000 ms and then every 5000 ms.
                MessageManageTimer = new Timer(PublishManageTimerFunc, null, publish_timeout_ms, publish_timeout_ms);

                UpdateFinalStatus(ModuleStatus.Started);
            }
            catch (Exception e)
            {
                Status = ModuleStatus.Error;
                log.Error(string.Format("[RedisPublishManager] Start : Exception - {0}", e.Message));
                if (this.errorCallback != null) {
                    this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0003, ErrorMessageType.STRING, e.Message));
                }
            }
        }

        /// <summary>
        /// Stopping from Error still goes on, and stops redisPublisher when Start had created it.
        /// </summary>
        public void Stop()
        {
            if (Status == ModuleStatus.Stopped || Status == ModuleStatus.Stopping) {
                log.Debug("[RedisPublishManager] Stop : Already Stopped or Stopping"); return;
            }

            Status = ModuleStatus.Stopping;

            // Each pending timer is disposed before the table is dropped, so no timeout callback
            // fires afterward against a cleared entry. The table is taken under lockPublishMessage,
            // like every other use of it.
            lock (lockPublishMessage) {
                if (publishMessagesWithTimeoutDB != null && publishMessagesWithTimeoutDB.Count > 0) {
                    foreach (KeyValuePair<string, RedisMessageInfo> kvp in publishMessagesWithTimeoutDB) {
                        if (kvp.Value.timeoutTimer != null) { kvp.Value.timeoutTimer.Dispose(); kvp.Value.timeoutTimer = null; }
                    }
                    publishMessagesWithTimeoutDB.Clear();
                }

                publishMessagesWithTimeoutDB = null;
            }

            // The timer is halted with Change before Dispose so that no further tick is scheduled.
            if (this.MessageManageTimer != null) {
                this.MessageManageTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (this.MessageManageTimer != null) { MessageManageTimer.Dispose(); MessageManageTimer = null; }
            }

            // The publisher is stopped but kept, so redisPublisher stays non-null after Stop.
            if (this.redisPublisher != null) { this.redisPublisher.Stop(); }

            UpdateFinalStatus(ModuleStatus.Stopped);
        }

        private void UpdateFinalStatus(ModuleStatus status) {
            Status = status;
        }

        /// <summary>
        /// Compares the wanted state, passed as the timer state object, against this manager and
        /// the publisher. When they agree the state is adopted and the timer is released. Otherwise
        /// each poll counts, and on reaching HAEnvironment.MODULE_CHANGE_STATUS_TIMEOUT_MAX_COUNT
        /// it logs, reports ERROR_0004 for a Started target or ERROR_0005 for any other, and halts
        /// the timer.
        /// </summary>
        private void CheckModulesStatus(object status)
        {
            try
            {
                ModuleStatus status2Check = (ModuleStatus)status;
                if (Status == status2Check) { return; }

                // A wanted Stopped with no publisher is taken as already reached.
                if (status2Check == ModuleStatus.Stopped && this.redisPublisher == null) {
                    Status = ModuleStatus.Stopped;
                    if (CheckModulesStatusTimer != null) {
                        CheckModulesStatusTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        CheckModulesStatusTimer.Dispose();
                        CheckModulesStatusTimer = null;
                    }
                    return;
                }

                if (status2Check == this.redisPublisher.GetStatus) {
                    Status = status2Check;
                    log.Debug(string.Format("[RedisPublishManager] CheckModulesStatus : Modules Status Changed - {0}", status2Check));
                    if (CheckModulesStatusTimer != null) {
                        CheckModulesStatusTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        CheckModulesStatusTimer.Dispose();
                        CheckModulesStatusTimer = null;
                    }
                }
                else
                {
                    timeoutCount++;
                    if (timeoutCount == HAEnvironment.MODULE_CHANGE_STATUS_TIMEOUT_MAX_COUNT)
                    {
                        string strState = "Modules Status - "
                            + "redisPublisher(" + this.redisPublisher.GetStatus + ")";
                        log.Debug("[RedisPublishManager] CheckModulesStatus : Modules Status Changed Timeout");
                        log.Debug(string.Format("[RedisPublishManager] CheckModulesStatus : {0}", strState));
                        if (status2Check == ModuleStatus.Started) {
                            this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0004, ErrorMessageType.STRING, strState));
                        }
                        else
                        {
                            this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0005, ErrorMessageType.STRING, strState));
                        }
                        // Halted but not disposed here, unlike the success path.
                        CheckModulesStatusTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("[RedisPublishManager] CheckModulesStatus : Exception - {0}", e.Message));
            }
        }

        #region Publish
        private void OnPublishError(string errorMessage)
        {
            log.Error(string.Format("[RedisPublishManager] : OnPublishError : {0}", errorMessage));

            if (this.errorCallback != null) {
                this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0019, ErrorMessageType.STRING, errorMessage));
            }
        }

        #region Timer Functions
        /// <summary>
        /// Runs on the message's own timer thread with that RedisMessageInfo as state. The Id is
        /// looked up again under the lock because a reply or Stop may have removed the entry since
        /// the timer fired. A found entry is flagged, its timer disposed and the entry removed
        /// before ERROR_0017 carries the message to errorCallback.
        /// </summary>
        private void PublishTimeoutTimerFunc(Object obj)
        {
            RedisMessageInfo redisMessageInfo = (RedisMessageInfo)obj;
            RedisMessageInfo temp;

            lock (lockPublishMessage)
            {
                try
                {
                    if (publishMessagesWithTimeoutDB != null && publishMessagesWithTimeoutDB.Count > 0)
                    {
                        if (publishMessagesWithTimeoutDB.TryGetValue(redisMessageInfo.redis_message.Id, out temp))
                        {
                            log.Debug(string.Format("[RedisPublishManager] PublishTimeout : RedisMessage Timeout -> {0} / {1}", temp.redis_message.Id, temp.redis_message.MessageType));

                            temp.isTimeout = true;
                            temp.TimeoutTimerStop();

                            publishMessagesWithTimeoutDB.Remove(redisMessageInfo.redis_message.Id);
                        }
                        // temp is only set when TryGetValue found the Id. An entry that a reply
                        // already cleared has not timed out, so nothing is reported.
                        if (temp != null && this.errorCallback != null)
                        {
                            this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0017, ErrorMessageType.REDIS_MESSAGE, temp.redis_message));
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(string.Format("[RedisPublishManager] PublishTimeout : Exception - {0}", e.Message));
                    if (this.errorCallback != null) {
                        this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0003, ErrorMessageType.STRING, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Each tick walks every pending entry. An entry with retryCount above 5 is stopped,
        /// reported as ERROR_0018 and marked for removal, and one flagged isTimeout is republished.
        /// Removal waits until after the loop because a Dictionary cannot change while it is
        /// enumerated; only one Id is kept per tick, so with two over the limit the last one
        /// visited is removed now and the other stays until a later tick.
        /// </summary>
        private void PublishManageTimerFunc(Object obj)
        {
            lock (lockPublishMessage)
            {
                try
                {
                    //published redisMessage가 있고
                    if (publishMessagesWithTimeoutDB.Count > 0)
                    {
                        string removeMessageId = null;
                        foreach (KeyValuePair<string, RedisMessageInfo> kvp in publishMessagesWithTimeoutDB) {
                            //5회를 초과하여 retry를 한 경우
                            if (kvp.Value.retryCount > 5) {
                                log.Error(string.Format("[RedisPublishManager] PublishManager : Message Publish Failed - {0}", kvp.Value.redis_message.MessageType));
                                kvp.Value.TimeoutTimerStop();
                                if (kvp.Value.timeoutTimer != null) { kvp.Value.timeoutTimer.Dispose(); kvp.Value.timeoutTimer = null; }

                                removeMessageId = kvp.Key;

                                if (this.errorCallback != null) {
                                    this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0018, ErrorMessageType.REDIS_MESSAGE, kvp.Value.redis_message));
                                }
                            }
                            //timeout이 되었을 경우에만 다시 publish를 retry함
                            else if (kvp.Value.isTimeout) {
                                // RetryPublish clears isTimeout and rearms the timer, so an entry
                                // is retried at most once per timeout.
                                log.Debug(string.Format("[RedisPublishManager] PublishManager : Message Timeout, Retry PublishMessage() - {0}/ retry - {1}", kvp.Value.redis_message.MessageType, kvp.Value.retryCount));
                                kvp.Value.RetryPublish();
                            }
                        }

                        if (removeMessageId != null) {
                            publishMessagesWithTimeoutDB.Remove(removeMessageId);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Debug(string.Format("[RedisPublishManager] PublishManager : Exception - {0}", e.Message));
                }
            }
        }
        #endregion

        /// <summary>
        /// Per-message tracking record holding what RetryPublish needs to send again, plus the
        /// one-shot timeout timer and the retry count.
        /// </summary>
        private sealed class RedisMessageInfo
        {
            public string publisherAddress { get; set; }
            public string redis_channel { get; set; }
            public REDIS_MESSAGE redis_message { get; set; }
            public RedisPublisher redisPublisher { get; set; }
            public Timer timeoutTimer { get; set; }
            public bool isTimeout { get; set; }
            public int timeout_ms { get; set; }
            public int retryCount { get; set; }
            private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            /// <summary>
            /// Floor for per-message timeouts, and the manage timer interval.
            /// </summary>
            public static readonly int DEFAULT_TIMEOUT = 5000;
            
            public RedisMessageInfo() {
                this.redis_channel = null;
                this.redis_message = null;
                this.redisPublisher = null;
                this.timeoutTimer = null;
                this.timeout_ms = RedisMessageInfo.DEFAULT_TIMEOUT;
                this.isTimeout = false;
                this.retryCount = 0;
            }

            /// <summary>
            /// A successful send clears the timeout flag, counts one retry and rearms the timer; if
            /// Publish throws, the flag and the count are left unchanged.
            /// </summary>
            public void RetryPublish()
            {
                try
                {
                    log.Debug(string.Format("[RedisMessageInfo] RetryPublish : Publish -> {0} / {1}", redis_channel, redis_message.MessageType));
                    redisPublisher.Publish(redis_channel, redis_message);
                    this.isTimeout = false;
                    this.retryCount++;
                    TimeoutTimerStart();
                }
                catch (Exception e)
                {
                    log.Error(string.Format("[RedisMessageInfo] RetryPublish : Exception - {0}", e.Message));
                }
            }

            /// <summary>
            /// Arms the one-shot timer with timeout_ms but never below DEFAULT_TIMEOUT, so 2000
            /// becomes 5000 and 8000 stays 8000. With no timer, as after TimeoutTimerStop, it does
            /// nothing.
            /// </summary>
            public void TimeoutTimerStart()
            {
                if (this.timeoutTimer != null) {
                    try {
                        if (this.timeout_ms >= RedisMessageInfo.DEFAULT_TIMEOUT) { this.timeoutTimer.Change(timeout_ms, Timeout.Infinite); }
                        else { this.timeoutTimer.Change(RedisMessageInfo.DEFAULT_TIMEOUT, Timeout.Infinite); }
                    }
                    catch (Exception e) {
                        log.Error(string.Format("[RedisMessageInfo] TimeoutTimerStart : Exception - {0}", e.Message));
                    }
                }
            }

            /// <summary>
            /// Disposes the timer and nulls it, so later TimeoutTimerStart calls do nothing and the
            /// entry cannot be rearmed.
            /// </summary>
            public void TimeoutTimerStop()
            {
                if (this.timeoutTimer != null) {
                    try {
                        this.timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.timeoutTimer.Dispose(); this.timeoutTimer = null;
                    }
                    catch (Exception e) {
                        log.Error(string.Format("[RedisMessageInfo] TimeoutTimerStop : Exception - {0}", e.Message));
                    }
                }
            }
        }

        //Publish to Channel Only, RedisMessage don't use Timeout
        public bool PublishOnly(string redis_channel, REDIS_MESSAGE redis_message)
        {
            log.Debug(string.Format("[RedisPublishManager] PublishOnly : Publish -> {0} / {1}", redis_channel, redis_message.MessageType));

            // Goes straight to redisPublisher without recording the message, so it needs Start to
            // have created the publisher.
            return this.redisPublisher.PublishOnly(redis_channel, redis_message);
        }

        //publish redis message
        //if isReply is true, don't make timeout
        public bool Publish(string redis_channel, REDIS_MESSAGE redis_message, Boolean isReply)
        {
            return this.Publish(redis_channel, redis_message, RedisMessageInfo.DEFAULT_TIMEOUT, isReply);
        }

        //publish redis message
        public bool Publish(string redis_channel, REDIS_MESSAGE redis_message, int timeout_ms, Boolean isReply)
        {
            // Heartbeats go straight to the publisher and are never tracked, which matches
            // PublishMessageClearOne and Respond ignoring them.
            if (IsHeartbeat(redis_message))
            {
                return this.redisPublisher.Publish(redis_channel, redis_message);
            }

            //true면 성공
            bool retval = false;

            if (!isReply)
            {
                // The timer is created unarmed (Infinite) and is started only after the entry is
                // registered.
                RedisMessageInfo redisMessageInfo = new RedisMessageInfo();
                redisMessageInfo.redis_channel = redis_channel;
                redisMessageInfo.redis_message = redis_message;
                redisMessageInfo.redisPublisher = this.redisPublisher;
                redisMessageInfo.publisherAddress = this.publisherAddress;
                redisMessageInfo.timeout_ms = timeout_ms;
                redisMessageInfo.timeoutTimer = new System.Threading.Timer(PublishTimeoutTimerFunc, redisMessageInfo, Timeout.Infinite, Timeout.Infinite);

                lock (lockPublishMessage)
                {
                    try
                    {
                        // A duplicate Id keeps the first entry and its timer. The new info's timer is
                        // disposed, so TimeoutTimerStart below does not arm it.
                        if (!this.publishMessagesWithTimeoutDB.ContainsKey(redis_message.Id))
                        {
                            this.publishMessagesWithTimeoutDB.Add(redis_message.Id, redisMessageInfo);
                        }
                        else
                        {
                            redisMessageInfo.TimeoutTimerStop();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(string.Format("[RedisPublishManager] Publish : Exception - {0}", e.Message));
                    }
                }

                // Armed before the send, so a reply arriving at once finds a live timer to stop.
                // The result is the publisher's return value, and the entry stays tracked even
                // when that value is false.
                redisMessageInfo.TimeoutTimerStart();
                log.Debug(string.Format("[RedisPublishManager] Publish : Publish -> {0} / {1}", redis_channel, redis_message.MessageType));
                retval = this.redisPublisher.Publish(redis_channel, redis_message);
            }
            else
            {
                //reply message일 경우는, 원 요청메시지의 ConsumerAddress 로 다시 보낸다.
                string temp = redis_message.PublisherAddress;
                // Example: a request from A to B (PublisherAddress A, ConsumerAddress B) goes back
                // with PublisherAddress B and ConsumerAddress A; the received message object
                // itself is changed.
                redis_message.PublisherAddress = redis_message.ConsumerAddress;
                redis_message.ConsumerAddress = temp;
                retval = this.redisPublisher.Publish(redis_channel, redis_message);
            }

            return retval;
        }

        //처리가 완료된 Message(tag)를 map에서 제거함
        public void PublishMessageClearOne(REDIS_MESSAGE received_redis_message)
        {
            if (IsHeartbeat(received_redis_message))
            {
                return;
            }

            RedisMessageInfo tryMessageInfo;

            lock (lockPublishMessage)
            {
                try
                {
                    // Clears only when the reply's ConsumerAddress equals the publisherAddress
                    // recorded at Publish. After Respond's swap this holds for replies to messages
                    // sent from here; a matching Id from another sender leaves the entry and its
                    // timer running.
                    if (publishMessagesWithTimeoutDB.TryGetValue(received_redis_message.Id, out tryMessageInfo))
                    {
                        if(tryMessageInfo.publisherAddress == received_redis_message.ConsumerAddress) {
                            log.Debug(string.Format("[RedisMessageHandler] MessagePublishClearOne : Publish Message Success -> {0} / {1}", received_redis_message.Id, received_redis_message.MessageType));
                            tryMessageInfo.TimeoutTimerStop();
                            // TimeoutTimerStop has already disposed and nulled the timer unless it
                            // threw, and in that case the timer is disposed here.
                            if (tryMessageInfo.timeoutTimer != null) { tryMessageInfo.timeoutTimer.Dispose(); }
                            tryMessageInfo.timeoutTimer = null;

                            publishMessagesWithTimeoutDB.Remove(received_redis_message.Id);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(string.Format("[RedisMessageHandler] MessagePublishClearOne : Exception - {0}", e.Message));
                    if (this.errorCallback != null) {
                        this.errorCallback(new ErrorInfo(ERROR_CODE.ERROR_0003, ErrorMessageType.STRING, e.Message));
                    }
                }
            }
        }
        #endregion

        #region Respond
        //signal response
        public Boolean Respond(REDIS_MESSAGE received_redis_message)
        {
            if (IsHeartbeat(received_redis_message))
            {
                return false;
            }

            // Only a SIGNAL response is answered here: it becomes OK and is sent back as a reply
            // on publishChannel, while any other type returns false without sending.
            if (received_redis_message.MessageResponse.ResponseType == RESPONSE_TYPE.SIGNAL)
            {
                received_redis_message.MessageResponse.ResponseType = RESPONSE_TYPE.OK;
                log.Debug(string.Format("[RedisPublishManager] Respond : MessageType({0}) RESPONSE_TYPE({1})"
                    , received_redis_message.MessageType, received_redis_message.MessageResponse.ResponseType));

                Publish(this.publishChannel, received_redis_message, true);

                return true;
            }

            return false;
        }

        //MessageResonse 정의된 RESPONSE_TYPE, ResponseMessage 타입대로 Reply Message Respond
        public Boolean Respond(REDIS_MESSAGE received_redis_message, MESSAGE_RESPONSE messageResponse)
        {
            if (IsHeartbeat(received_redis_message))
            {
                return false;
            }

            // The received message is modified and reused as the reply. APPROVAL expects a Boolean
            // and ERROR an ErrorInfo in ResponseMessage, because the logging casts them and a
            // different type throws before anything is sent.
            received_redis_message.MessageResponse.ResponseType = messageResponse.ResponseType;
            received_redis_message.MessageResponse.ResponseMessage = messageResponse.ResponseMessage;

            switch (messageResponse.ResponseType) {
                case RESPONSE_TYPE.APPROVAL:
                    log.Debug(string.Format("[RedisPublishManager] Respond : MessageType({0}) RESPONSE_TYPE({1}), Approval({2})"
                        , received_redis_message.MessageType, received_redis_message.MessageResponse.ResponseType, (Boolean)received_redis_message.MessageResponse.ResponseMessage));
                    break;
                case RESPONSE_TYPE.ERROR:
                    log.Debug(string.Format("[RedisPublishManager] Respond : MessageType({0}) RESPONSE_TYPE({1}), ERROR_CODE({2})"
                        , received_redis_message.MessageType, received_redis_message.MessageResponse.ResponseType, ((ErrorInfo)received_redis_message.MessageResponse.ResponseMessage).errorType));
                    break;
                case RESPONSE_TYPE.NO:
                case RESPONSE_TYPE.WAIT:
                case RESPONSE_TYPE.OK:
                    log.Debug(string.Format("[RedisPublishManager] Respond : MessageType({0}) RESPONSE_TYPE({1})"
                        , received_redis_message.MessageType, received_redis_message.MessageResponse.ResponseType));
                    break;
            }

            // Returns true once Publish has been called, whatever Publish returned.
            Publish(this.publishChannel, received_redis_message, true);

            return true;
        }
        #endregion

        /// <summary>
        /// Exactly these three heartbeat types bypass tracking and replies.
        /// </summary>
        private bool IsHeartbeat(REDIS_MESSAGE message)
        {
            if (message.MessageType == REDIS_MESSAGE_TYPE.HEARTBEAT_ACTIVE
                || message.MessageType == REDIS_MESSAGE_TYPE.HEARTBEAT_FAKEACTIVE
                || message.MessageType == REDIS_MESSAGE_TYPE.HEARTBEAT_STANDBY)
            {
                return true;
            }

            return false;
        }

        #region Dispose
        /// <summary>
        /// Stops first, which disposes the pending entries' timers and the manage timer.
        /// </summary>
        public void Dispose()
        {
            Stop();
            if (this.publishMessagesWithTimeoutDB != null)
            {
                this.publishMessagesWithTimeoutDB.Clear();
                this.publishMessagesWithTimeoutDB = null;
            }

            // CheckModulesStatusTimer is not touched by Stop, so it is released here.
            if (CheckModulesStatusTimer != null)
            {
                CheckModulesStatusTimer.Dispose();
                CheckModulesStatusTimer = null;
            }
        }
        #endregion
    }
}
