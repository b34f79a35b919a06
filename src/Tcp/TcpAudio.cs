/*
 * Receives audio frames over TCP on a fixed port and plays them on the local audio device.
 * DecodeContent queues each frame while audio is enabled, and MonitorMsg drains the queue into
 * AudioDeviceMonitor in its own loop. The queue, _msgCount, IsEnable and _msgARE are shared
 * between these paths. SetIsEnableAudio and Dispose change the flag and signal _msgARE so that
 * MonitorMsg rechecks its state. Playback waits for a start-up backlog to build, then keeps at
 * least MaxDelay frames queued.
 */
namespace Lib.Network.Tcp
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Lib.AudioMonitor;
    using Lib.Framework;
    using Lib.Log;
    using Lib.NetworkEngine;

    public sealed class TcpAudio : TcpMessageBase
    {
        /// <summary>
        /// Number of frames in the queue. It is changed only through Interlocked because the
        /// receive path, the playback loop and the start-up task all use it.
        /// </summary>
        private int _msgCount;

        /// <summary>
        /// The port is fixed at 27300. The log name carries the address and port, so each
        /// connection writes its own log file.
        /// </summary>
        public TcpAudio(string ipAddress, int refreshRate, int bufferSize = 20, int cycleSize = 50)
            : base(bufferSize, refreshRate, cycleSize)
        {
            this.InfoSizeBuffer = new byte[4];
            this.IpAddress = ipAddress;
            this.Port = 27300;
            this.LogType = $"TcpAudio_{ipAddress}_{this.Port}.log";
            Lib.Log.Logger.Info(this.LogType, "-----------------------------------Init TcpAudio-----------------------------------");
        }

        private bool IsEnable { get; set; }

        public override void Init()
        {
            AudioDeviceMonitor.Init(1, this.LogType);
            base.Init();
        }

        /// <summary>
        /// Reads the frame length as an Int32 in the machine's byte order. For example, the bytes
        /// 00 04 00 00 give 1024 on a little-endian machine.
        /// </summary>
        protected override int DecodeHeader(byte[] buffer)
        {
            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Frames that arrive while audio is disabled are dropped, not queued.
        /// </summary>
        protected override void DecodeContent(in BufferData data)
        {
            if (IsEnable)
            {
                this._msgQueue.Enqueue(data);
                Interlocked.Increment(ref this._msgCount);
            }
        }

        public override void UpdateControlValue(int delay, int refreshRate)
        {
            base.UpdateControlValue(delay, refreshRate);
        }

        /// <summary>
        /// Both branches first empty the queue and zero the count, so no stale frames are played.
        /// Disabling stops the device, clears the flag and signals _msgARE so that MonitorMsg runs
        /// its muting branch.
        /// </summary>
        public void SetIsEnableAudio(bool isEnable)
        {
            _msgQueue.Clear();
            Interlocked.Exchange(ref _msgCount, 0);
            if (isEnable)
            {
                IsEnable = true;
                _ = Task.Factory.StartNew(() =>
                {
                    // Playback starts only once MaxDelay * 4 frames are queued. For example, with
                    // MaxDelay 5, playback waits for 20 frames. IsEnable is set first so that
                    // frames start arriving to be counted. Audio disabled meanwhile ends the wait
                    // without playing.
                    while (IsEnable && _msgCount < MaxDelay * 4)
                    {
                        Thread.Sleep(1);
                    }
                    if (!IsEnable)
                    {
                        return;
                    }
                    Logger.Info(LogType, $"----------Start monitor audio, _msgCount {_msgCount}, MaxDelay {MaxDelay}, SendRate {SendRate}----------");
                    AudioDeviceMonitor.Play();
                    this._msgARE.Set();
                });
            }
            else
            {
                AudioDeviceMonitor.Stop();
                IsEnable = false;
                this._msgARE.Set();
            }
        }

        /// <summary>
        /// While enabled, it plays one frame per pass, and only while more than MaxDelay frames are
        /// queued. With MaxDelay 5, a queue of 6 plays one frame and a queue of 5 waits 1 ms. While
        /// disabled, it empties the queue, mutes the device and blocks on _msgARE with no timeout.
        /// </summary>
        protected override void MonitorMsg()
        {
            while (!disposedValue)
            {
                try
                {
                    if (IsEnable)
                    {
                        if (_msgCount > MaxDelay)
                        {
                            if (_msgQueue.TryDequeue(out BufferData buffer))
                            {
                                AudioDeviceMonitor.AddSamples(buffer.Buffer, 0, buffer.RealLength);
                                Interlocked.Decrement(ref _msgCount);
                            }
                            else
                            {
                                this._msgARE.WaitOne(1);
                            }
                        }
                        else
                        {
                            this._msgARE.WaitOne(1);
                        }
                    }
                    else
                    {
                        _msgQueue.Clear();
                        Interlocked.Exchange(ref _msgCount, 0);
                        AudioDeviceMonitor.MuteBuffer();
                        this._msgARE.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                    Lib.Log.Logger.Error(this.LogType, "Decode error", ex);
                }
            }
            _msgQueue.Clear();
            Interlocked.Exchange(ref _msgCount, 0);
            _msgQueue = null;
            Lib.Log.Logger.Info(this.LogType, "Stopping Decode" + this.IpAddress);
        }

        /// <summary>
        /// Signalling _msgARE wakes MonitorMsg from its untimed wait so it can recheck its loop
        /// condition.
        /// </summary>
        public override void Dispose()
        {
            this.IsEnable = false;
            this._msgARE.Set();
            base.Dispose();
            Lib.Log.Logger.Info(this.LogType, "DisposeSource. " + this.IpAddress);
        }

        /// <summary>
        /// Returns true once SendMsg returns without throwing. Any exception is logged and the
        /// method returns false.
        /// </summary>
        public bool RegisterAudioMonitor(in Datas.SBE_RegisterAudioMonitor param)
        {
            try
            {
                byte[] bytes = param.StructToBytes();
                this.SendMsg(bytes);
                Lib.Log.Logger.Info(LogType, "call RegisterAudioMonitor");
                return true;
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(LogType, "RegisterAudioMonitor error", ex);
            }

            return false;
        }

    }
}
