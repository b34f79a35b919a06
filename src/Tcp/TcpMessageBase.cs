/*
 * Extends TcpClientSync with a receive pipeline. DecodeHeader checks each frame's start marker and
 * length, DecodeContent queues the frame, and a long-running MonitorMsg loop started by Init
 * drains the queue into the virtual Decode that subclasses override. CheckFooter lets a subclass
 * check the trailing marker after parsing, and GetDelay derives a send delay from SendRate,
 * MaxDelay and the queue length.
 */
#region References

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Backend.Network.ProtocolSdk;
using Lib.Log;
using Lib.NetworkEngine;
using Lib.NetworkEngine.Tcp;
using Lib.Serialize;

#endregion

namespace Lib.Network.Tcp
{
    public class TcpMessageBase : TcpClientSync
    {
        /// <summary>
        /// DecodeContent on the receive side is the producer and MonitorMsg the sole consumer; the
        /// field is set to null once MonitorMsg exits.
        /// </summary>
        protected ConcurrentQueue<BufferData> _msgQueue = new ConcurrentQueue<BufferData>();
        /// <summary>
        /// MonitorMsg waits on this for at most 1 ms when the queue is empty. DecodeContent never
        /// sets it, so new frames are picked up by polling, and Dispose in TcpIngest sets it to end
        /// the wait.
        /// </summary>
        protected readonly AutoResetEvent _msgARE = new AutoResetEvent(false);

        public TcpMessageBase(int size, int refreshRate, int cycleSize) : base(size, cycleSize)
        {
            this.SendRate = refreshRate;
        }

        /// <summary>
        /// The last command type seen, used only to enrich error messages.
        /// </summary>
        protected ResultEventTypeEnum CommandEventTypeEnum { get; set; }

        protected int MaxDelay { get; set; }

        protected int SendRate { get; set; }

        /// <summary>
        /// A short queue raises the delay above SendRate and a long one lowers it. With SendRate 10
        /// and MaxDelay 5: count 2 gives 10+3=13, count 8 gives 10-3=7, and count 20 gives -5,
        /// clamped to 0. The incoming tempDelay is overwritten. MaxDelay stays 0 until
        /// UpdateControlValue, so any positive count lowers the delay until then.
        /// </summary>
        protected int GetDelay(ref int tempDelay, int msgQueueCount)
        {
            if (tempDelay < 0)
                tempDelay = 0;
            if (msgQueueCount < 0)
                msgQueueCount = 0;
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
                tempDelay = 0;
            return tempDelay;
        }


        public virtual void UpdateControlValue(int delay, int refreshRate)
        {
            this.SendRate = refreshRate;
            this.MaxDelay = delay;
        }

        /// <summary>
        /// Starts the base client first, then the decode loop on its own long-running thread.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Task.Factory.StartNew(MonitorMsg, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Needs the uint32 marker at offset 0 and an int32 length at offset 4. A wrong marker or a
        /// length above _bufferSize throws; otherwise the length is returned to the base reader.
        /// </summary>
        protected override int DecodeHeader(byte[] buffer)
        {
            if (BitConverter.ToUInt32(buffer, 0) == 1228162121u)
            {
                int currentInfoLength = BitConverter.ToInt32(buffer, 4);
                if (currentInfoLength > _bufferSize)
                {
                    throw new Exception(
                        $"_infoDataBufferLength is too big. can received size: {_bufferSize}, real size: {currentInfoLength}, on {IpAddress} (Last type is {CommandEventTypeEnum})");
                }

                return currentInfoLength;
            }

            throw new Exception($"Bad Header Received on {IpAddress} (Last type is {CommandEventTypeEnum})");
        }

        protected override void DecodeContent(in BufferData data)
        {
            _msgQueue.Enqueue(data);
        }

        /// <summary>
        /// Exceptions from Decode are logged and the loop goes on, so one bad frame does not stop
        /// later ones. Frames still queued after disposal are discarded.
        /// </summary>
        protected virtual void MonitorMsg()
        {
            while (!disposedValue)
            {
                try
                {
                    if (_msgQueue.TryDequeue(out var data))
                    {
                        Decode(data);
                    }
                    else
                    {
                        _msgARE.WaitOne(1);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(LogType, "Decode error", e);
                }
            }

            _msgQueue.Clear();
            _msgQueue = null;

            Logger.Info(LogType, $"Stopping Decode {IpAddress}");
        }

        protected virtual void Decode(BufferData data)
        {
        }
        
        /// <summary>
        /// Returns true when the four bytes at nextPointer equal the footer, throws when they are
        /// present but differ, and logs and returns false when fewer than four remain. With
        /// RealLength 40, nextPointer 36 checks bytes 36–39, while nextPointer 37 returns false.
        /// </summary>
        internal bool CheckFooter(BufferData data, int nextPointer)
        {
            if (data.RealLength >= nextPointer + 4)
            {
                if (BitConverter.ToUInt32(data.Buffer, nextPointer) != 1328825417u)
                {
                    throw new Exception(
                        $"ReceiveCmd : Bad Footer Received on Command {IpAddress} (Last type is {CommandEventTypeEnum}), nextPointer {nextPointer}, receive length {data.RealLength}, BE told length {data.ShouldLength}, Data.Index(cyIndex) {data.Index}, current cyIndex {CycleBufferIndex} ");
                }
            }
            else
            {
                Logger.Error(LogType,
                    $"ReceiveCmd : No Footer Received on Command {IpAddress} (Last type is {CommandEventTypeEnum}), nextPointer {nextPointer}, receive length {data.RealLength}, BE told length {data.ShouldLength}, Data.Index(cyIndex) {data.Index}, current cyIndex {CycleBufferIndex} .");
                return false;
            }

            return true;
        }
    }
}
