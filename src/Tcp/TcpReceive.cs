/*
 * Decodes incoming notification frames from a backend on TCP port 27100 and sends command frames
 * to it. Decode overrides the base class's receive hook. It reads a one-byte result type, decodes
 * the notification list with BackendConverter and raises ReceivedEvent tagged TCP. Each command
 * method does one of two things: it serialises a prepared struct unchanged, or it builds a frame
 * by hand as an SBaseCmd header carrying LeadMark, then a payload, then EndMark. The bytes go to
 * SendMsg. A method returns true if nothing threw, or logs the exception and returns false.
 * IsCache selects the cached decoder, and Dispose clears that cache.
 */
using Backend.Network.ProtocolSdk;
using Lib.Framework;
using Lib.Log;
using Lib.Network.Udp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lib.Network.Tcp
{
    public sealed class TcpReceive : TcpMessageBase
    {
        /// <summary>
        /// Written into SBaseCmd.StartMark at the head of every hand-built frame.
        /// </summary>
        private const int LeadMark = 1228162121;
        /// <summary>
        /// Four-byte trailer appended after the payload of every hand-built frame; struct-based
        /// commands add nothing here.
        /// </summary>
        private const int EndMark = 1328825417;

        /// <summary>
        /// The base class receives bufferSize, refreshRate and cycleSize. Port is fixed at 27100
        /// and is set before LogType, so the default log name can include it.
        /// </summary>
        public TcpReceive(string ipAddress, int refreshRate, string logName = null, int bufferSize = 100, int cycleSize = 50)
            : base(bufferSize, refreshRate, cycleSize)
        {
            InfoSizeBuffer = new byte[8];
            this.IpAddress = ipAddress;
            this.Port = 27100;
            // A null or empty logName falls back to the derived name: ipAddress "A" gives
            // TcpReceive_A_27100.log.
            this.LogType = string.IsNullOrEmpty(logName) ? $"TcpReceive_{ipAddress}_{Port}.log" : logName;
            Logger.Info(LogType, "-----------------------------------Init TcpReceive-----------------------------------");
        }
        /// <summary>
        /// Null until a caller assigns it; Dispose resets it to null.
        /// </summary>
        public ReceivedDelegate ReceivedEvent { get; set; }
        /// <summary>
        /// Chooses BackendConverter.DecodeUseCache over Decode; the shown code clears that cache
        /// only in Dispose.
        /// </summary>
        public bool IsCache { get; set; }

        /// <summary>
        /// Only BackendNotification messages are decoded and raised. Every other result type is
        /// ignored without logging, and every exception is caught and logged here.
        /// </summary>
        protected override void Decode(Lib.NetworkEngine.BufferData data)
        {
            int index = 0;
            int messagescount = 0;
            try
            {
                // The first byte selects the message kind. It is stored in CommandEventTypeEnum so
                // the error log below can report the last type seen.
                CommandEventTypeEnum = (ResultEventTypeEnum)data.Buffer[index];
                if (CommandEventTypeEnum == ResultEventTypeEnum.BackendNotification)
                {
                    // Skips the type byte. The converter reads from index and advances it past the
                    // notifications, so index ends where the footer check starts.
                    index++;
                    var notifications = IsCache ? BackendConverter.DecodeUseCache(data.Buffer, ref index) : BackendConverter.Decode(data.Buffer, ref index);
                    messagescount = notifications.Count;
                    // A failed footer check is only logged with the item count; the decoded
                    // notifications are still raised below.
                    if (!CheckFooter(data, index))
                    {
                        Logger.Info(LogType, $"BroadcastNotifications item count {messagescount}");

                    }
                    // Subscribers get the decoded list with IpAddress and BroadCastType.TCP; with
                    // no subscriber the list is dropped.
                    ReceivedEvent?.Invoke(IpAddress, notifications, BroadCastType.TCP);
                }
            }
            catch (Exception ex)
            {
                // Any decode failure ends here without raising ReceivedEvent. messagescount stays
                // 0 if the converter threw. RealLength against ShouldLength shows received size
                // versus the size the backend announced.
                Logger.Error(LogType, $"ReceiveInfo : Error while decoding info Transport on {IpAddress} (Last type is {CommandEventTypeEnum}), message count {messagescount}, receive length {data.RealLength}, BE told length {data.ShouldLength}.", ex);
            }
        }
        /// <summary>
        /// ReceivedEvent is dropped first, so Decode has no subscriber to call during teardown.
        /// _msgARE is signalled before base.Dispose, and the converter cache is cleared after it.
        /// </summary>
        public override void Dispose()
        {
            ReceivedEvent = null;
            _msgARE.Set();
            base.Dispose();
            BackendConverter.ClearCache();
            Logger.Info(LogType, "Dispose. " + IpAddress);
        }


        /// <summary>
        /// Sends the struct's bytes exactly as StructToBytes yields them, with no LeadMark or
        /// EndMark added. A true result only means SendMsg returned without throwing, not that the
        /// backend acted on the command.
        /// </summary>
        public bool E2E(in Datas.SBE_E2E param)
        {
            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call E2E");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "E2E error", ex);

            }
            return false;
        }

        /// <summary>
        /// Same send pattern as E2E: serialise the struct, send it, log, and return false on any
        /// exception.
        /// </summary>
        public bool Play(in Datas.SBE_Play param)
        {


            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call Play");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Play error", ex);

            }
            return false;

        }

        /// <summary>
        /// Same send pattern as E2E, for a jump command.
        /// </summary>
        public bool Jump(in Datas.SBE_Jump param)
        {


            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call Jump");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Jump error", ex);

            }
            return false;
        }

        /// <summary>
        /// Same send pattern as E2E, for a preload command.
        /// </summary>
        public bool Preload(in Datas.SBE_Preload param)
        {
            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call Preload");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Preload error", ex);

            }
            return false;
        }

        /// <summary>
        /// Same send pattern as E2E, for a graphics command.
        /// </summary>
        public bool Gfx(in Datas.SBE_Gfx param)
        {
            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call Gfx");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Gfx error", ex);

            }
            return false;
        }

        /// <summary>
        /// Builds the frame as a Gang header with cnl 0, a channel count, one PlayerGangParam per
        /// channel and EndMark. A null array throws inside the try, so the method returns false.
        /// </summary>
        public bool Gang(in CnlID[] channels, int group)
        {

            try
            {

                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cnl = 0,
                    cmdType = CommandTypeEnum.Gang,

                };
                byteList.AddRange(lead.StructToBytes());
                // Count is written as four bytes in machine byte order. An empty array sends count
                // 0 and goes straight to EndMark.
                byteList.AddRange(BitConverter.GetBytes(channels.Length));
                foreach (var cnlid in channels)
                {
                    // group is narrowed to a byte, keeping its low 8 bits: 300 becomes 44.
                    var c = new Datas.PlayerGangParam(cnlid, (byte)group);
                    byteList.AddRange(c.StructToBytes());
                }
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"call Gang");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Gang error", ex);

            }
            return false;

        }

        /// <summary>
        /// Same send pattern as E2E, for a key timecode command.
        /// </summary>
        public bool KeyTC(in Datas.SBE_KeyTC param)
        {


            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call KeyTC");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "KeyTC error", ex);

            }
            return false;


        }

        /// <summary>
        /// Struct overload: it adds no markers, unlike the array overload. Both overloads log "call
        /// Gang", so the log does not tell them apart.
        /// </summary>
        public bool Gang(in Datas.SBE_Gang param)
        {


            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call Gang");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Gang error", ex);

            }
            return false;
        }

        /// <summary>
        /// Same send pattern as E2E, for a clone command.
        /// </summary>
        public bool Clone(in Datas.SBE_Clone param)
        {
           
            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call Clone");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "Clone error", ex);

            }
            return false;



        }

        /// <summary>
        /// Same send pattern as E2E, for a camera command.
        /// </summary>
        public bool SetPlayerCamera(in Datas.SBE_SetCamera param)
        {

            try
            {
                var byteArray = param.StructToBytes();
                SendMsg(byteArray);
                Logger.Info(LogType, $"call SetPlayerCamera");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "SetPlayerCamera error", ex);

            }
            return false;

        }
        /// <summary>
        /// Frame layout: a SetLimit header carrying the channel, then in-flag, in-limit, out-flag,
        /// out-limit, four zero bytes, and EndMark.
        /// </summary>
        public bool SetLimit(CnlID cnlId, bool isInRelative, ulong limitIn, bool isOutRelative, ulong limitOut)
        {
            try
            {
                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cnl = (int)cnlId,
                    cmdType = CommandTypeEnum.SetLimit,

                };
                byteList.AddRange(lead.StructToBytes());
                // Each relative flag is one byte, 1 for true and 0 for false, placed ahead of its
                // eight-byte limit.
                byteList.Add((byte)(isInRelative ? 1 : 0));
                byteList.AddRange(BitConverter.GetBytes(limitIn));
                byteList.Add((byte)(isOutRelative ? 1 : 0));
                byteList.AddRange(BitConverter.GetBytes(limitOut));
                // Four zero bytes close the payload before EndMark, giving 22 payload bytes: 1 + 8
                // + 1 + 8 + 4.
                byteList.AddRange(BitConverter.GetBytes(0u));
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"SetLimit");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "SetLimit error", ex);

            }
            return false;


        }

        /// <summary>
        /// Packs mode, command id and loop count into SetLoopParam, then frames that between a
        /// SetLoop header for the given channel and EndMark.
        /// </summary>
        public bool SetLoop(CnlID cnlId, LoopModeEnum loopMode, Guid commandId, int loopCnt)
        {
            try
            {
                var setLoopParam = new Datas.SetLoopParam(loopMode, commandId, loopCnt);
                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cnl = (int)cnlId,
                    cmdType = CommandTypeEnum.SetLoop,

                };
                byteList.AddRange(lead.StructToBytes());
                byteList.AddRange(setLoopParam.StructToBytes());
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"SetLoop");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "SetLoop error", ex);

            }
            return false;


        }

        /// <summary>
        /// Payload: a two-byte key count, two reserved zero bytes, then two bytes per key. For
        /// example, three keys give 2 + 2 + 6 = 10 bytes between header and EndMark.
        /// </summary>
        public bool RegisterNotifications(in BroadcastInfoKey[] notifications)
        {

            try
            {
                // A null array returns false before anything is sent or logged. An empty array
                // still sends a frame with count 0.
                if (notifications == null)
                {
                    return false;
                }
                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cnl = 0,
                    cmdType = CommandTypeEnum.RegisterBroadcastInfos,
                };
                byteList.AddRange(lead.StructToBytes());

                // The count is narrowed to ushort, so it holds the length modulo 65536; the loop
                // below still writes every key.
                byteList.AddRange(BitConverter.GetBytes((ushort)notifications.Length));
                byteList.AddRange(BitConverter.GetBytes((ushort)0));//reserved
                foreach (var item in notifications)
                {
                    // Each key is cast to ushort and sent as two bytes.
                    byteList.AddRange(BitConverter.GetBytes((ushort)item));
                }
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"RegisterNotifications");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "RegisterNotifications error", ex);

            }
            return false;



        }
        
        /// <summary>
        /// Same as the other overload, but it uses RegisterBroadcastInfosV2 and puts the two-byte
        /// port before the count. Three keys give 2 + 2 + 2 + 6 = 12 payload bytes.
        /// </summary>
        public bool RegisterNotifications(in BroadcastInfoKey[] notifications, short port) 
        {

            try
            {
                if (notifications == null)
                {
                    return false;
                }
                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cnl = 0,
                    cmdType = CommandTypeEnum.RegisterBroadcastInfosV2,
                };
                byteList.AddRange(lead.StructToBytes());

                byteList.AddRange(BitConverter.GetBytes(port));
                byteList.AddRange(BitConverter.GetBytes((ushort)notifications.Length));
                byteList.AddRange(BitConverter.GetBytes((ushort)0));//reserved
                foreach (var item in notifications)
                {
                    byteList.AddRange(BitConverter.GetBytes((ushort)item));
                }
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"RegisterNotifications");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "RegisterNotifications error", ex);

            }
            return false;



        }
        /// <summary>
        /// cnl is not set, so the header carries its default value. The payload is liveFrame as
        /// four bytes.
        /// </summary>
        public bool StartTransaction(int liveFrame)
        {
            try
            {

                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cmdType = CommandTypeEnum.StartTransaction,

                };
                byteList.AddRange(lead.StructToBytes());
                byteList.AddRange(BitConverter.GetBytes(liveFrame));
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"StartTransaction");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "StartTransaction error", ex);

            }
            return false;
        }

        /// <summary>
        /// The header is followed directly by EndMark, with no payload.
        /// </summary>
        public bool StopTransaction()
        {
            try
            {

                List<byte> byteList = new List<byte>();
                var lead = new Datas.SBaseCmd
                {
                    StartMark = LeadMark,
                    cmdType = CommandTypeEnum.StopTransaction,

                };
                byteList.AddRange(lead.StructToBytes());
                byteList.AddRange(BitConverter.GetBytes(EndMark));
                SendMsg(byteList.ToArray());
                Logger.Info(LogType, $"StopTransaction");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "StopTransaction error", ex);

            }
            return false;
        }


    }



}
