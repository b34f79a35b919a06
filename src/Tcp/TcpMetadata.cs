/*
 * Builds binary command frames for a TCP metadata connection and decodes the replies that come
 * back. Each public send method fills a byte list in a fixed order: a base command header with the
 * start mark, a channel and a command type, then length fields and bodies, then the 4-byte end
 * mark 0x4F344449. The array goes to the base class SendMsg, and any exception is logged and
 * turned into a false result. Incoming data reaches Decode, which reads one item, checks the
 * footer after it and raises ReceivedEvent with this connection's IP address. Dispose clears that
 * handler before the base teardown runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Lib.Framework;
using Lib.Log;
using Lib.Network;
using Lib.NetworkEngine;

using Backend.Network.ProtocolSdk;
using System.Runtime.InteropServices.Marshalling;
using System.Numerics;

namespace Lib.Network.Tcp
{
    /// <summary>
    /// TCP Metadata 通讯类
    /// </summary>
    public sealed class TcpMetadata : TcpMessageBase
    {
        /// <summary>
        /// The buffer size, refresh rate and cycle size go straight to the base class. The port is
        /// fixed, so a connection is picked out by its IP address alone.
        /// </summary>
        public TcpMetadata(string ipAddress, int refreshRate, int bufferSize = 4096, int cycleSize = 50)
            : base(bufferSize, refreshRate, cycleSize)
        {
            this.InfoSizeBuffer = new byte[8];
            this.IpAddress = ipAddress;
            this.Port = 27101;

            // 日志管理
            this.LogType = $"TcpMetadata_{ipAddress}_{Port}.log";
            Logger.Info(this.LogType, "-----------------------------------Init TcpMetadata-----------------------------------");
        }

        #region  Event
        /// <summary>
        /// IP地址、信息参数
        /// </summary>
        public InfoControlerDelegate ReceivedEvent { get; set; }
        #endregion

        /// <summary>
        /// 数据解码
        /// </summary>
        protected override void Decode(BufferData data)
        {
            // index starts at 0, so the type byte read on the next line is not skipped.
            // CallBackConverter.Decode gets the whole buffer from its first byte and moves index
            // forward past what it consumed.
            int index = 0;
            try
            {
                // The first byte is kept in CommandEventTypeEnum before decoding. That way the
                // null-item log and the catch block can still report the last type seen when
                // decoding fails.
                this.CommandEventTypeEnum = (ResultEventTypeEnum)data.Buffer[index];

                // Decode advances index by ref. After this call index points just past the decoded
                // item, which is where CheckFooter expects the footer to begin.
                var item = CallBackConverter.Decode(data.Buffer, ref index);

                if (item != null)
                {
                    // The item is only raised when the footer is found right at the position where
                    // decoding stopped. A frame whose footer does not line up is dropped without
                    // any log entry.
                    if (this.CheckFooter(data, index))
                    {
                        // ?.Invoke makes a missing handler a no-op. This matters after Dispose,
                        // which sets ReceivedEvent to null.
                        this.ReceivedEvent?.Invoke(this.IpAddress, item);
                    }
                }
                else
                {
                    Logger.Info(this.LogType, $"ReceiveInfo : Decoded item is null on {IpAddress}, type is {CommandEventTypeEnum}.");
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while decoding, such as an index running past the buffer,
                // is logged together with the received length and then swallowed. The receive loop
                // in the base class therefore never sees it.
                Logger.Error(this.LogType, $"ReceiveInfo : Error while decoding info Transport on {IpAddress} (Last type is {CommandEventTypeEnum}), message count 1, receive length {data.RealLength}.", ex);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // The handler is cleared before the base disposal runs. A Decode that is still in
            // flight then raises no event to a subscriber that has already been torn down.
            this.ReceivedEvent = null;
            // _msgARE is signalled before the base class disposes.
            this._msgARE.Set();
            base.Dispose();

            Logger.Info(this.LogType, "DisposeSource. " + IpAddress);
        }

        /// <summary>
        /// 开始TGA导入
        /// </summary>
        public bool StartImportTGA(Guid commandId, Guid taskId, CnlID cnlId, TrainTypeEnum trainType)
        {
            try
            {
                var outList = new List<byte>();
                // Every command opens with this header struct, serialized by StructToBytes. Here
                // cnl carries the caller's channel, while several of the later commands send 0.
                Datas.SBaseCmd cmd = new() { StartMark = 0x49344449, cnl = (int)cnlId, cmdType = CommandTypeEnum.StartImportTGA_27 };
                outList.AddRange(cmd.StructToBytes());

                var taskIdBytes = taskId.ToByteArray();
                // Guid.ToByteArray always returns 16 bytes, so this field is always 16. It is
                // written as an int here and as a uint below, but both are 4 bytes on the wire.
                outList.AddRange(BitConverter.GetBytes(taskIdBytes.Length));

                var commandIdBytes = commandId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes((uint)commandIdBytes.Length));

                // The train type is written as three consecutive 4-byte fields, all holding the
                // same value.
                outList.AddRange(BitConverter.GetBytes((uint)trainType));
                outList.AddRange(BitConverter.GetBytes((uint)trainType));
                outList.AddRange(BitConverter.GetBytes((uint)trainType));

                // Bodies follow in the same order as their length fields, task id then command id.
                outList.AddRange(taskIdBytes);
                outList.AddRange(commandIdBytes);

                // This 4-byte end mark closes every frame built in this class. BitConverter writes
                // it in the host's byte order, like all the other integer fields.
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                // true below means the bytes were handed to SendMsg without an exception. It does
                // not mean the far end accepted the command.
                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"StartImportTGA success. CommandId: {commandId}, TaskId: {taskId}, CnlId: {cnlId}");

                return true;
            }
            catch (Exception ex)
            {
                //加入错误堆栈信息(记录了时哪一步错了)
                Logger.Error(this.LogType, $"StartImportTGA error", ex);
            }
            return false;
        }

        /// <summary>
        /// TGA文件导入
        /// </summary>
        public bool ImportTGAFile(Guid commandId, Guid taskId, CnlID cnlId, string tgaId, in byte[] frame)
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd cmd = new() { StartMark = 0x49344449, cnl = (int)cnlId, cmdType = CommandTypeEnum.ImportTGAFile_28 };
                outList.AddRange(cmd.StructToBytes());

                var taskIdBytes = taskId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes(taskIdBytes.Length));

                // The TGA id is encoded with Encoding.Unicode, unlike the ASCII strings used by
                // the other commands. Its length field is the count of encoded bytes, not the
                // count of characters.
                var tgaIdBytes = tgaId.StringToBytes(Encoding.Unicode);
                outList.AddRange(BitConverter.GetBytes((uint)tgaIdBytes.Length));

                var commandIdBytes = commandId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes((uint)commandIdBytes.Length));

                // The order of the length fields is task id, tga id, command id, frame. The bodies
                // follow as task id, tga id, frame, command id, so the frame bytes sit before the
                // command id.
                outList.AddRange(BitConverter.GetBytes(frame.Length));

                outList.AddRange(taskIdBytes);

                outList.AddRange(tgaIdBytes);

                outList.AddRange(frame);

                outList.AddRange(commandIdBytes);

                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"ImportTGAFile success. CommandId: {commandId}, TaskId: {taskId}, CnlId: {cnlId}, TgaId: {tgaId}, FrameSize: {frame.Length}");

                return true;
            }
            catch (Exception ex)
            {
                //加入错误堆栈信息(记录了时哪一步错了)
                Logger.Error(this.LogType, $"ImportTGAFile error", ex);
            }
            return false;
        }

        /// <summary>
        /// StopImportTGA
        /// </summary>
        public bool StopImportTGA(Guid commandId, Guid taskId, CnlID cnlId)
        {
            try
            {
                var outList = new List<byte>();
                // This frame has the same layout as StartImportTGA without the three train type
                // fields: header, two 16-byte length fields, task id, command id, end mark.
                Datas.SBaseCmd cmd = new() { StartMark = 0x49344449, cnl = (int)cnlId, cmdType = CommandTypeEnum.StopImportTGA_29 };
                outList.AddRange(cmd.StructToBytes());

                var taskIdBytes = taskId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes(taskIdBytes.Length));

                var commandIdBytes = commandId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes((uint)commandIdBytes.Length));

                outList.AddRange(taskIdBytes);
                outList.AddRange(commandIdBytes);

                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"StopImportTGA success. CommandId: {commandId}, TaskId: {taskId}, CnlId: {cnlId}");

                return true;
            }
            catch (Exception ex)
            {
                //加入错误堆栈信息(记录了时哪一步错了)
                Logger.Error(this.LogType, $"StopImportTGA error", ex);
            }
            return false;
        }

        /// <summary>
        /// Get Thumbnail 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool GetThumbnail(Datas.SBE_GetThumbnail param)
        {
            try
            {
                // The whole request comes from the caller as one struct. It is serialized as is,
                // with no header or end mark added here, so the struct itself must already carry
                // any framing it needs.
                var outList = param.StructToBytes();
                base.SendMsg(outList);

                Logger.Info(this.LogType, $"call GetThumbnail");
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"GetThumbnail error", ex);
            }

            return false;
        }

        /// <summary>
        /// 创建保护时间
        /// </summary>
        /// <param name="commandId"></param>
        /// <param name="trainType"></param>
        /// <param name="camId"></param>
        /// <param name="frameIn"></param>
        /// <param name="frameOut"></param>
        /// <returns></returns>
        public bool CreateProtection(Guid commandId, TrainTypeEnum trainType, CamID camId, ulong frameIn, ulong frameOut,
                                      Guid protectionID,  string name = "CreateProtection")
        {
            try
            {
                // Only a range whose in-frame is strictly below its out-frame is sent. For
                // example, in 100 and out 250 goes out, while 250 and 250 is rejected. A rejected
                // range is logged and returns false without sending anything.
                if (frameIn < frameOut)
                {
                    var outList = new List<byte>();
                    Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.CreateProtection_12 };
                    outList.AddRange(sendCmd.StructToBytes());
                    outList.AddRange(BitConverter.GetBytes((uint)trainType));
                    outList.AddRange(BitConverter.GetBytes((uint)camId));
                    // frameIn and frameOut are ulong, so each takes 8 bytes, whereas trainType and
                    // camId take 4 bytes each.
                    outList.AddRange(BitConverter.GetBytes(frameIn));
                    outList.AddRange(BitConverter.GetBytes(frameOut));
                    // Explicit 16-byte length fields come before each GUID body in this frame: the
                    // protection id here and the command id further down.
                    outList.AddRange(BitConverter.GetBytes((uint)16));
                    outList.AddRange(protectionID.ToByteArray());
                    // The stamp uses the local clock when the command is built, read once. The year
                    // goes out as a short and the other fields as single bytes.
                    var now = DateTime.Now;
                    Datas.ProtectionDate protectionDate = new() { year = (short)now.Year, month = (byte)now.Month, day = (byte)now.Day,
                        hour = (byte)now.Hour, minute = (byte)now.Minute, second = (byte)now.Second };
                    outList.AddRange(protectionDate.StructToBytes());
                    var nameTemp = name.StringToBytes(Encoding.ASCII);
                    // The name always fills a fixed 255-byte field padded with zeros. The default
                    // "CreateProtection" fills bytes 0 to 15 and leaves 239 zero bytes. An encoded
                    // name longer than 255 bytes makes CopyTo throw, and the method then returns
                    // false.
                    var nameAll = new byte[255];
                    nameTemp.CopyTo(nameAll, 0);
                    outList.AddRange(nameAll);
                    // A single byte is written here, not a 4-byte field, and no comment bytes
                    // follow it.
                    outList.Add(0);// comments length
                    outList.AddRange(BitConverter.GetBytes((uint)16));
                    outList.AddRange(commandId.ToByteArray());
                    outList.AddRange(BitConverter.GetBytes(0x4F344449));

                    base.SendMsg(outList.ToArray());

                    Logger.Info(this.LogType, $"call CreateProtection");
                    return true;
                }
                else
                {
                    Logger.Error(this.LogType, $"call CreateProtection, frameIn < frameOut");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"CreateProtection error", ex);
            }

            return false;
        }

        /// <summary>
        /// 删除保护时间
        /// </summary>
        /// <param name="commandId"></param>
        /// <param name="protectId"></param>
        /// <returns></returns>
        public bool DeleteProtection(Guid commandId, Guid protectId)
        {
            try
            {
                var outList = new List<byte>();
                // The channel is 0. The frame carries the protection id and then the command id,
                // each preceded by its own 16-byte length field.
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.DeleteProtection_13 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(protectId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(commandId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call DeleteProtection");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"DeleteProtection error", ex);
            }

            return false;
        }

        /// <summary>
        /// 请求获取所有聚焦保护
        /// </summary>
        /// <param name="commandId"></param>
        /// <returns></returns>
        public bool GetAllProtection(Guid commandId)
        {
            try
            {
                var outList = new List<byte>();
                // This is the smallest GUID-carrying frame: header, a length of 16, the command id
                // and the end mark.
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.GetAllProtection_15 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(commandId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call GetAllProtection");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"GetAllProtection error", ex);
            }

            return false;
        }

        /// <summary>
        /// 请求删除所有聚焦保护
        /// </summary>
        public bool DeleteAllProtection(Guid commandId)
        {
            try
            {
                var outList = new List<byte>();
                // This frame has the same layout as GetAllProtection and differs only in its
                // command type.
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.DeleteAllProtection_14 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(commandId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call DeleteAllProtection");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"DeleteAllProtection error", ex);
            }

            return false;
        }

        /// <summary>
        /// Sends a key and a string value. Both length fields come from the character counts of the
        /// strings, and both bodies follow as ASCII bytes. For example, key "k1" and value "abc"
        /// give length fields 2 and 3, then 5 body bytes. A null key or value throws and yields
        /// false.
        /// </summary>
        public bool SetCustomInfo(string key, string value)
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.SetCustomInfo_51 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes(key.Length));
                outList.AddRange(BitConverter.GetBytes(value.Length));
                outList.AddRange(key.StringToBytes(Encoding.ASCII));
                outList.AddRange(value.StringToBytes(Encoding.ASCII));
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call SetCustomInfo");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"SetCustomInfo error", ex);
            }

            return false;
        }
        /// <summary>
        /// This overload shares the command type and layout of the string overload. The value body
        /// is copied raw, and its length field is the array length.
        /// </summary>
        public bool SetCustomInfo(string key, in byte[] value)
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.SetCustomInfo_51 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes(key.Length));
                outList.AddRange(BitConverter.GetBytes(value.Length));
                outList.AddRange(key.StringToBytes(Encoding.ASCII));
                outList.AddRange(value);
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call SetCustomInfo");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"SetCustomInfo error", ex);
            }

            return false;
        }

        /// <summary>
        /// Requests the value stored under key. tag is sent the same way as the value in
        /// SetCustomInfo. The default "refBox" gives a tag length field of 6.
        /// </summary>
        public bool GetCustomInfo(string key, string tag = "refBox")
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.GetCustomInfo_52 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes(key.Length));
                outList.AddRange(BitConverter.GetBytes(tag.Length));
                outList.AddRange(key.StringToBytes(Encoding.ASCII));
                outList.AddRange(tag.StringToBytes(Encoding.ASCII));
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call GetCustomInfo");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"GetCustomInfo error", ex);
            }

            return false;
        }

        /// <summary>
        /// 素材上传
        /// </summary>
        /// <param name="commandId"></param>
        /// <param name="fileName"></param>
        /// <param name="importType"> 0 input source, 1 input file</param>
        /// <returns></returns>
        public bool ImportClip(Guid commandId, string fileName, byte importType = 0)
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.ImportClip_43 };
                outList.AddRange(sendCmd.StructToBytes());
                // The import type is a single byte and comes before both length fields. The
                // parameter docs give 0 as input source and 1 as input file.
                outList.Add(importType);
                var fileNameTemp = fileName.StringToBytes(Encoding.ASCII);
                // The file name length is the count of encoded bytes, followed by a length of 16
                // for the command id. The bodies then come in that same order. For example,
                // "a.mxf" gives length fields 5 and 16, then 5 name bytes and 16 id bytes.
                outList.AddRange(BitConverter.GetBytes((uint)fileNameTemp.Length));
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(fileNameTemp);
                outList.AddRange(commandId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call ImportClip");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"ImportClip error", ex);
            }

            return false;
        }

        public bool StopImportClip(Guid commandId)
        {
            try
            {
                var outList = new List<byte>();
                // Unlike the other command types used here, this one has no number in its name.
                // The frame is header, a length of 16, the command id and the end mark.
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.StopImportClip };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(commandId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call StopImportClip");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"StopImportClip error", ex);
            }

            return false;
        }

        /// <summary>
        /// GFX 预加载，保证切至TGA的时候已经将tga加载好了
        /// </summary>
        /// <param name="commandId"></param>
        /// <param name="taskId"></param>
        /// <param name="cnlId"></param>
        /// <param name="tgaChannel"></param>
        /// <returns></returns>
        public bool ProloadGFX(Guid commandId, Guid taskId, CnlID cnlId, TgaChannelEnum tgaChannel)
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd cmd = new() { StartMark = 0x49344449, cnl = (int)cnlId, cmdType = CommandTypeEnum.ProloadGFX_30 };
                outList.AddRange(cmd.StructToBytes());
                // The TGA channel goes out as one byte right after the header, ahead of the task
                // id and command id lengths. This only holds values that fit in a byte.
                outList.Add((byte)tgaChannel);

                var taskIdBytes = taskId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes(taskIdBytes.Length));

                var commandIdBytes = commandId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes((uint)commandIdBytes.Length));

                outList.AddRange(taskIdBytes);
                outList.AddRange(commandIdBytes);

                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());
                Logger.Info(this.LogType, $"call ProloadGFX");
                return true;
            }
            catch (Exception ex)
            {
                //加入错误堆栈信息(记录了时哪一步错了)
                Logger.Error(this.LogType, $"ProloadGFX error", ex);
            }
            return false;
        }

        public bool GetTimeID(CnlID cnlId,CamID camId, in Datas.GetTimeIDRequest getTimeIdRequest, Guid commandId)
        {
            try
            {
                var outList = new List<byte>();
                // The frame is header, camera id as 4 bytes, the caller's request struct
                // serialized as is, then the command id with its length field. The in parameter
                // passes the struct by reference without letting this method change it.
                Datas.SBaseCmd cmd = new Datas.SBaseCmd() { StartMark = 0x49344449, cnl = (int)cnlId, cmdType = CommandTypeEnum.GetTimeIDByFrame_65 };
                outList.AddRange(cmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes((uint)camId));
                outList.AddRange(getTimeIdRequest.StructToBytes());
 
                var commandIdBytes = commandId.ToByteArray();
                outList.AddRange(BitConverter.GetBytes((uint)commandIdBytes.Length));
                outList.AddRange(commandIdBytes);
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());
                Logger.Info(this.LogType, $"call GetTimeID");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"GetTimeID error", ex);
            }
            return false;
        }
   
        public bool DeinterlacePGM(CnlID cnlId, bool isDeinterlacePGM) 
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd cmd = new Datas.SBaseCmd() { StartMark = 0x49344449, cnl = (int)cnlId, cmdType = CommandTypeEnum.DeinterlacePGM_76 };
                outList.AddRange(cmd.StructToBytes());

                // The flag is sent as one byte, 1 for true and 0 for false. Apart from the header
                // and end mark, it is the only payload of this frame.
                outList.Add(isDeinterlacePGM ? (byte)1 : (byte)0);
                
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());
                Logger.Info(this.LogType, $"call DeinterlacePGM");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"DeinterlacePGM error", ex);
            }
            return false;
        }

        public bool SetAudioConfig(byte[] value)
        {
            try
            {
                var outList = new List<byte>();
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cnl = 0, cmdType = CommandTypeEnum.SetAudioConfig_32 };
                outList.AddRange(sendCmd.StructToBytes());
                // The configuration bytes are opaque here: a 4-byte length and then the raw bytes.
                // A null array throws and yields false.
                outList.AddRange(BitConverter.GetBytes(value.Length));
                outList.AddRange(value);
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());

                Logger.Info(this.LogType, $"call SetAudioConfig");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"SetAudioConfig error", ex);
            }

            return false;
        }

        /// <summary>
        /// 请求E2E Delay Test Pattern(开始/停止)
        /// </summary>
        /// <param name="isStart">是否开始测试</param>
        /// <param name="inputCamID">需要进行E2E测试的视频的摄像机ID</param>
        /// <param name="analyseCamID">分析E2E测试的画面的摄像机ID</param>
        public bool RequireE2EDelayTestPattern(bool isStart, CamID inputCamID, CamID analyseCamID)
        {
            try
            {
                var outList = new List<byte>();
                // cnl is not set in this initializer, unlike the other headers in this class, so
                // it goes out with its default value.
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cmdType = CommandTypeEnum.SetE2EDelayTestPattern_142 };
                outList.AddRange(sendCmd.StructToBytes());
                // The frame is a one-byte start or stop flag, then the input camera id and the
                // analysing camera id as 4 bytes each.
                outList.Add(isStart ? (byte)1 : (byte)0);
                outList.AddRange(BitConverter.GetBytes((uint)inputCamID));
                outList.AddRange(BitConverter.GetBytes((uint)analyseCamID));
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());
                Logger.Info(this.LogType, $"call RequireE2EDelayTestPattern");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"RequireE2EDelayTestPattern error", ex);
            }
            return false;
        }

        /// <summary>
        /// 请求获取E2E Delay Test Pattern准备状态结果
        /// </summary>
        /// <param name="analyseCamId">分析相机ID</param>
        /// <param name="messageId">消息ID</param>
        public bool RequireE2EDelayTestPatternResult(CamID analyseCamId, Guid messageId)
        {
            try
            {
                var outList = new List<byte>();
                // As in the previous command, cnl keeps its default value. The message id is sent
                // with a 16-byte length field after the analysing camera id.
                Datas.SBaseCmd sendCmd = new() { StartMark = 0x49344449, cmdType = CommandTypeEnum.GetE2EDelayTestPatternReady_143 };
                outList.AddRange(sendCmd.StructToBytes());
                outList.AddRange(BitConverter.GetBytes((uint)analyseCamId));
                outList.AddRange(BitConverter.GetBytes((uint)16));
                outList.AddRange(messageId.ToByteArray());
                outList.AddRange(BitConverter.GetBytes(0x4F344449));

                base.SendMsg(outList.ToArray());
                Logger.Info(this.LogType, $"call RequireE2EDelayTestPatternResult");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(this.LogType, $"RequireE2EDelayTestPatternResult error", ex);
            }
            return false;
        }
    }
}
