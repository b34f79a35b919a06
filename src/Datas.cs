/*
 * Defines the fixed binary layouts exchanged over TCP. The command structs start with an SBaseCmd
 * header and end with a StopMark, and the payload and timecode structs carry neither. Each command
 * struct uses sequential layout with Pack = 1, so its bytes follow field order with no padding,
 * and its fixed-size byte buffers are declared inline with ByValArray. Each constructor writes the
 * same StartMark, a command type and, for the SBE_ commands other than audio-monitor registration,
 * a channel into the header, then sets the same StopMark, so both ends of every packet hold fixed
 * values. The TimeCode class is separate: it decodes a timecode from a byte buffer and raises
 * PropertyChanged as its fields change.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Backend.Network.ProtocolSdk;
using Lib.Framework;
using Lib.AVFormat;

namespace Lib.Network
{
    /// <summary>
    /// Serves only as a container: all wire types are nested inside it, so outside code names them
    /// as Datas.SBE_Play, Datas.Timecode and so on.
    /// </summary>
    public class Datas
    {
        #region TCP Command
        /// <summary>
        /// Sbase command
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBaseCmd
        {
            // The start flag for command.
            public int StartMark;
            
            // The channel id to send to.
            public int cnl;
            
            // The command type. Refer CommandTypeEnum.
            public CommandTypeEnum cmdType;
            /// <summary>
            /// No constructor in this file sets delayFrame, so it is sent as 0; by the 40 ms rule
            /// above, a value of 25 would mean a one-second delay.
            /// </summary>
            public int delayFrame; // 延遲正式開始的時間基數1 frame = 40ms
        }

        /// <summary>
        /// Audio-monitor registration command with parallel left and right fields: a type, an
        /// integer and a 256-byte ID buffer for each side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_RegisterAudioMonitor
        {
            public SBaseCmd header;
            public MonitorAudioType audioLeftType;
            public MonitorAudioType audioRightType;
            public int audioLeft;
            public int audioRight;
            /// <summary>
            /// ByValArray with SizeConst 256 marshals the array inline as exactly 256 bytes, so the
            /// ID buffers take fixed space inside the packet rather than being sent as a reference.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] audioLeftID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] audioRightID;
            public int StopMark;

            public SBE_RegisterAudioMonitor(int audioLeft, int audioRight, MonitorAudioType audioLeftType,
                MonitorAudioType audioRightType)
            {
                // new SBaseCmd() zeroes every header field before the initializer runs, so cnl and
                // delayFrame go out as 0 for this command.
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_RegisterAudioMonitor,
                };
                // 1328825417 is the end mark that every command struct in this file writes;
                // 1228162121 plays the same role as the start mark in each header.
                StopMark = 1328825417;

                this.audioLeftType = audioLeftType;
                this.audioRightType = audioRightType;
                this.audioLeft = audioLeft;
                this.audioRight = audioRight;
                // Only this constructor allocates the two ID buffers;
                // default(SBE_RegisterAudioMonitor) leaves them null. They start zero-filled and
                // are left for the caller to fill.
                audioLeftID = new byte[256];
                audioRightID = new byte[256];
            }
        }

        /// <summary>
        /// Send command E2E.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_E2E
        {
            public SBaseCmd header;
            public CnlID source;
            public int StopMark;

            /// <summary>
            /// The destination goes into the header's channel field and the source into the body,
            /// so the same CnlID type appears twice with different roles.
            /// </summary>
            public SBE_E2E(CnlID des, CnlID source)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)des,
                    cmdType = CommandTypeEnum.CommandType_E2E,
                };
                this.source = source;
                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// Send command play.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_Play
        {
            public SBaseCmd header;
            public int speedN;
            public int speedD;
            public int StopMark;

            /// <summary>
            /// speedN and speedD are stored exactly as passed with no range check, so a zero or
            /// negative speedD is sent unchanged.
            /// </summary>
            public SBE_Play(CnlID camId, int speedN, int speedD)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)camId,
                    cmdType = CommandTypeEnum.CommandType_Play,
                };
                this.speedN = speedN;
                this.speedD = speedD;
                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// Send command jump.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_Jump
        {
            public SBaseCmd header;
            public int frame;
            public int StopMark;

            public SBE_Jump(CnlID camId, int frame)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)camId,
                    cmdType = CommandTypeEnum.CommandType_Jump,
                };
                this.frame = frame;
                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// Send command preload.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_Preload
        {
            public SBaseCmd header;
            public UInt64 position;
            public int StopMark;

            /// <summary>
            /// The frame argument lands in the 64-bit position field, unlike SBE_Jump, whose frame
            /// is a 32-bit int.
            /// </summary>
            public SBE_Preload(CnlID camId, UInt64 frame)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)camId,
                    cmdType = CommandTypeEnum.CommandType_Preload,
                };
                this.position = frame;
                StopMark = 1328825417;
            }
        }
        #region gfx
        /// <summary>
        /// Send command GFX.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_Gfx
        {
            public SBaseCmd header;
            public TgaChannelEnum GfxChannel;
            /// <summary>
            /// A byte rather than a bool, because a bool field in a marshaled struct defaults to a
            /// 4-byte Win32 BOOL; with Pack = 1 the next int starts directly after this single
            /// byte.
            /// </summary>
            public byte isEnableGfx;
            public int fadeInDuration;
            public int fadeOutDuration;
            public int loopIn;
            public int loopOut;
            public int loopCnt;
            /// <summary>
            /// limitIn and limitOut are 8-byte longs, while the fade and loop values before them
            /// are 4-byte ints.
            /// </summary>
            public long limitIn;
            public long limitOut;
            public int StopMark;

            public SBE_Gfx(CnlID cnlId, TgaChannelEnum gfxChannel, bool isGfx)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)cnlId,
                    cmdType = CommandTypeEnum.CommandType_GFX,
                };
                this.GfxChannel = gfxChannel;
                isEnableGfx = (byte)(isGfx == true ? 1 : 0);
                // The constructor zeroes all fade, loop and limit fields; any non-zero timing has
                // to be set on the struct after construction and before it is marshaled.
                fadeInDuration = 0;
                fadeOutDuration = 0;
                loopIn = 0;
                loopOut = 0;
                loopCnt = 0;
                limitIn = 0;
                limitOut = 0;
                StopMark = 1328825417;
            }
        }
        #endregion gfx
        /// <summary>
        /// SetLoop payload, sent between the header and the end mark.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SetLoopParam
        {
            /// <summary>
            /// Payload without a header or marks; commandId is a 16-byte Guid placed between the
            /// loop mode and the 32-bit loop count.
            /// </summary>
            public LoopModeEnum loopMode;
            public Guid commandId;
            public int loopCnt;

            public SetLoopParam(LoopModeEnum loopMode, Guid commandId, int loopCnt)
            {
                this.loopMode = loopMode;
                this.commandId = commandId;
                this.loopCnt = loopCnt;
            }
        }

        #region Player Gang Param
        /// <summary>
        /// Send command PlayerGangParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PlayerGangParam
        {
            /// <summary>
            /// Another headerless payload; with Pack = 1 the single group byte follows playerID
            /// directly.
            /// </summary>
            public CnlID playerID;
            public byte group;
            public PlayerGangParam(CnlID playerId, byte g)
            {
                playerID = playerId;
                group = g;
            }
        }
        #endregion Player Gang Param

        /// <summary>
        /// Send command Gang.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_Gang
        {
            public SBaseCmd header;
            public byte group;
            public int StopMark;

            /// <summary>
            /// The group byte sits between the header and StopMark, so with Pack = 1 StopMark
            /// begins one byte after the header with no alignment gap.
            /// </summary>
            public SBE_Gang(CnlID camId, byte group)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)camId,
                    cmdType = CommandTypeEnum.CommandType_Gang,
                };
                this.group = group;
                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// Send command KeyTC.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_KeyTC
        {
            public SBaseCmd header;
            public byte isKeyTc;
            public int StopMark;

            /// <summary>
            /// isKeyTc is taken as a raw byte, so any value other than 0 or 1 is sent unchanged.
            /// </summary>
            public SBE_KeyTC(CnlID cnlId, byte isKeyTc)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)cnlId,
                    cmdType = CommandTypeEnum.CommandType_LogoSetting,
                };
                this.isKeyTc = isKeyTc;
                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// Send command Clone.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_Clone
        {
            public SBaseCmd header;
            public CnlID source;
            public byte cloneCamera;
            public int StopMark;

            /// <summary>
            /// cloneCamera is narrowed to 1 or 0 for the same one-byte reason as
            /// SBE_Gfx.isEnableGfx; the destination is the header channel and source is carried in
            /// the body.
            /// </summary>
            public SBE_Clone(CnlID des, CnlID source, bool cloneCamera)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)des,
                    cmdType = CommandTypeEnum.CommandType_Clone,
                };
                this.cloneCamera = (byte)(cloneCamera == true ? 1 : 0);
                this.source = source;
                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// Send command Set Camera
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_SetCamera
        {
            public SBaseCmd header;
            public CamID CamId;
            public int StopMark;
            /// <summary>
            /// Unlike the other channel commands, the body holds a CamID rather than a CnlID: the
            /// header names the channel and CamId names the camera for it.
            /// </summary>
            public SBE_SetCamera(CnlID des, CamID source)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)des,
                    cmdType = CommandTypeEnum.CommandType_CameraSelect,
                };
                this.CamId = source;
                StopMark = 1328825417;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_GetThumbnail
        {
            public SBaseCmd header;
            public ThumbnailType thumbnilType;
            public UInt64 frame;
            public UInt32 tagSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] tag;
            public int StopMark;
            /// <summary>
            /// tagSize is stored as passed and is not compared with the 64-byte tag buffer, which
            /// the constructor leaves zero-filled.
            /// </summary>
            public SBE_GetThumbnail(CnlID cnlId, ThumbnailType thumbnilType, UInt64 frame,
                UInt32 tagSize)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cnl = (int)cnlId,
                    cmdType = CommandTypeEnum.CommandType_GetThumbnail,
                };
                this.thumbnilType = thumbnilType;
                this.frame = frame;
                this.tagSize = tagSize;
                this.tag = new byte[64];

                StopMark = 1328825417;
            }
        }

        #region For MR
        /// <summary>
        /// Header-only command: nothing lies between the header and StopMark, and the header
        /// carries no channel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StartWork
        {
            public SBaseCmd header;

            public int StopMark;

            public SBMR_StartWork(string init)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_Start_Work,
                };

                StopMark = 1328825417;
            }
        }

        /// <summary>
        /// The SBMR_ commands that take an id carry the target as a CamID in the body; their
        /// headers leave cnl at 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StartRec
        {
            public SBaseCmd header;
            public CamID id;
            public int StopMark;
            public SBMR_StartRec(CamID id)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_StartRec,
                };

                StopMark = 1328825417;

                // Assigning id after StopMark is allowed because a struct constructor only has to
                // set every field before it returns; the byte order in the packet comes from field
                // declaration order, not assignment order.
                this.id = id;
            }
        }
        /// <summary>
        /// timeId is a 64-bit value placed directly after the CamID, with no conversion applied.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StartBackupWithTimeID
        {
            public SBaseCmd header;
            public CamID id;
            public ulong timeId;
            public int StopMark;
            public SBMR_StartBackupWithTimeID(CamID id, ulong timeId)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_StartRec_With_TimeID,
                };

                StopMark = 1328825417;

                this.id = id;
                this.timeId = timeId;
            }
        }

        /// <summary>
        /// Embeds the Timecode struct inline, so its frame-rate field and the hour, minute, second
        /// and frame bytes sit between id and StopMark.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StartRecWithTimeCode
        {
            public SBaseCmd header;
            public CamID id;
            public Timecode tc;
            public int StopMark;
            public SBMR_StartRecWithTimeCode(CamID id, Timecode tc)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_StartRec_With_Timecode,
                };

                StopMark = 1328825417;

                this.id = id;
                this.tc = tc;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StopRec
        {
            public SBaseCmd header;
            public CamID id;
            public int StopMark;
            public SBMR_StopRec(CamID id)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_StopRec,
                };

                StopMark = 1328825417;

                this.id = id;
            }
        }

        /// <summary>
        /// Same body layout as SBMR_StopRec; only the command type in the header tells the two
        /// apart.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StopRecAtOnce
        {
            public SBaseCmd header;
            public CamID id;
            public int StopMark;
            public SBMR_StopRecAtOnce(CamID id)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_StopRecAtOnce,
                };

                StopMark = 1328825417;

                this.id = id;
            }
        }

        /// <summary>
        /// Same layout as SBMR_StartRecWithTimeCode; only the command type distinguishes start from
        /// stop.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_StopRecWithTimeCode
        {
            public SBaseCmd header;
            public CamID id;
            public Timecode tc;
            public int StopMark;
            public SBMR_StopRecWithTimeCode(CamID id, Timecode tc)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_StopRec_With_Timecode,
                };

                StopMark = 1328825417;

                this.id = id;
                this.tc = tc;
            }
        }

        /// <summary>
        /// isSelect is copied as a raw byte without the bool-to-byte narrowing used in SBE_Clone.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_SelectCamera
        {
            public SBaseCmd header;
            public CamID id;
            public byte netDriverId;
            public byte index;//00~07
            public byte bSelect;
            public int StopMark;

            public SBMR_SelectCamera(CamID id, byte netDriverId, byte index, byte isSelect)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_CameraSelectIndex,
                };

                StopMark = 1328825417;

                this.id = id;
                this.netDriverId = netDriverId;
                this.index = index;
                this.bSelect = isSelect;
            }
        }
        /// <summary>
        /// Has no header, marks or Pack = 1 attribute and is marked [Serializable] instead, so it
        /// uses default packing rather than the tight layout of the command structs.
        /// </summary>
        [Serializable]
        public struct StopExportClip
        {
            public Guid guid;
            public CamID channel;
            public NetDriverEnum netDriver;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBMR_ExportClip
        {
            public SBaseCmd header;
            public CamID id;
            public Timecode tcIn;
            public Timecode tcOut;
            public FileTypeEnum exportType;
            /// <summary>
            /// 520 bytes of UTF-16 hold at most 260 code units.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520)]
            public byte[] szFileName;
            public int StopMark;
            public SBMR_ExportClip(CamID id, Timecode tcIn, Timecode tcOut, FileTypeEnum fileType, string szFileName)
            {
                header = new SBaseCmd()
                {
                    StartMark = 1228162121,
                    cmdType = CommandTypeEnum.CommandType_ExportClipByTC,
                };

                StopMark = 1328825417;

                this.id = id;
                this.tcIn = tcIn;
                this.tcOut = tcOut;
                this.szFileName = new byte[520];
                this.exportType = fileType;
                // Encoding.Unicode is UTF-16 little-endian, so each basic-plane character takes
                // two bytes; for example, a five-character name such as a.mp4 occupies the first
                // 10 bytes and the rest stay zero.
                Extension.StringToBytes(szFileName, this.szFileName, Encoding.Unicode);
            }
        }
        /// <summary>
        /// Class form of the same hour, minute, second and frame fields as Timecode; DataContract
        /// serialization includes only the four [DataMember] properties, so FrameRate is not part
        /// of the serialized form.
        /// </summary>
        [DataContract]
        public class TimeCode : INotifyPropertyChanged
        {
            private byte FrameField;
            private byte HourField;
            private byte MinuteField;
            private byte SecondField;
            [DataMember]
            public byte Frame
            {
                get => FrameField;

                set
                {
                    // Assigning the same value raises nothing; only a real change stores the value
                    // and raises PropertyChanged with the property name. The other three setters
                    // follow the same rule.
                    if (FrameField.Equals(value) == false)
                    {
                        FrameField = value;
                        OnPropertyChanged("Frame");
                    }
                }
            }
            [DataMember]
            public byte Hour
            {
                get => HourField;

                set
                {
                    if (HourField.Equals(value) == false)
                    {
                        HourField = value;
                        OnPropertyChanged("Hour");
                    }
                }
            }
            [DataMember]
            public byte Minute
            {
                get => MinuteField;

                set
                {
                    if (MinuteField.Equals(value) == false)
                    {
                        MinuteField = value;
                        OnPropertyChanged("Minute");
                    }
                }
            }
            [DataMember]
            public byte Second
            {
                get => SecondField;

                set
                {
                    if (SecondField.Equals(value) == false)
                    {
                        SecondField = value;
                        OnPropertyChanged("Second");
                    }
                }
            }

            /// <summary>
            /// An auto-property, so changing FrameRate raises no PropertyChanged, unlike the four
            /// byte properties.
            /// </summary>
            public FrameRate FrameRate { get; set; }

            /// <summary>
            /// Reads eight bytes from offset: a 4-byte frame rate through BitConverter in host byte
            /// order, then one byte each for hour, minute, second and frame. It returns the offset
            /// just past them, so offset 10 returns 18 and calls can be chained through one buffer.
            /// </summary>
            public int Decode(byte[] data, int offset)
            {
                FrameRate = (FrameRate)BitConverter.ToInt32(data, offset);
                offset += 4;
                // Each assignment goes through its setter, so every changed field raises
                // PropertyChanged; if the buffer is too short, an exception is thrown partway and
                // the fields already read keep their new values.
                Hour = data[offset]; offset++;
                Minute = data[offset]; offset++;
                Second = data[offset]; offset++;
                Frame = data[offset]; offset++;
                return offset;
            }
            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// CallerMemberName supplies the name when a caller omits it, though the setters here
            /// pass it explicitly; the null-conditional call does nothing when there are no
            /// subscribers.
            /// </summary>
            protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// A 2-byte year, a month byte and a day byte, 4 bytes in all with Pack = 1, followed by an
        /// inline Timecode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DateTimeCode
        {
            public Int16 year;
            public byte month;
            public byte day;
            public Timecode timecode;
        }
        /// <summary>
        /// Input fields come first and the searched timecode last; each DateTimeCode limit is
        /// preceded by its own use-flag byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GetTimeIDRequest
        {
            public UInt64 refTimeID;
            public byte backward_search; //1->Backward search, 0->Forward search
            public byte useTimeCodeLimitIn;
            public DateTimeCode timeCodeLimitIn;
            public byte useTimeCodeLimitOut;
            public DateTimeCode timeCodeLimitOut;
            public int numberOfFrameIn;
            public int numberOfFrameOut;

            //out
            public Timecode searchedTimeCode;
        }
        #endregion

        #region 2025
        /// <summary>
        /// Fields run from second up to year, a 2-byte Int16 at the end, giving 7 bytes with Pack =
        /// 1; this order is the reverse of DateTimeCode, which starts with year.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ProtectionDate
        {
            public byte second;
            public byte minute;
            public byte hour;
            public byte day;
            public byte month;
            public Int16 year;
        }
        #endregion

        #region Logo
        /// <summary>
        /// Logo setting information
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBE_LogoSetting
        {
            public byte isLogoEnabled; //TRUE:Enable logo options, FALSE:Disable FALSE
            public byte isFullLogo; //TRUE:Full scale  FALSE:Half scale.
            public int logo_TopRightX;  //[Performance consideration issue] The Max. horizontal size is limited to template size. If input width (example : 5760) > this width (example : 5000) logo will apply template max. width (example : 5000).
            public int logo_TopRightY;  //[Performance consideration issue] The Max. horizontal size is limited to template size. If input width (example : 5760) > this width (example : 5000) logo will apply template max. width (example : 5000).
            /// <summary>
            /// No header or StopMark, so this is a settings payload; its two flags are bytes rather
            /// than bools so that each stays one byte wide.
            /// </summary>
            public LogoPosition logoPosition;
        }

        #endregion

        /// <summary>
        /// Blittable wire timecode, laid out in the same order that TimeCode.Decode reads: frame
        /// rate first, then hours, minutes, seconds and frames.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Timecode
        {
            public FrameRate FrameRate;
            public byte m_hours;
            public byte m_minutes;
            public byte m_seconds;
            public byte m_frames;
        }
        #endregion
    }


}
