/*
 * PluginAdapter connects a MapAgent to a peer process through two named point-to-point message
 * queues. It reads Unicode text commands from one queue, parses them into canvas-size, zoom-level
 * and GPS-map requests on the agent, and writes short status strings back on the other queue. Init
 * opens both queues, subscribes to new-message notification, reads at most one message already
 * waiting, and then creates and sets a named event. Both the read and write paths share the queue
 * fields, and any failure closes both queues, after which reads and sends do nothing. The Paused
 * flag starts true and drops incoming commands and outgoing messages, except the reset notice sent
 * on Close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace PocketEarth
{    
    /// <summary>
    /// Plugin Adapter
    /// </summary>
    public class PluginAdapter
    {
        /// <summary>
        /// Message type of map agent
        /// </summary>
        public enum MapAgentMessageType
        {
            /// <summary>
            /// These values are never sent as numbers; SendP2PMessage turns each into a text
            /// string, and Error, MapNoChange and any other value all become "error".
            /// </summary>
            Error = 0,          // error
            GpsOK,              // GPS ready
            GpsFail,            // GPS not ready
            MapNoChange,        // Map is no changed (can not get GPS position)
            AgentReset          // Map Agent is reset
        }

        #region Fields

        /// <summary>
        /// Both queues are created with the same two limits; MaxWriteTimeOut is the send wait
        /// passed to Send, 3000 for three seconds.
        /// </summary>
        private const int      MaxMessages     = 256;
        private const int      MaxMessage      = 1024;
        private const int      MaxWriteTimeOut = 3000;
                                
        private MapAgent       m_agent;
        /// <summary>
        /// Null means closed; CloseQueue clears both fields together, so a failure in either
        /// direction stops both reading and writing.
        /// </summary>
        private P2PMsgQueue    m_QueueRead;
        private P2PMsgQueue    m_QueueWrite;
        /// <summary>
        /// IntPtr.Zero when the event has not been created or was already closed, which lets
        /// CloseNamedEvent run more than once.
        /// </summary>
        private IntPtr         m_hNamedEvent; // Named Event handle

        /// <summary>
        /// Starts true, so nothing is handled or sent until Paused is set to false, apart from the
        /// AgentReset notice.
        /// </summary>
        private bool           m_paused;
        #endregion // Fields

        #region Constructor and Destructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="agent"></param>
        public PluginAdapter(MapAgent agent)
        {
            m_agent = agent;
            m_QueueRead = null;
            m_QueueWrite = null;
            m_hNamedEvent = IntPtr.Zero;
            // The canvas stays 1x1 until the peer sends a "size=" command.
            m_agent.SetCanvasSize(new Size(1,1));
            m_paused = true;
        }
        
        /// <summary>
        /// destructor
        /// </summary>
        ~PluginAdapter()
        {
            // Close may try to send the reset notice; any exception from that send is swallowed
            // inside Close.
            Close();
        }
        #endregion // Constructor and Destructor

        #region Public methods
        
        /// <summary>
        /// InitNamedEvent
        /// </summary>
        public void InitNamedEvent()
        {
            // Manual reset (true) and initially unsignaled (false); the explicit SET that follows
            // leaves it signaled until something resets it, and the name lets another process open
            // the same event.
            m_hNamedEvent = NativeNamedEvent.CreateEvent(IntPtr.Zero, true, false, "MapAgent-Location-Event");
            NativeNamedEvent.EventModify(m_hNamedEvent, NativeNamedEvent.EVENT.SET);
        }

        /// <summary>
        /// CloseNamedEvent
        /// </summary>
        public void CloseNamedEvent()
        {
            if (m_hNamedEvent != IntPtr.Zero)
            {
                NativeNamedEvent.CloseHandle(m_hNamedEvent);
                m_hNamedEvent = IntPtr.Zero;
            }
        }

        /// <summary>
        /// InitQueue
        /// </summary>
        public void InitQueue()
        {
            try
            {
                bool fFirstTimeCreate;
                // The reader uses the "fromPlugin" name and the writer "fromAgent", so the peer
                // must hold the opposite roles; fFirstTimeCreate is written by both calls but
                // never read.
                m_QueueRead  = new P2PMsgQueue(true, "Location.P2PMQ.fromPlugin", MaxMessage, MaxMessages, out fFirstTimeCreate);
                m_QueueWrite = new P2PMsgQueue(false, "Location.P2PMQ.fromAgent", MaxMessage, MaxMessages, out fFirstTimeCreate);

	            if (m_QueueRead != null)
	            {
		            // Subscribing first and then calling ReadQue directly picks up a message that
		            // was already waiting before the handler existed.
		            m_QueueRead.ReadQueueNewMsg += new EventHandler(ReadQueueNewMsgHandler);
		            ReadQue();
	            }
            }
            catch (ApplicationException )
            {
                // If either constructor throws, both queues are closed, including one that had
                // already opened.
                CloseQueue();
            }
        }

        /// <summary>
        /// CloseQueue
        /// </summary>
        private void CloseQueue()
        {
	        if (m_QueueWrite != null)
            {
                m_QueueWrite.Close();
                m_QueueWrite = null;
            }

	        if (m_QueueRead != null)
            {
                m_QueueRead.Close();
                m_QueueRead = null;
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            InitQueue();
            // The event is created even when the queues failed, so the return value reflects only
            // the queue state.
            InitNamedEvent();
            // InitQueue leaves both queues closed when either fails to open.
            bool ret = (m_QueueRead != null);
            return ret;
        }

        /// <summary>
        /// Close a connection
        /// </summary>
        public void Close()
        {
            if (m_QueueWrite != null)
            {
                try
                {
                    // AgentReset is sent with noPause set, so the peer is told even while paused;
                    // a failing send must not stop the closing steps below.
                    SendP2PMessage(MapAgentMessageType.AgentReset);
                }
                catch { }
            }
            CloseQueue();
            CloseNamedEvent();
        }
        
        /// <summary>
        /// ReadQueueNewMsgHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ReadQueueNewMsgHandler(object sender, EventArgs e)
        {
            ReadQue();
        }
        #endregion // Public methods
        #region Private methods

        /// <summary>
        /// ReadQue
        /// </summary>
        private void ReadQue()
        {
	        if (m_QueueRead == null)
                return;

            // Receive is called with a zero timeout, so this never waits and handles at most one
            // message per call.
            P2PMsgQueue.Message Msg = new P2PMsgQueue.Message();

            try
            {
                P2PMsgQueue.ReadWriteResult res = m_QueueRead.Receive(ref Msg, 0);
                switch (res)
                {
                    case P2PMsgQueue.ReadWriteResult.OK:
                        {
                            // The message has already been taken off the queue, so while paused it
                            // is discarded, not deferred.
                            if (m_paused)
                            {
                                return;
                            }
                            // The whole byte array is decoded as UTF-16, matching the
                            // Encoding.Unicode bytes written by SendP2PMessage.
                            string buf = Encoding.Unicode.GetString(Msg.MessageBytes, 0, Msg.MessageBytes.GetLength(0));
                            OnPluginMessage(buf);
                        }
                        break;


                    // Timeout (no message) and BufferFail leave the queue open; Disconnected and
                    // any other result throw and end up closing both queues.
                    case P2PMsgQueue.ReadWriteResult.Timeout:
		                break;

                    case P2PMsgQueue.ReadWriteResult.Disconnected:
                        goto default;

                    case P2PMsgQueue.ReadWriteResult.BufferFail:
                        break;

                    default:
                        throw new ApplicationException("Reading Queue Failure" + res.ToString());
                }

            }
            catch (ApplicationException)
            {
                CloseQueue();
            }
        }

        /// <summary>
        /// message handler - corresponding to the (command=response).
        /// 
        /// Command string
        ///   "size=<width>,<height>"
        ///	  "active" and "inactive" and "reset"
        ///	  "get-gps-map"
        ///	  "get-gps-map,zoomlevel=<zoomlevel>
        /// 
        /// Response string
        ///	    "gps=1"
        ///	    "gps=0"
        /// 
        /// </summary>
        /// <param name="payload">a message string from broker</param>
        private void OnPluginMessage(string payload)
        {
            // Only spaces are trimmed for the prefix tests, while the regex runs on the untrimmed
            // payload; Match searches anywhere in the string, so leading spaces still match.
            string payloadTrim = payload.Trim(' ');
            if (payloadTrim.StartsWith("size="))
            {
                // \S+ is greedy and backtracks to the last comma: "size=240,320" gives 240 and
                // 320, while "size=1,2,3" gives width "1,2", which fails TryParse.
                Regex p = new Regex( @"size=(?<width>\S+),(?<height>\S+)");
                Match m = p.Match(payload);
                // A width or height that is not a number leaves the command unanswered.
                int width, height;
                if (m.Success && int.TryParse(m.Groups["width"].Value, out width) && int.TryParse(m.Groups["height"].Value, out height))
                {
                    OnPluginSetSize(width, height);
                }
            }
            else if (payloadTrim.StartsWith("get-gps-map,zoomlevel="))
            {
                Regex p = new Regex(@"get-gps-map,zoomlevel=(?<zoomlevel>\S+)");
                Match m = p.Match(payload);
                int zoomlevel;
                if (m.Success && int.TryParse(m.Groups["zoomlevel"].Value, out zoomlevel))
                {
                    OnPluginGetGPSMap(zoomlevel);
                }
            }
            else if (payloadTrim.Equals("get-gps-map"))
            {
                OnPluginGetGPSMap();
            }
            else if (payloadTrim.StartsWith("active"))
            {
                OnPluginNotifyActive();
            }
            else if (payloadTrim.StartsWith("inactive"))
            {
                OnPluginNotifyInactive();
            }
            else if (payloadTrim.StartsWith("reset"))
            {
                OnPluginSetReset();
            }
        }
       
        private void OnPluginSetSize(int width, int height)
        {
            m_agent.SetCanvasSize(new Size(width, height));
        }

        private void OnPluginGetGPSMap(int zoomlevel)
        {
            // The zoom level is set before the map request, so GetGPSMap sees the new value.
            m_agent.MapZoomLevel = zoomlevel;
            if (!m_agent.GetGPSMap())
            {
                // Only failure gets a reply here, "gps=0"; success sends nothing from this method.
                SendP2PMessage(MapAgentMessageType.GpsFail);
            }
        }

        private void OnPluginGetGPSMap()
        {
            if (!m_agent.GetGPSMap())
            {
                SendP2PMessage(MapAgentMessageType.GpsFail);
            }
        }

        private void OnPluginNotifyActive()
        {

        }

        private void OnPluginNotifyInactive()
        {
        }

        private void OnPluginSetReset()
        {

        }

        #endregion // Private methods

        #region ISender Members

        /// <summary>
        /// Send method - notify message to the remote point.
        /// </summary>
        /// <param name="msgType">Message type</param>
        public void SendP2PMessage(MapAgentMessageType msgType)
        {
            string strMsg = null;
            // Only AgentReset sets this, so it is the sole message allowed through while paused.
            bool noPause = false; // NOTE: if noPause == true, the msg is sent with regardless of the Pause/Resume state.

            switch (msgType)
            {
                case MapAgentMessageType.GpsFail: 
                    strMsg = "gps=0";
                    break;
                case MapAgentMessageType.GpsOK: 
                    strMsg = "gps=1";
                    break;
                case MapAgentMessageType.AgentReset:
                    strMsg = "reset";
                    noPause = true;
                    break;
                // Error, MapNoChange and any unlisted value fall through to "error".
                default: 
                    strMsg = "error";
                    break;
            }

            SendP2PMessage(strMsg, noPause);
        }

        /// <summary>
        /// Send method - notify message to the remote point.
        /// </summary>
        /// <param name="strMsg">string of message</param>
        public void SendP2PMessage(string strMsg)
        {
            // Plain string messages always obey the pause state.
            SendP2PMessage(strMsg, false);
        }

        /// <summary>
        /// Send method - notify message to the remote point.
        /// </summary>
        /// <param name="strMsg">string of message</param>
        /// <param name="noPause">Flag of Regulation Wait (true means no-wait)</param>
        public void SendP2PMessage(string strMsg, bool noPause)
        {
            // P2PMessage system does not have a buffer. Discard it if sender is not in ready state.
            if (m_paused && !noPause)
                return;

            // The reader thread may close the queues and clear the field at any time; a queue
            // closed meanwhile answers Disconnected.
            P2PMsgQueue queueWrite = m_QueueWrite;
            // The field is copied to a local first, so the null check and the Send below use the
            // same queue object even if CloseQueue clears the field meanwhile.
            if (strMsg != null && queueWrite != null)
            {
                // Encoded as UTF-16, the same encoding ReadQue uses to decode.
                P2PMsgQueue.Message Msg = new P2PMsgQueue.Message(Encoding.Unicode.GetBytes(strMsg));

                // Wait 3 seconds to complete writing the message in the specified Queue.
                lock (queueWrite)
                {
                    // The lock on the queue object serializes concurrent callers sending on the
                    // same queue.
                    try
                    {
                        // Timeout and BufferFail drop the message without closing anything; any
                        // other result closes both queues.
                        P2PMsgQueue.ReadWriteResult res = queueWrite.Send(ref Msg, MaxWriteTimeOut);
                        switch (res)
                        {
                            case P2PMsgQueue.ReadWriteResult.OK: break;
                            case P2PMsgQueue.ReadWriteResult.Timeout: break;
                            case P2PMsgQueue.ReadWriteResult.BufferFail: break;
                            default: throw new ApplicationException("Writing Queue Failure");
                        }
                    }
                    catch (ApplicationException)
                    {
                        CloseQueue();
                    }
                }
            }
        }
        #endregion ISender Members

        /// <summary>
        /// Setting false enables command handling and outgoing messages; setting true again
        /// discards both from then on.
        /// </summary>
        public bool Paused
        {
            get { return m_paused; }
            set { m_paused = value; }
        }

    } // class PluginAdapter

    /// <summary>
    /// Wrapper class for Windows Named Event
    /// </summary>
    public class NativeNamedEvent
    {
        #region P/Invokes

        /// <summary>
        /// Windows CE core library entry points; EventModify takes one of the EVENT values below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        public static extern bool EventModify(IntPtr hEvent, EVENT ef);
        
        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateEvent(
            IntPtr lpEventAttributes,
            bool bManualReset,
            bool bInitialState,
            string lpName
            );

        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr OpenEvent(int dwDesiredAccess, bool bInheritHandle, string lpName);

        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);
        #endregion // P/Invoke

        /// <summary>
        /// Return codes for WaitForSingleObject, which PluginAdapter does not call.
        /// </summary>
        public const int WAIT_FAILED = -1;
        public const int WAIT_TIMEOUT = 258;

        public const int EVENT_ALL_ACCESS = 3;
        public const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// Counting from PULSE = 1 gives RESET = 2 and SET = 3.
        /// </summary>
        public enum EVENT { PULSE = 1, RESET, SET };
    }
} // namespace PocketEarth
