using System;

using System.Threading;			//Eventhandling

using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;

using TwinCAT.Scope2.ScopeClient;

using TwinCAT.Scope2.Communications.Client;


namespace TwinCAT.Scope2.ScopeClient
{
    public interface IClientChannel
    {
        string Name { get; set; }
        object Tag { get; set; }

        IChannelFrame ReadFrame(TwinCAT.Ads.AdsBinaryReader reader, long channelSamples);
    }

    /// <summary>
    /// Per-channel sample store that the data thread fills and the display thread reads by time
    /// range.
    /// </summary>
    internal interface IDisplayBuffer
    {
        long BufferStartTime { get; }
        long BufferEndTime { get; }
        ClientChannel Channel { get; set; }

        void AddDisplayFrame(IChannelFrame frame);
        DisplayFrameEventArgs.ChannelFrame NewDisplayFrame(long FST, long FET);
        void TrimDisplayBuffer(long begin, long end);
        void ClearDisplayBuffer();
        object PickData(long pickPosition);
    }


    public delegate void IncrementProgess(float progressIncrement);

    /// <summary>
    /// A empty frame should never exist, because server only allows to send
    /// complete packages, but cleint still returns empty frame maybe by
    /// uninitialsize or from server error (mark the line of code)
    /// </summary>
    public interface IChannelFrame
    {
        ClientChannel Channel
        {
            get;
        }

        long[] Times
        {
            get;
        }

        object[] Values
        {
            get;
        }
    }

    /// <summary>
    /// A frame holds the time tags and typed values of one read; both arrays have the same length
    /// and index.
    /// </summary>
    public class ChannelFrame<T> : IChannelFrame
    {
        private ClientChannel channel;
        private long[] times;
        private T[] tsValues;
        private object[] values;

        public ChannelFrame(ClientChannel Channel, long[] timeTags, T[] values)
        {
            this.channel = Channel;

            this.times = timeTags;
            this.tsValues = values;
        }

        public ClientChannel Channel { get { return this.channel; } }

        /// <summary>
        /// The Channel timetag of the samples in the buffer (Exclusive overflowed sample)
        /// Time tag are in ScopeServers timeing resolution, Not normalized to milliseconds
        /// </summary>
        public long[] Times
        {
            get { return this.times; }
        }

        /// <summary>
        /// Scaled channel values, sample per sample with the same order as TimeTags
        /// The acutal Scaling is defined by the ICommnicationProfile which is used
        /// And typical are ADS Analog Channel type.
        /// </summary>
        public object[] Values
        {
            get
            {
                // The object array is built on first access and then cached, so later changes to
                // TValues do not show up in Values.
                if (values == null)
                {
                    values = new object[tsValues.Length];

                    // Each value of T is boxed into the object array as it is copied.
                    Array.Copy(tsValues, values, values.Length);
                }
                return values;

            }
        }

        public T[] TValues { get { return tsValues; } }
    }



/// <summary>
    /// Most top level of error code for the basic APIs of user communication
    /// </summary>
    public enum ScopeClientErrorCode
    {
        /// <summary>	No ERRORS  																	*/
        NoError = 0,
        /// <summary>  Indicates that the client was unable to locate ScopeServer.exe					*/
        ScopeServerNotFound = 1,
        /// <summary>  The transition of a channel from connected to disconnected or inverse			*/
        ClientStateInvalid = 2,
        /// <summary>   Invalid Parameter																*/
        ClientInvalidParameter = 3,
        /// <summary>Invalid operation due to the state of the server					*/
        ServerStateInvalid = 4,
        /// <summary>  The reponse from the Server could not identified								*/
        ServerWrongResponse = 5,
        /// <summary> The user interface called the ADD/REMOVE operation when it is not allowed		*/
        ChannelInvalidOperation = 6,
        /// <summary>  Invalid ADS parameter  introduced by the user										*/
        ChannelInvalidParameter = 7,
        /// <summary>  The sample of the channel is invalid												*/
        ChannelInvalidSampleTime = 8,
        /// <summary>  Channel type is array which is not supported										*/
        ArrayTypeIsNotSupported = 9,
        /// <summary>   The datatype is not support														*/
        ChannelInvalidDatatype= 10,
        /// <summary>  The time difference between ScopeClient and Scope server exceed the permitted time */
        ServerTimeDiverge = 11,
        /// <summary> Connect May Failed																*/
        TimeOutOnServerStatus = 12,
        /// <summary>  Notification result invalid														*/
        UnkownNotification = 13,
        /// <summary> The Channel is not connected (Not be able to call the ADD operation)				*/
        ChannelNotConnected = 14,
        ChannelNotFound = 15,
        ChannelNotReachable = 16,
        /// <summary>  Invoked null parameter															*/
        ArgumentNull = 17,
        /// <summary>  The width for display is to small												 */
        DisplayWidthToSmall = 18,
        /// <summary>  The width for display is to big													 */
        DisplayWidthToBig = 19,
        /// <summary>	The resoluation for display is to small												 */
        ResolutionToSmall = 20,
        /// <summary>	The resoluation for display is to big													     */
        ResolutionToBig = 21,
        /// <summary>  Invalid time parames requested	 												 */
        TimeValueOutOffRange= 22,
        /// <summary>  Invalid sample per frame setting												 */
        SamplesPerFrameOutOfRange = 23,
        /// <summary>The communication link is interrupted/Scope server does not work as expected		 */
        DisconnectOnOperation = 24,
        /// <summary>	Returns when the communication link is expected to be conneted 				     */
        TargetNotConnected=25,
        
        GroupDisplayStopt = 26,

        TimeoutOnReceive = 27,

        ChannelStillConnected = 28,

        DataTypeNotSupported = 29,

        NoElementConnected = 30,

        DataPathInvalid = 31,

        DataPathEmpty = 32,

        SendGroupLiveMode = 33,

        LocalScopeServerNotFound = 34,

        ServerWorkfolderNotFound = 35,
        ServerWorkfolderToSmall = 36,
        ServerOutOffMemory = 37,

        SymbolnameNotFound = 38,

        TimeOut = 39,

        SystemStateInvalid = 40,

        SaveDataError = 41,

        ServerResponseError = 42,
        SubRecordMaximumReached = 43,
        OrderedDataError = 44,
        ConnectServerFailed = 45,
        AddChannelFailed = 46,
        SetRecordModeFailed = 47,
        StartRecordFailed = 48,
        StopRecordFailed = 49,
        SetTriggerStopTimeFailed = 50,
        ServerInvalidProductLevel = 51,
        unknownProject = 52
    }

    /// <summary>
    /// Enreachable from user APIs
    /// </summary>
    public enum ScopeClientStates
    {
        INVALID = 0,
        CONFIG = 1,
        CONNECTED = 2,
        RUNNING = 3,
        RECORD = 4,
        REPLY = 5,
        AUTOSTOP = 6,
        ROUTERSTOP = 7,        
        SERVERROUTERSTOP = 8,
        SERVERRESET = 9,
        SERVERTRIGGERSTOP = 10,
        OVERLOADSTOP = 11,
        UNEXPECTEDSTOP = 12,
        NOCONNECTION = INVALID,
        INIT = CONFIG,
        ALIVE = CONNECTED,
        DISPLAY = RECORD
    }
}
