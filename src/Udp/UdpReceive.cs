/*
 * Receives framed UDP datagrams, reassembles multi-fragment transport messages and passes the
 * decoded result to ReceivedEvent. DecodeHeader and DecodeContent override hooks of NetworkUDP,
 * and DecodeContent only queues the buffer. A separate MonitorMsg task drains that queue: Decode
 * validates each clock-type packet and files it in _cache by identifier and fragment index, then
 * CheckCacheData concatenates the oldest groups and decodes them. _cache is used only by the
 * MonitorMsg task, while the queue is shared with the receive side. Init must be called to start
 * both loops, and Dispose wakes the monitor and drops the callback.
 */
using Lib.Log;
using Lib.Network.Tcp;
using Lib.NetworkEngine;
using Lib.NetworkEngine.Udp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Backend.Network.ProtocolSdk;


namespace Lib.Network.Udp
{
    public class UdpReceive : NetworkUDP
    {
         
        /// <summary>
        /// Filled by DecodeContent and drained by MonitorMsg; set to null when MonitorMsg exits.
        /// </summary>
        protected ConcurrentQueue<BufferData> _msgQueue;
        /// <summary>
        /// Signalled by Dispose; MonitorMsg waits on it for at most 1 ms when the queue is empty,
        /// so it also acts as a short poll.
        /// </summary>
        protected readonly AutoResetEvent _msgARE;
        /// <summary>
        /// Fragments keyed by message identifier. SortedDictionary enumerates keys in ascending
        /// order, so CheckCacheData treats smaller identifiers as older; each array slot holds the
        /// fragment for that index and stays null until it arrives.
        /// </summary>
        private readonly SortedDictionary<ulong, BufferData[]> _cache;

        public UdpReceive(string ipAddress, int refreshRate, int port, string logName, int bufferSize = 100, int cycleSize = 100) : base(port, cycleSize)
        {
            _msgQueue = new ConcurrentQueue<BufferData>();
            _msgARE = new AutoResetEvent(false);
            _cache = new SortedDictionary<ulong, BufferData[]>();
            SendRate = refreshRate;
            BufferSize = bufferSize;
            IpAddress = ipAddress;
            LogType = string.IsNullOrEmpty(logName) ? $"UdpReceive_{IpAddress}_{Port}.log" : logName;
        }

        public string IpAddress { get; set; }
        /// <summary>
        /// Number of newest identifier groups CheckCacheData holds back; 0 until UpdateControlValue
        /// sets it.
        /// </summary>
        protected int MaxDelay { get; set; }
        protected int SendRate { get; set; }
        public ReceivedDelegate ReceivedEvent { get; set; }
        protected Backend.Network.ProtocolSdk.ResultEventTypeEnum CommandEventTypeEnum { get; set; }

