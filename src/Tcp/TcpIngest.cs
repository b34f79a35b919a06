/*
 * Queues PNG files for ingest and sends each one as a single framed message over a TCP connection
 * to port 27103, reporting each job's outcome through ReceivedEvent. StartIngest only enqueues;
 * the Work loop that Init starts dequeues at most one job per second, checks the file, records it
 * as _currentTask and sends it. Replies come in through the base class's decode queue into Decode,
 * where a Finished reply with a valid footer clears the matching _currentTask and is passed on. On
 * any connection change, ConnectedEvent reports an unconfirmed job as Error, and on connect it
 * sends the start-work command. The BMR_ methods each serialize one command, send it and return
 * false if that throws.
 */
#region References

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Backend.Network.ProtocolSdk;
using Lib.Framework;
using Lib.Log;
using Lib.NetworkEngine;
using Lib.NetworkEngine.Tcp;
using Lib.Serialize;
using static Lib.Network.Datas;

#endregion

namespace Lib.Network.Tcp
{
    public sealed class TcpIngest : TcpMessageBase
    {
        /// <summary>
        /// Pending jobs in FIFO order, filled by AddIngestTask from any caller thread and drained
        /// only by Work.
        /// </summary>
        private readonly ConcurrentQueue<CallBack_Transfer> _mIngestTask;
        /// <summary>
        /// The job that has been sent but not yet confirmed. Work sets it, and Decode (matching
        /// id), ConnectedEvent or Work's catch clear it, all from different threads with no lock.
        /// </summary>
        private CallBack_Transfer _currentTask;
        /// <summary>
        /// The port is fixed; bufferSize and cycleSize go to the base client, and refreshRate
        /// becomes the base SendRate.
        /// </summary>
        public TcpIngest(string ipAddress, int refreshRate, int bufferSize = 5, int cycleSize = 50) : base(bufferSize,
            refreshRate, cycleSize)
        {
            _mIngestTask = new ConcurrentQueue<CallBack_Transfer>();
            // Eight bytes, matching DecodeHeader's reads of a 4-byte marker at offset 0 and a
            // 4-byte length at offset 4.
            InfoSizeBuffer = new byte[8];
            IpAddress = ipAddress;
            Port = 27103;
            // One log file per host, so several instances pointed at different hosts don't mix
            // their entries.
            LogType = $"TcpIngest_{ipAddress}_{Port}.log";
            Logger.Info(LogType, "-----------------------------------Init TcpIngest-----------------------------------");
            // Runs on every connection change, up or down. A job in flight can no longer be
            // confirmed on the old link, so it is reported as Error and dropped before anything
            // else happens.
            ConnectedEvent = delegate(string ip, bool isConnected)
            {
                if (_currentTask != null)
                {
                    _currentTask.TransferStatus = TransferStatus.Error;
                    ReceivedEvent?.Invoke(IpAddress, _currentTask);
                    _currentTask = null;
                }

                if (isConnected)
                {
                    // The start-work command is sent again on every successful connect, not just
                    // the first.
                    BMR_StartWork();
                }
            };
        }

        #region 回调系

        /// <summary>
        /// Receives (ip, job) for each outcome: Error from Work or ConnectedEvent, Finished from
        /// Decode. Handlers run on the worker, decode or connection thread, whichever reported.
        /// </summary>
        public InfoControlerDelegate ReceivedEvent { get; set; }

        #endregion

        #region ingest

        /// <summary>
        /// Returns at once without checking the file; the result arrives later through
        /// ReceivedEvent, and only once Init has started Work.
        /// </summary>
        public void StartIngest(CamID camId, string filePath, Guid commandId)
        {
            AddIngestTask(camId,filePath, commandId);
        }
        private void AddIngestTask(CamID camId,string filePath, Guid commandId)
        {
            // IngestId is the Guid's default 36-character string form, which is later
            // ASCII-encoded into the message and compared with the id in replies.
            var task = new CallBack_Transfer()
            {
                FileName = filePath,
                IngestId = commandId.ToString(),
                CamID = camId
            };
            _mIngestTask.Enqueue(task);
        }

