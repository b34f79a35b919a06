/*
 * Builds binary command messages for an export back end, sends them over a TCP connection, and
 * turns incoming messages into callbacks. Each command method fills a List<byte> in the same
 * shape: an SBaseCmd header with a fixed start mark and a command type, a command-specific body,
 * and a fixed trailing constant. The finished array is then passed to the inherited SendMsg.
 * Incoming buffers reach the overridden Decode, which decodes one object and raises ReceivedEvent
 * only if the footer check after it passes. Every command method catches all exceptions, logs them
 * to the per-address log and returns false.
 */
using Backend.Network.ProtocolSdk;
using static Lib.Network.Datas;
using Lib.Framework;
using Lib.NetworkEngine;
using Lib.Serialize;
using System;
using System.Collections.Generic;
using System.Text;
using Logger = Lib.Log.Logger;

namespace Lib.Network.Tcp;

/// <summary>
/// Each instance talks to one back-end address on the fixed port 27104 and writes to its own log
/// file.
/// </summary>
public sealed class TcpExport : TcpMessageBase
{
    /// <summary>
    /// Raised from Decode with this instance's IpAddress and the decoded object; Dispose sets it to
    /// null.
    /// </summary>
    public InfoControlerDelegate? ReceivedEvent { get; set; }

    /// <summary>
    /// The arguments reach the base in a different order than they are declared here: bufferSize,
    /// refreshRate, cycleSize. The port is not a parameter, and LogType folds address and port into
    /// a log name of the form TcpExport_&lt;address&gt;_27104.log.
    /// </summary>
    public TcpExport(string ipAddress, int refreshRate, int bufferSize = 5, int cycleSize = 50)
        : base(bufferSize, refreshRate, cycleSize)
    {
        InfoSizeBuffer = new byte[8];
        IpAddress = ipAddress;
        Port = 27104;
        LogType = $"TcpExport_{ipAddress}_{Port}.log";

        Logger.Info(LogType, "-----------------------------------Init TcpExport-----------------------------------");
    }

    protected override void Decode(BufferData data)
    {
        // CallBackConverter.Decode advances startIndex past the bytes it consumed, so CheckFooter
        // receives the offset right after the decoded object.
        int startIndex = 0;
        try
        {
            var msgObj = CallBackConverter.Decode(data.Buffer, ref startIndex);
            if (msgObj != null)
            {
                // A decoded object that fails CheckFooter is dropped without a log entry, unlike
                // the null case below.
                if (CheckFooter(data, startIndex))
                    ReceivedEvent?.Invoke(IpAddress, msgObj);
            }
            else
            {
                Logger.Info(LogType, $"ReceiveInfo : Decoded item is null on {IpAddress}, type is {CommandEventTypeEnum}.");
            }
        }
        catch (Exception e)
        {
            // Decode failures are logged with the received length and do not leave this method.
            Logger.Error(LogType, $"ReceiveInfo : Error while decoding info Transport on {IpAddress} (Last type is {CommandEventTypeEnum}), message count 1, receive length {data.RealLength}.", e);
        }
    }

    public override void Dispose()
    {
        // Subscribers are dropped before _msgARE is signalled and the base is disposed, so a
        // Decode finishing during teardown invokes nothing.
        ReceivedEvent = null;
        _msgARE.Set();
        base.Dispose();
        Logger.Info(LogType, "DisposeSource. " + IpAddress);
    }