        protected int BufferSize { get; set; }
        /// <summary>
        /// 接收线程 消息线程
        /// </summary>
        public void Init()
        {
            // RecvThread comes from the base class; LongRunning asks for a dedicated thread for
            // each endless loop instead of occupying pool threads.
            Task.Factory.StartNew(RecvThread, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(MonitorMsg, TaskCreationOptions.LongRunning);
            Logger.Info(LogType, $"Init finished, Receive and Send IP: {IPAddress.Any}, port: {Port}");
        }
        /// <summary>
        /// 解包头
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        protected override int DecodeHeader(BufferData data)
        {
            // The first 4 bytes must equal the header marker and the next 4 give the body length
            // L. The body follows the 8 header bytes and its last 4 bytes are the footer, so
            // RealLength excludes them: with L = 100 the footer starts at byte 104.
            if (BitConverter.ToUInt32(data.Buffer, 0) == 0x49344449u)
            {
                var infoDataBufferLength = BitConverter.ToInt32(data.Buffer, 4);

                // Lengths above BufferSize are rejected by throwing rather than clamped.
                if (infoDataBufferLength > BufferSize)
                {
                    infoDataBufferLength = 0;
                    throw new Exception($"infoDataBufferLength is too big. can received size: {BufferSize}, real size: {infoDataBufferLength}, on {data.RemoteIp})");
                }
                data.ShouldLength = infoDataBufferLength;
                data.RealLength = infoDataBufferLength - 4;
                data.Offset = 8;
                return infoDataBufferLength;
            }

            throw new Exception("Bad Header Received on " + data.RemoteIp + ")");
        }
        /// <summary>
        /// 进入消息队列
        /// </summary>
        /// <param name="data"></param>
        protected override void DecodeContent(BufferData data)
        {
            // Null-conditional because MonitorMsg sets the queue to null on shutdown, after which
            // arriving packets are discarded.
            _msgQueue?.Enqueue(data);
        }

        public void UpdateControlValue(int delay, int refreshRate)
        {
            SendRate = refreshRate;
            MaxDelay = delay;
        }

        /// <summary>
        /// 消息主循环
        /// </summary>
        private void MonitorMsg()
        {
            // Scratch buffer for reassembly, reused for every group so no array is allocated per
            // message.
            var wholeData = new byte[BufferSize * 100]; // 接收数据包的最大容量  
            // Reused list of identifiers to remove, passed in so CheckCacheData does not allocate
            // on each call.
            List<ulong> headerKeys = new List<ulong>();

            while (!_disposedValue)
            {
                try
                {
                    if (_msgQueue.TryDequeue(out var data))
                    {
                        //通过TryDequeue方法出队元素：每次出队时，我们都需要检查出队操作是否成功，并根据返回的布尔值来确定是否继续处理队列中的元素。这种方式允许我们优雅地处理队列为空的情况，并且可以灵活地控制出队操作的流程。
                        Decode(data);
                        // The cache is checked after each dequeued packet, not on a timer, so
                        // held-back groups are released only as further packets arrive.
                        CheckCacheData(wholeData, headerKeys);
                    }
                    else
                    {
                        _msgARE.WaitOne(1);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(LogType, "Decode error", ex);
                }
            }

            _msgQueue.Clear();
            _msgQueue = null;
            _cache.Clear();
            Logger.Info(LogType, $"Stopping Decode {Port}");
        }

        private void Decode(BufferData data)
        {
            try
            {
                var dataOffset = data.Offset;
                // The byte right after the 8-byte header selects the message type; any type other
                // than Clock skips to the return and the packet is dropped.
                CommandEventTypeEnum = (Backend.Network.ProtocolSdk.ResultEventTypeEnum)data.Buffer[data.Offset];
                if (CommandEventTypeEnum == ResultEventTypeEnum.Clock)
                {
                    //目前复合数据分 transport数据（0x1e） 和 音频峰值数据（0x25） ，transport使用的是retry 方式， 从0x1e 到0xff 是传输数据的类型 ，然后设计了头尾进行校验。
                    data.Offset += 1;  //已获得1个字节协议类型 0X1E

                    // The transport prefix after the type byte is an 8-byte identifier, a 4-byte
                    // fragment index and a 4-byte fragment count, 17 bytes including the type.
                    var identifier = BitConverter.ToUInt64(data.Buffer, data.Offset);//识别码  
                    data.Offset += 8;

                    uint offset = BitConverter.ToUInt32(data.Buffer, data.Offset);//偏移  从0开始
                    data.Offset += 4;

                    uint count = BitConverter.ToUInt32(data.Buffer, data.Offset);//数据类型个数 （比如 time 和tc 就有2个分片数据信息） 
                    data.Offset += 4;

                    // Shrinks RealLength by the 17 prefix bytes so it covers only the fragment
                    // payload while Offset plus RealLength still points at the footer. With L =
                    // 100, RealLength goes from 96 to 79 and Offset from 8 to 25, so the footer is
                    // read at 104.
                    data.RealLength -= data.Offset - dataOffset;
                    if (CheckFooter(data))
                    {

                        // A zero count, a count above BufferSize * 100, or an index not below the
                        // count drops the packet before any array is allocated.
                        if (count == 0 || count > (long)BufferSize * 100 || offset >= count)
                        {
                            Logger.Error(LogType, $"Decode : Bad fragment info on {data.RemoteIp}, offset {offset}, count {count}.");
                            return;
                        }

                        // The first fragment seen for an identifier fixes the array size; later
                        // fragments are checked against that size, not against their own count.
                        if (!_cache.TryGetValue(identifier, out var fragments))
                        {
                            fragments = new BufferData[count];
                            _cache.Add(identifier, fragments);
                        }

                        if (offset >= fragments.Length)
                        {
                            Logger.Error(LogType, $"Decode : Fragment offset {offset} out of range {fragments.Length} on {data.RemoteIp}.");
                            return;
                        }
                        // A repeated fragment index replaces the buffer stored earlier.
                        fragments[offset] = data;

                    }

                }

                return;
            }
            catch (Exception ex)
            {
                Logger.Error(LogType, $"Decode : Error while Organization data on {data.RemoteIp} (Last type is {CommandEventTypeEnum}), " +
                    $"receive length {data.RealLength}, BE told length {data.ShouldLength}.", ex);
            }

             
        }

        /// <summary>
        /// 检查缓存数据是否可以抛给消息主队列
        /// </summary>
        private void CheckCacheData(byte[] bytes, List<ulong> keys)
        {
            try
            {
                // Only groups beyond the newest MaxDelay are candidates. With MaxDelay 2 and five
                // cached identifiers, count is 3; index reaches 4 at the third key, so the two
                // smallest identifiers are processed.
                var count = _cache.Count - MaxDelay;
                if (count <= 0)
                {
                    return;
                }

                keys.Clear();
                var index = 1;
                foreach (var key in _cache.Keys)
                {
                    index++;
                    if (index > count)
                    {
                        break;
                    }
                    var hasNone = false;
                    try
                    {
                        var bufferDatas = _cache[key];
                        var destOffset = 0;

                        foreach (var bufferData in bufferDatas)
                        {
                            // A missing slot marks the group incomplete, and the remaining
                            // fragments are not copied.
                            if (bufferData?.Buffer == null)
                            {
                                hasNone = true;
                                break;
                            }
                            // Fragments are appended in index order, each contributing only its
                            // payload without prefix or footer; overrunning the scratch buffer
                            // throws and is treated as incomplete.
                            Buffer.BlockCopy(bufferData.Buffer, bufferData.Offset, bytes, destOffset, bufferData.RealLength);
                            destOffset += bufferData.RealLength;
                        }
                    }
                    catch (Exception ex)
                    {
                        hasNone = true;
                        Logger.Error(LogType, "CheckCacheData: package check error.", ex);
                    }

                    try
                    {
                        if (!hasNone)
                        {
                            var outOffset = 0;
                            // 将从UDP接收到的数据转换成数字 后面ReceivedEvent 分发转换包括时码 、音频峰值 等数组数据 数组即代表不同设备。
                           var datas =  BackendConverter.Decode(bytes, ref outOffset);
                            ReceivedEvent?.Invoke(IpAddress, datas, BroadCastType.UDP);

                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogType, $"CheckCacheData: BackendConverter.Decode, Error while decoding info transport on {IpAddress} (Last type is {CommandEventTypeEnum})", ex);
                    }

                    // Each examined identifier is queued for removal whether it decoded, failed or
                    // was incomplete, so a group still missing a fragment at this point is
                    // discarded rather than waited on.
                    keys.Add(key);
                }
                // Removal is deferred until enumeration ends because changing a SortedDictionary
                // while iterating its Keys throws.
                keys.ForEach(key => _cache.Remove(key));
            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "CheckCacheData: check cache count error.", ex);
            }
        }

        /// <summary>
        /// The result depends only on how far the queue count is from MaxDelay around SendRate:
        /// with SendRate 10 and MaxDelay 5, a count of 2 gives 13, 8 gives 7, and 20 gives -5,
        /// which is clamped to 0.
        /// </summary>
        private void GetDelay(ref int tempDelay, int msgQueueCount)
        {
            if (tempDelay < 0)
            {
                tempDelay = 0;
            }

            if (msgQueueCount < 0)
            {
                msgQueueCount = 0;
            }

            if (msgQueueCount < MaxDelay)
            {
                tempDelay = SendRate + (MaxDelay - msgQueueCount);
            }
            else if (msgQueueCount > MaxDelay)
            {
                tempDelay = SendRate - (msgQueueCount - MaxDelay);
            }
            else
            {
                tempDelay = SendRate;
            }

            if (tempDelay < 0)
            {
                tempDelay = 0;
            }
        } 

        private bool CheckFooter(BufferData data)
        {
            // Reads the 4-byte footer at Offset plus RealLength, which Decode has already moved
            // past the transport prefix; on a mismatch the failure is logged and Decode drops the
            // packet.
            var footer = BitConverter.ToUInt32(data.Buffer, data.RealLength + data.Offset); // 获取包尾
            if (footer != 0x4F344449u)
            {
                Logger.Error(LogType, $"CheckFooter : Bad Footer Received on Command {data.RemoteIp} (Last type is {CommandEventTypeEnum}), receive length {data.RealLength}, BE told length {data.ShouldLength}, Data.Index(cyIndex) {data.Index}, current cyIndex {CycleBufferIndex} ");
                return false;
            }
            return true;
        }

        public override  void Dispose()
        {
            // Cleared first so no further decoded data reaches subscribers during shutdown.
            ReceivedEvent = null;

            // Wakes MonitorMsg if it is waiting so it rechecks _disposedValue without waiting out
            // its timeout.
            _msgARE.Set();
            base.Dispose();
            Logger.Info(LogType, "Dispose.");
        }
    }
}