        /// <summary>
        /// Polls rather than blocks: it sleeps one second before each dequeue, so at most one job
        /// starts per second. It does not wait for the previous job's confirmation, and a newer
        /// send replaces _currentTask.
        /// </summary>
        private void Work()
        {
            // Loops until disposedValue becomes true; jobs still queued then are not reported.
            while (!disposedValue)
            {
                Thread.Sleep(1000);
                CallBack_Transfer callBackTransfer = null;
                try
                {
                    _mIngestTask?.TryDequeue(out callBackTransfer);
                    if (callBackTransfer == null)
                    {
                        continue;
                    }
                    if (File.Exists(callBackTransfer.FileName))
                    {
                        string ext = Path.GetExtension(callBackTransfer.FileName);
                        // The check is case-insensitive through uppercasing, so "shot.Png" passes
                        // while "shot.jpg" or a name with no extension goes to the error branch.
                        if (!string.IsNullOrEmpty(ext) && ext.ToUpper()==".PNG")
                        {
                            Logger.Info(LogType,
                                $"Start ingest png: {callBackTransfer.FileName}id: {callBackTransfer.IngestId}");
                            try
                            {
                                // Set before sending, so a disconnect during the send still
                                // reports this job as Error through ConnectedEvent.
                                _currentTask = callBackTransfer;
                                callBackTransfer.TransferStatus = TransferStatus.Transfering;
                                // Any failure inside comes back as a plain Exception and is caught
                                // just below.
                                NativeStartIngest(callBackTransfer);
                            }
                            catch (Exception e)
                            {
                                // Reported here, so a later connect must not report it again.
                                _currentTask = null;
                                callBackTransfer.TransferStatus = TransferStatus.Error;
                                ReceivedEvent?.Invoke(IpAddress, callBackTransfer);
                                Logger.Error(LogType, $"Ingest error: {callBackTransfer.FileName}", e);
                            }
                        }
                        else
                        {
                            // The file exists but is not a PNG: reported as Error right away and
                            // never sent.
                            callBackTransfer.TransferStatus = TransferStatus.Error;
                            ReceivedEvent?.Invoke(IpAddress, callBackTransfer);
                            Logger.Error(LogType, $"Ingest error: {callBackTransfer.FileName}");
                        }
                    }
                    else
                    {
                        // The file does not exist at dequeue time: reported as Error and never
                        // sent.
                        callBackTransfer.TransferStatus = TransferStatus.Error;
                        ReceivedEvent?.Invoke(IpAddress, callBackTransfer);
                        Logger.Error(LogType, $"Ingest error: {callBackTransfer.FileName}");
                    }
                    // From here on the outer catch has no job to report; it reports one only when
                    // an exception escapes before this point.
                    callBackTransfer = null;
                }
                catch (Exception e)
                {
                    if (callBackTransfer != null)
                    {
                        callBackTransfer.TransferStatus = TransferStatus.Error;
                        ReceivedEvent?.Invoke(IpAddress, callBackTransfer);
                        Logger.Error(LogType, $"Ingest error: {callBackTransfer.FileName}");
                    }
                    Logger.Error(LogType, "Ingest error", e);
                }
            }

            Logger.Info(LogType, "Stop ingest task process");
        }

        /// <summary>
        /// Message layout: SBaseCmd header (start marker and command type), camera id int32, id
        /// length int32, file length int32, id bytes, file bytes, footer int32. Integers use
        /// BitConverter's machine byte order. For example, a 1000-byte PNG with a 36-byte id adds
        /// 4+4+4+36+1000+4 = 1052 bytes after the header.
        /// </summary>
        private void NativeStartIngest(CallBack_Transfer task)
        {
            try
            {
                var fileInfo = new FileInfo(task.FileName);
                using var fileStream = fileInfo.OpenRead();
                var FileData = new byte[fileInfo.Length];
                fileStream.Read(FileData, 0, FileData.Length);
                // A Guid string is all ASCII, so the id takes one byte per character, 36 in total.
                var IngestIDBuffer = task.IngestId.StringToBytes(Encoding.ASCII);

                var msg = new System.Collections.Generic.List<byte>();
                var CmdBase = new SBaseCmd
                {
                    StartMark = 1228162121, //header
                    cmdType = (CommandTypeEnum) 0x77
                };

                msg.AddRange(CmdBase.StructToBytes());
                msg.AddRange(BitConverter.GetBytes((int)task.CamID));
                msg.AddRange(BitConverter.GetBytes(IngestIDBuffer.Length));
                msg.AddRange(BitConverter.GetBytes(FileData.Length));
                msg.AddRange(IngestIDBuffer);
                msg.AddRange(FileData);
                // The same footer value that CheckFooter requires on incoming frames.
                msg.AddRange(BitConverter.GetBytes(1328825417)); //Footer
                SendMsg(msg.ToArray());
            }
            catch (Exception e)
            {
                Logger.Error(LogType, $"NativeStartIngest error", e);
                // The cause is logged here; the caller sees only this generic message.
                throw new Exception("NativeStartIngest error");
            }
        }

        #endregion

        /// <summary>
        /// The base Init starts MonitorMsg for replies, and this one then starts the ingest worker;
        /// queued jobs are never sent until Init runs.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Task.Factory.StartNew(Work, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Runs on the MonitorMsg thread. Only a CallBack_Transfer with Finished status and a
        /// footer present is passed on; other types and statuses are dropped without a report. A
        /// wrong footer makes CheckFooter throw, and that is logged below; a missing footer makes
        /// it return false, and the reply is ignored.
        /// </summary>
        protected override void Decode(BufferData data)
        {
            try
            {
                int nextPointer = 0;
                // Reads the first byte without advancing nextPointer; it is kept only to name the
                // last type in error messages.
                CommandEventTypeEnum = (ResultEventTypeEnum) data.Buffer[nextPointer];
                (CallBackConverter.Decode(data.Buffer, ref nextPointer) as CallBack_Transfer)?.Apply(
                    callBackTransfer =>
                    {
                        if (callBackTransfer.TransferStatus == TransferStatus.Finished)
                        {
                            if (CheckFooter(data, nextPointer))
                            {
                                // Cleared only when the ids match, so a late reply for an older
                                // job leaves a newer in-flight job in place.
                                if (_currentTask?.IngestId == callBackTransfer.IngestId) _currentTask = null;
                                Logger.Info(LogType, $"End ingest, id: {callBackTransfer.IngestId}");
                                ReceivedEvent?.Invoke(IpAddress, callBackTransfer);
                            }
                        }
                    });
            }
            catch (Exception e)
            {
                Logger.Error(LogType,
                    $"ReceiveInfo : Error while decoding info Transport on {IpAddress} (Last type is {CommandEventTypeEnum}), message count 1, receive length {data.RealLength}.",
                    e);
                return;
            }
        }