    /// <summary>
    /// Sends one EXPORT_CLIP command. It returns true once SendMsg returns without throwing,
    /// because the SendMsg result is not checked here, unlike in SetExportLogo. Any exception, for
    /// example from a null audioCamMap or audioMap, is logged and gives false.
    /// </summary>
    public bool ExportClip(Guid taskId, string filePath, CamID camId, long timeIn, long timeOut, int gop, int bitrate,
        FileTypeEnum fileType, NetDriverEnum netDriver, AudioType audioType, AudioPreset audioPreset,
        CamID[] audioCamMap, byte[] audioMap, uint audioCount, uint audioBitSample, ExportPostion exportPostion,
        int audioPort, int videoPort, string clipId, string clipName, string timeIns, string timeOuts, string duration, string keywords, bool isBurnOnTimeCode, 
        byte nslsmspeed,
        int slsmaudiomodel)
    {
        try
        {
            var buffer = new List<byte>();
            SBaseCmd sBaseCmd = new()
            {
                StartMark = 1228162121,
                cnl = 0,
                cmdType = CommandTypeEnum.EXPORT_CLIP,
            };
            buffer.AddRange(sBaseCmd.StructToBytes());
            // The fixed-width fields follow in this exact order. Each BitConverter call writes the
            // full width of its type in host byte order, so the casts set the field sizes: 4 bytes
            // for camId and 8 each for timeIn and timeOut.
            buffer.AddRange(BitConverter.GetBytes((uint)camId));
            buffer.Add((byte)netDriver);
            buffer.Add((byte)fileType);
            buffer.AddRange(BitConverter.GetBytes(timeIn));
            buffer.AddRange(BitConverter.GetBytes(timeOut));
            buffer.AddRange(BitConverter.GetBytes(gop));
            buffer.AddRange(BitConverter.GetBytes(bitrate));
            // Only ExportPostion.Local maps to 1; every other value becomes 0.
            buffer.Add((byte)(exportPostion == ExportPostion.Local ? 1 : 0));
            buffer.AddRange(BitConverter.GetBytes(audioPort));
            buffer.AddRange(BitConverter.GetBytes(videoPort));
            buffer.Add((byte)audioType);
            buffer.AddRange(BitConverter.GetBytes((int)audioPreset));
            buffer.AddRange(BitConverter.GetBytes(audioCount));
            buffer.AddRange(BitConverter.GetBytes(audioBitSample));
            // Writes one 4-byte entry per audioCamMap element, then audioMap as raw bytes, with no
            // count written before either.
            foreach (var camid in audioCamMap)
            {
                buffer.AddRange(BitConverter.GetBytes((uint)camid));
            }
            buffer.AddRange(audioMap);
            // Eight 4-byte slots (32 bytes), where slot i first holds the int i, so slot 0 starts
            // as four zero bytes. Byte 0 becomes 1 when burning the time code. Byte 1 takes
            // slsmaudiomodel as a byte, but only when nslsmspeed is above 1. Example: burn on,
            // nslsmspeed 2, model 3 gives slot 0 bytes 1,3,0,0; with nslsmspeed 1 they stay
            // 1,0,0,0.
            List<byte> flagBlock = new List<byte>();
            for (int i = 0; i < 8; i++)
            {
                flagBlock.AddRange(BitConverter.GetBytes(i));
            }
            if (isBurnOnTimeCode)
                flagBlock[0] = 1;

            if (nslsmspeed> 1)
                flagBlock[1] = (byte)slsmaudiomodel;

            buffer.AddRange(flagBlock);
            // The path, clip name and keywords use Encoding.Unicode (UTF-16). The clip id and the
            // three time strings use ASCII.
            var filePathBytes = filePath.StringToBytes(Encoding.Unicode);
            var clipIdBytes = clipId.StringToBytes(Encoding.ASCII);
            var clipNameBytes = clipName.StringToBytes(Encoding.Unicode);
            var timeInsBytes = timeIns.StringToBytes(Encoding.ASCII);
            var timeOutsBytes = timeOuts.StringToBytes(Encoding.ASCII);
            var durationBytes = duration.StringToBytes(Encoding.ASCII);
            var keywordsBytes = keywords.StringToBytes(Encoding.Unicode);
            // A new random GUID is made on every call, so two otherwise identical commands still
            // differ in these 16 bytes.
            var guidBytes = Guid.NewGuid().ToByteArray();
            // Ten 4-byte length fields come before the variable data, in the same order as the
            // bodies written after them. They are: path length, 16 for taskId, a 0 slot with no
            // body, then clip id, name, timeIns, timeOuts, duration, keywords and the 16-byte
            // GUID.
            buffer.AddRange(BitConverter.GetBytes(filePathBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(16));
            buffer.AddRange(BitConverter.GetBytes(0));
            buffer.AddRange(BitConverter.GetBytes(clipIdBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(clipNameBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(timeInsBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(timeOutsBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(durationBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(keywordsBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(guidBytes.Length));
            buffer.AddRange(filePathBytes);
            buffer.AddRange(taskId.ToByteArray());
            buffer.AddRange(clipIdBytes);
            buffer.AddRange(clipNameBytes);
            buffer.AddRange(timeInsBytes);
            buffer.AddRange(timeOutsBytes);
            buffer.AddRange(durationBytes);
            buffer.AddRange(keywordsBytes);
            buffer.AddRange(guidBytes);
            // This trailing constant ends every command in this class.
            buffer.AddRange(BitConverter.GetBytes(1328825417));

            SendMsg(buffer.ToArray());
            // The log line is written only after SendMsg returns, so it means the send call
            // completed, not that the back end accepted the command.
            Logger.Info(LogType, $"Call ExportClip, had sent the cmd to BE. task id: {taskId}, " +
                $"filePath: {filePath.Trim0()}, channel: {camId}, timeIn: {timeIn}, timeOut: {timeOut}," +
                $" gop: {gop}, bitrate: {bitrate}, fileType: {fileType}, netDriver: {netDriver}, audioType: {audioType}, audioCount: {audioCount}, clipid: {clipId}," +
                $"clipName: {clipName},timeInS: {timeIns},timeOuts: {timeOuts},timeDuration: {duration},keywords: {keywords}");

            return true;
        }
        catch (Exception e)
        {
            Logger.Error(LogType, "ExportClip error", e);
        }

        return false;
    }

    /// <summary>
    /// Sends one EXPORT_ELEMENTS command that covers all of parameter.elements. It succeeds or
    /// fails under the same rule as ExportClip.
    /// </summary>
    public bool ExportClipsToOne(ExportElementsParameter parameter)
    {
        try
        {
            var buffer = new List<byte>();
            SBaseCmd sBaseCmd = new()
            {
                StartMark = 1228162121,
                cnl = 0,
                cmdType = CommandTypeEnum.EXPORT_ELEMENTS,
            };
            buffer.AddRange(sBaseCmd.StructToBytes());
            buffer.Add((byte)parameter.filetype);
            buffer.AddRange(BitConverter.GetBytes(parameter.dwGopValue));
            buffer.AddRange(BitConverter.GetBytes(parameter.dwCompressionRate));
            buffer.Add((byte)(parameter.ExportPostion == ExportPostion.Local ? 1 : 0));
            buffer.AddRange(BitConverter.GetBytes(parameter.dwDataPortA));
            buffer.AddRange(BitConverter.GetBytes(parameter.dwDataPortV));
            var burnTimeCode = (byte)(parameter.isBurnOnTimeCode ? 1 : 0);
            // Builds the same 32-byte flag block as ExportClip, but bytes 0 and 1 of slot 0 are
            // set on every call, with no speed condition. Example: burn off and slsmaudiomodel 2
            // give slot 0 bytes 0,2,0,0.
            for (var i=0;i<8;i++)
            {
                var slot = BitConverter.GetBytes(i);
                if (i == 0)
                {
                    slot[0] = burnTimeCode;
                    slot[1] = (byte)parameter.slsmaudiomodel;
                }
                buffer.AddRange(slot);
            }
            buffer.AddRange(BitConverter.GetBytes(parameter.audioCount));
            buffer.AddRange(BitConverter.GetBytes(parameter.audioBitSample));
            var pathBytes = parameter.path.StringToBytes(Encoding.Unicode);
            var clipIdBytes = parameter.clipId.StringToBytes(Encoding.ASCII);
            var plsIdBytes = parameter.plsId.StringToBytes(Encoding.ASCII);
            var clipNameBytes = parameter.clipName.StringToBytes(Encoding.Unicode);
            var timeInsBytes = parameter.timeIns.StringToBytes(Encoding.ASCII);
            var timeOutsBytes = parameter.timeOuts.StringToBytes(Encoding.ASCII);
            var timeDurationBytes = parameter.timeDuration.StringToBytes(Encoding.ASCII);
            var keywordsBytes = parameter.keywords.StringToBytes(Encoding.Unicode);
            var guidBytes = Guid.NewGuid().ToByteArray();
            // Eleven 4-byte fields. The fourth holds plstItemCount, which is an item count rather
            // than a byte length; it is written as given, independent of elements.Length.
            buffer.AddRange(BitConverter.GetBytes(pathBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(16u));
            buffer.AddRange(BitConverter.GetBytes(plsIdBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(parameter.plstItemCount));
            buffer.AddRange(BitConverter.GetBytes(clipIdBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(clipNameBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(timeInsBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(timeOutsBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(timeDurationBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(keywordsBytes.Length));
            buffer.AddRange(BitConverter.GetBytes(guidBytes.Length));
            buffer.AddRange(pathBytes);
            buffer.AddRange(parameter.TaskGuid.ToByteArray());
            buffer.AddRange(plsIdBytes);
            // Each element is a 57-byte fixed record: 12 bytes for camera and speed, 32 for the
            // times and durations, 8 for the effect types, 1 for the audio type and 4 for the
            // preset. It is followed by 4 bytes per audioCameraMap entry and the raw audioFileMap.
            // For example, two mapped cameras and a 2-byte map give 57+8+2 = 67 bytes. No record
            // has a length prefix.
            foreach (var element in parameter.elements)
            {
                buffer.AddRange(BitConverter.GetBytes((uint)element.CamId));
                buffer.AddRange(BitConverter.GetBytes(element.speedN));
                buffer.AddRange(BitConverter.GetBytes(element.speedD));
                buffer.AddRange(BitConverter.GetBytes(element.timeIn));
                buffer.AddRange(BitConverter.GetBytes(element.timeOut));
                buffer.AddRange(BitConverter.GetBytes(element.videoeffectduration));
                buffer.AddRange(BitConverter.GetBytes(element.audioeffectduration));
                buffer.AddRange(BitConverter.GetBytes((uint)element.videoeffecttype));
                buffer.AddRange(BitConverter.GetBytes((uint)element.audioeffecttype));
                buffer.Add((byte)element.exportAudioType);
                buffer.AddRange(BitConverter.GetBytes((int)element.audiopreset));
                foreach (var camid in element.audioCameraMap)
                {
                    buffer.AddRange(BitConverter.GetBytes((int)camid));
                }
                buffer.AddRange(element.audioFileMap);
            }
            // The remaining strings and the GUID follow the element records, in the order of their
            // length fields.
            buffer.AddRange(clipIdBytes);
            buffer.AddRange(clipNameBytes);
            buffer.AddRange(timeInsBytes);
            buffer.AddRange(timeOutsBytes);
            buffer.AddRange(timeDurationBytes);
            buffer.AddRange(keywordsBytes);
            buffer.AddRange(guidBytes);
            buffer.AddRange(BitConverter.GetBytes(1328825417));

            SendMsg(buffer.ToArray());
            Logger.Info(LogType, $"Call ExportClipsToOne, parameter: {parameter.ToJson(false)}");

            return true;
        }
        catch (Exception e)
        {
            Logger.Error(LogType, "ExportClipsToOne error", e);
        }

        return false;
    }

    /// <summary>
    /// Sends EXPORT_STOP for the export given by clipId. After the header come the camera (4
    /// bytes), a length of 16, the 16 GUID bytes and the trailer, 28 body bytes in all.
    /// </summary>
    public bool StopExportClip(Guid clipId, CamID camId)
    {
        try
        {
            var buffer = new List<byte>();
            SBaseCmd sBaseCmd = new()
            {
                StartMark = 1228162121,
                cnl = 0,
                cmdType = CommandTypeEnum.EXPORT_STOP
            };
            buffer.AddRange(sBaseCmd.StructToBytes());
            buffer.AddRange(BitConverter.GetBytes((uint)camId));
            buffer.AddRange(BitConverter.GetBytes(16));
            buffer.AddRange(clipId.ToByteArray());
            buffer.AddRange(BitConverter.GetBytes(1328825417));

            SendMsg(buffer.ToArray());
            Logger.Info(LogType, $"call StopExportClip. task id: {clipId}, camId: {camId}");

            return true;
        }
        catch (Exception e)
        {
            Logger.Error(LogType, "StopExportClip error", e);
        }

        return false;
    }

    /// <summary>
    /// Uses the same layout as StopExportClip; only the command type differs.
    /// </summary>
    public bool StopExportClipAtOnce(Guid clipId, CamID camId)
    {
        try
        {
            var buffer = new List<byte>();
            SBaseCmd sBaseCmd = new()
            {
                StartMark = 1228162121,
                cnl = 0,
                cmdType = CommandTypeEnum.STOP_EXPORT_AT_ONCE
            };
            buffer.AddRange(sBaseCmd.StructToBytes());
            buffer.AddRange(BitConverter.GetBytes((uint)camId));
            buffer.AddRange(BitConverter.GetBytes(16));
            buffer.AddRange(clipId.ToByteArray());
            buffer.AddRange(BitConverter.GetBytes(1328825417));

            SendMsg(buffer.ToArray());
            Logger.Info(LogType, $"call StopExportClipAtOnce. task id: {clipId}, camId: {camId}");

            return true;
        }
        catch (Exception e)
        {
            Logger.Error(LogType, "StopExportClipAtOnce error", e);
        }

        return false;
    }

    /// <summary>
    /// Sends the logo settings struct, then a 4-byte picture length and the picture bytes. This is
    /// the only command here whose result depends on SendMsg: it returns true only when more than
    /// zero bytes were reported sent.
    /// </summary>
    public bool SetExportLogo(in SBE_LogoSetting logoSetting, byte[] picBytes)
    {
        try
        {
            var buffer = new List<byte>();
            SBaseCmd sBaseCmd = new()
            {
                StartMark = 1228162121,
                cnl = 0,
                cmdType = CommandTypeEnum.EXPORT_SET_LOGO
            };
            buffer.AddRange(sBaseCmd.StructToBytes());
            buffer.AddRange(logoSetting.StructToBytes());
            // The length prefix carries the picture size; an empty array sends a length of 0 and
            // no picture bytes.
            buffer.AddRange(BitConverter.GetBytes((uint)picBytes.Length));
            buffer.AddRange(picBytes);
            buffer.AddRange(BitConverter.GetBytes(1328825417));

            var bytesSent = SendMsg(buffer.ToArray());
            Logger.Info(LogType, $"call SetExportLogo. picBytes length: {picBytes.Length}. bytesSent: {bytesSent}");

            return bytesSent > 0;
        }
        catch (Exception e)
        {
            Logger.Error(LogType, "SetExportLogo error", e);
        }

        return false;
    }
}

/// <summary>
/// Input for ExportClipsToOne, which writes these properties in its own order, not in declaration
/// order.
/// </summary>
public class ExportElementsParameter
{
    /// <summary>
    /// 存储格式
    /// </summary>
    public FileTypeEnum filetype { get; set; }

    /// <summary>
    /// gop size
    /// </summary>
    public uint dwGopValue { get; set; }

    /// <summary>
    /// 压缩率
    /// </summary>
    public uint dwCompressionRate { get; set; }

    /// <summary>
    /// 导出位置
    /// </summary>
    public ExportPostion ExportPostion { get; set; }

    /// <summary>
    /// 音频端口
    /// </summary>
    public uint dwDataPortA { get; set; }

    /// <summary>
    /// 视频端口
    /// </summary>
    public uint dwDataPortV { get; set; }

    /// <summary>
    /// 是否烧录时间码
    /// </summary>
    public bool isBurnOnTimeCode { get; set; }

    /// <summary>
    /// Both are written as 4-byte values right after the flag block.
    /// </summary>
    public uint audioCount { get; set; }
    public uint audioBitSample { get; set; }

    /// <summary>
    /// PlaylistItem总个数
    /// </summary>
    public uint plstItemCount { get; set; }

    /// <summary>
    /// 导出路径
    /// </summary>
    public string path { get; set; }

    /// <summary>
    /// 唯一id
    /// </summary>
    public Guid TaskGuid { get; set; }

    public string plsId { get; set; }
    /// <summary>
    /// Written in array order; a null array makes ExportClipsToOne return false.
    /// </summary>
    public ClipElement[] elements { get; set; }
    public string clipId { get; set; }
    public string clipName { get; set; }
    public string timeIns { get; set; }
    public string timeOuts { get; set; }
    public string timeDuration { get; set; }
    public string keywords { get; set; }
    public Lib.AVFormat.VideoFormat videoFormat { get; set; }
    public int pixfmt { get; set; }
    public ulong timeIn { get; set; }
    public ulong timeOut { get; set; }
    public ulong frameIn { get; set; }
    public ulong frameOut { get; set; }
    public int FullRange { get; set; }
    public byte slsmSpeed { get; set; }
    /// <summary>
    /// Truncated to a byte when sent, so 260 goes out as 4.
    /// </summary>
    public int slsmaudiomodel { get; set; }
}
/// <summary>
/// One item of an EXPORT_ELEMENTS message. ExportClipsToOne writes its properties in declaration
/// order, with each audioCameraMap entry as a 4-byte int.
/// </summary>
public class ClipElement
{
    /// <summary>
    /// 通道ID
    /// </summary>
    public CamID CamId { get; set; }

    /// <summary>
    /// 速率分子
    /// </summary>
    public int speedN { get; set; }

    /// <summary>
    /// 速率分母
    /// </summary>
    public int speedD { get; set; }

    /// <summary>
    /// 入点
    /// </summary>
    public ulong timeIn { get; set; }

    /// <summary>
    /// 出点
    /// </summary>
    public ulong timeOut { get; set; }

    /// <summary>
    /// 视频特效持续时间
    /// </summary>
    public ulong videoeffectduration { get; set; }

    /// <summary>
    /// 音频特效持续时间
    /// </summary>
    public ulong audioeffectduration { get; set; }

    /// <summary>
    /// 视频特效类型
    /// </summary>
    public PlaylistElementVideoEffectEnum videoeffecttype { get; set; }

    /// <summary>
    /// 音频特效类型
    /// </summary>
    public PlaylistElementAudioEffectEnum audioeffecttype { get; set; }

    /// <summary>
    /// 导出音频类型，对应音频单个还是多个添加到文件中
    /// </summary>
    public AudioType exportAudioType { get; set; }
    /// <summary>
    /// 导出预设
    /// </summary>
    public AudioPreset audiopreset { get; set; }

    /// <summary>
    /// 音频轨道对应通道数，对应通道位置，存储不占位的情况下每次填充0
    /// </summary>
    public CamID[] audioCameraMap { get; set; }

    /// <summary>
    /// 音频轨道位置,对应走音频通道数
    /// </summary>
    public byte[] audioFileMap { get; set; }
}