        /// <summary>
        /// The handler is nulled first so nothing is reported during teardown. Setting _msgARE
        /// wakes MonitorMsg from its wait, and queued jobs are dropped without being reported.
        /// </summary>
        public override void Dispose()
        {
            ReceivedEvent = null;
            _msgARE.Set();
            _mIngestTask.Clear();
            base.Dispose();
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool SendCmd(byte[] buffer)
        {
            // Sends the buffer as given, with no header or footer added, so the caller must pass a
            // full frame. Returns false only when SendMsg throws.
            try
            {
                SendMsg(buffer);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "SendCmd error", e);
            }

            return false;
        }

        public bool BMR_StartWork()
        {
            try
            {
                // Built from an empty string argument and serialized as a whole struct, with no
                // footer appended here.
                var buffer = new SBMR_StartWork("").StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StartWork");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_StartWork error", e);
            }

            return false;
        }
        
        /// <summary>
        /// This and the BMR_ methods below that take an `in` struct work the same way: the struct
        /// is passed by readonly reference, serialized whole with StructToBytes, sent without a
        /// separate footer, and a throw is logged and turned into false.
        /// </summary>
        public bool BMR_StartRecWithTimeID(in SBMR_StartBackupWithTimeID param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StartRecWithTimeID");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_StartRecWithTimeID error", e);
            }

            return false;
        }

        public bool BMR_StartRec(in SBMR_StartRec param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StartRec");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_StartRec error", e);
            }

            return false;
        }
        
        public bool BMR_StopRec(in SBMR_StopRec param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StopRec");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_StopRec error", e);
            }

            return false;
        }
        
        public bool BMR_StopRecAtOnce(in SBMR_StopRecAtOnce param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StopRecAtOnce");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_StopRecAtOnce error", e);
            }

            return false;
        }
        
        public bool BMR_SelectCamera(in SBMR_SelectCamera param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_SelectCamera");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_SelectCamera error", e);
            }

            return false;
        }

        public bool BMR_StartRecWithTimeCode(in SBMR_StartRecWithTimeCode param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StartRecWithTimeCode");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "SBMR_StartRecWithTimeCode error", e);
            }

            return false;
        }
        
        public bool BMR_StopRecWithTimeCode(in SBMR_StopRecWithTimeCode param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_StopRecWithTimeCode");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_StopRecWithTimeCode error", e);
            }

            return false;
        }
        
        /// <summary>
        /// Wraps the caller's bytes between an SBaseCmd header and the footer; data is not
        /// length-prefixed or checked. A null data array throws inside AddRange and gives false.
        /// </summary>
        public bool BMR_SetCameraSetting(byte[] data)
        {
            try
            {
                var cmd = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = (CommandTypeEnum) 0x85
                };
                var buffer = cmd.StructToBytes();

                var lists = new System.Collections.Generic.List<byte>();
                lists.AddRange(buffer);
                lists.AddRange(data);
                lists.AddRange(BitConverter.GetBytes(1328825417));

                SendMsg(lists.ToArray());

                Logger.Info(LogType, $"call BMR_SetCameraSetting");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_SetCameraSetting error", e);
            }

            return false;
        }
        
        /// <summary>
        /// Same framing as BMR_SetCameraSetting, with a different command type.
        /// </summary>
        public bool BMR_SetDriverSetting(byte[] data)
        {
            try
            {
                var cmd = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = (CommandTypeEnum) 0x86
                };
                var buffer = cmd.StructToBytes();

                var lists = new System.Collections.Generic.List<byte>();
                lists.AddRange(buffer);
                lists.AddRange(data);
                lists.AddRange(BitConverter.GetBytes(1328825417));

                SendMsg(lists.ToArray());

                Logger.Info(LogType, $"call BMR_SetDriverSetting");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_SetDriverSetting error", e);
            }

            return false;
        }
        
        public bool BMR_ExportClip(in SBMR_ExportClip param)
        {
            try
            {
                var buffer = param.StructToBytes();
                SendMsg(buffer);
                Logger.Info(LogType, $"call BMR_ExportClip");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(LogType, "BMR_ExportClip error", e);
            }

            return false;
        }
    }
}
