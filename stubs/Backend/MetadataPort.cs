// Part of the backend stand-in (see BackendServer.cs): metadata commands and their callbacks.
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Network;

namespace Backend.StandIn
{
    /// <summary>
    /// Port 27101: keeps protections, custom info and TGA imports in memory and answers each
    /// command with its callback.
    /// </summary>
    internal sealed class MetadataPort : Port
    {
        private readonly List<Protection> _protections = new List<Protection>();
        private readonly Dictionary<string, byte[]> _customInfo = new Dictionary<string, byte[]>();
        private readonly Dictionary<Guid, TgaImport> _imports = new Dictionary<Guid, TgaImport>();

        /// <summary>
        /// Command ids of the clip imports still running; StopImportClip takes one out.
        /// </summary>
        private readonly HashSet<Guid> _clipImports = new HashSet<Guid>();

        public MetadataPort(BackendServer server) : base(server)
        {
        }

        public override int Number => 27101;

        private sealed class Protection
        {
            public uint TrainType, Cam;
            public ulong FrameIn, FrameOut;
            public Guid Id;
            public byte[] Date;
            public string Name;
        }

        /// <summary>
        /// The three values sent with StartImportTGA, and the files received since.
        /// </summary>
        private sealed class TgaImport
        {
            public int TrainType, TrainId, SourceMedia, Files;
        }

        public override (string Text, Action Reply) Handle(Session s, int cnl, CommandTypeEnum type)
        {
            var r = s.In;
            switch (type)
            {
                case CommandTypeEnum.CreateProtection_12:
                {
                    var p = new Protection { TrainType = r.ReadUInt32(), Cam = r.ReadUInt32(), FrameIn = r.ReadUInt64(), FrameOut = r.ReadUInt64() };
                    p.Id = ReadId(r, r.ReadInt32());
                    p.Date = r.ReadBytes(7);
                    p.Name = Ascii(r.ReadBytes(255));
                    r.ReadBytes(r.ReadByte()); // comments
                    var commandId = ReadId(r, r.ReadInt32());
                    return ($"protection={p.Id} camera={p.Cam} frames={p.FrameIn}-{p.FrameOut} name={p.Name} commandId={commandId}", () =>
                    {
                        lock (_protections)
                        {
                            _protections.RemoveAll(x => x.Id == p.Id);
                            _protections.Add(p);
                        }
                        s.Reply(w =>
                        {
                            // The stub never fails a create: the success flag is always true.
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_CreateProtection, true);
                            WriteProtection(w, p);
                            WriteId(w, commandId);
                        });
                    });
                }
                case CommandTypeEnum.DeleteProtection_13:
                {
                    var id = ReadId(r, r.ReadInt32());
                    var commandId = ReadId(r, r.ReadInt32());
                    return ($"protection={id} commandId={commandId}", () =>
                    {
                        int removed;
                        lock (_protections) removed = _protections.RemoveAll(x => x.Id == id);
                        s.Reply(w =>
                        {
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_DeleteProtection, removed > 0);
                            WriteId(w, id);
                            WriteId(w, commandId);
                        });
                    });
                }
                case CommandTypeEnum.DeleteAllProtection_14:
                {
                    var commandId = ReadId(r, r.ReadInt32());
                    return ($"commandId={commandId}", () =>
                    {
                        lock (_protections) _protections.Clear();
                        s.Reply(w =>
                        {
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_DeleteAllProtection, true);
                            WriteId(w, commandId);
                        });
                    });
                }
                case CommandTypeEnum.GetAllProtection_15:
                {
                    var commandId = ReadId(r, r.ReadInt32());
                    return ($"commandId={commandId}", () =>
                    {
                        Protection[] all;
                        lock (_protections) all = _protections.ToArray();
                        s.Reply(w =>
                        {
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_ProtectionList, true);
                            WriteId(w, commandId);
                            w.Write((uint)all.Length);
                            foreach (var p in all)
                                WriteProtection(w, p);
                        });
                    });
                }
                case CommandTypeEnum.SetCustomInfo_51:
                {
                    var keyLength = r.ReadInt32();
                    var valueLength = r.ReadInt32();
                    var key = Ascii(r.ReadBytes(keyLength));
                    var value = r.ReadBytes(valueLength);
                    return ($"key={key} value={value.Length} bytes", () =>
                    {
                        lock (_customInfo) _customInfo[key] = value;
                        s.Reply(w => WriteCustomInfo(w, key, value, ""));
                    });
                }
                case CommandTypeEnum.GetCustomInfo_52:
                {
                    var keyLength = r.ReadInt32();
                    var tagLength = r.ReadInt32();
                    var key = Ascii(r.ReadBytes(keyLength));
                    var tag = Ascii(r.ReadBytes(tagLength));
                    return ($"key={key} tag={tag}", () =>
                    {
                        byte[] value;
                        lock (_customInfo) _customInfo.TryGetValue(key, out value);
                        // An unknown key still answers with the success byte 1 and an empty value.
                        s.Reply(w => WriteCustomInfo(w, key, value ?? Array.Empty<byte>(), tag));
                    });
                }
                case CommandTypeEnum.CommandType_GetThumbnail:
                {
                    var thumbnailType = r.ReadByte();
                    var frame = r.ReadUInt64();
                    var tagSize = r.ReadUInt32();
                    var tag = r.ReadBytes(64);
                    // The caller puts its command id, as text, into the tag.
                    var commandId = Encoding.ASCII.GetBytes(Ascii(tag.Take((int)Math.Min(tagSize, 64u)).ToArray()));
                    // Every request gets the same BackendServer.PlaceholderJpeg, whatever
                    // thumbnailType and frame are sent. The byte after cnl is always 1.
                    return ($"thumbnailType={thumbnailType} frame={frame} tag={Encoding.ASCII.GetString(commandId)}", () => s.Reply(w =>
                    {
                        w.Write((byte)ResultEventTypeEnum.ResultEvent_Thumbnail);
                        w.Write(cnl);
                        w.Write((byte)1);
                        w.Write(thumbnailType);
                        w.Write(frame);
                        w.Write(commandId.Length);
                        w.Write((uint)BackendServer.PlaceholderJpeg.Length);
                        w.Write(commandId);
                        w.Write(BackendServer.PlaceholderJpeg);
                    }));
                }
                case CommandTypeEnum.StartImportTGA_27:
                {
                    var idLength = r.ReadInt32();
                    var commandIdLength = r.ReadInt32();
                    var import = new TgaImport { TrainType = r.ReadInt32(), TrainId = r.ReadInt32(), SourceMedia = r.ReadInt32() };
                    var taskId = ReadId(r, idLength);
                    var commandId = ReadId(r, commandIdLength);
                    return ($"task={taskId} trainType={import.TrainType} commandId={commandId}", () =>
                    {
                        lock (_imports) _imports[taskId] = import;
                        s.Reply(w =>
                        {
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_StartImportTGA, true);
                            w.Write(16);
                            w.Write(16);
                            w.Write(import.TrainType);
                            w.Write(import.TrainId);
                            w.Write(import.SourceMedia);
                            w.Write(taskId.ToByteArray());
                            w.Write(commandId.ToByteArray());
                        });
                    });
                }
                case CommandTypeEnum.ImportTGAFile_28:
                {
                    var idLength = r.ReadInt32();
                    var tgaIdLength = r.ReadInt32();
                    var commandIdLength = r.ReadInt32();
                    var frameLength = r.ReadInt32();
                    var taskId = ReadId(r, idLength);
                    var tgaId = r.ReadBytes(tgaIdLength);
                    // The frame bytes are read and dropped: only the count in Files is kept, for
                    // StopImportTGA to report.
                    r.ReadBytes(frameLength);
                    var commandId = ReadId(r, commandIdLength);
                    return ($"task={taskId} tgaId={Unicode(tgaId)} frame={frameLength} bytes commandId={commandId}", () =>
                    {
                        bool known;
                        lock (_imports)
                        {
                            known = _imports.TryGetValue(taskId, out var import);
                            if (known) import.Files++;
                        }
                        s.Reply(w =>
                        {
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_ImportTGAFile, known);
                            w.Write(16);
                            w.Write(tgaId.Length);
                            w.Write(16);
                            w.Write(taskId.ToByteArray());
                            w.Write(tgaId);
                            w.Write(commandId.ToByteArray());
                        });
                    });
                }
                case CommandTypeEnum.StopImportTGA_29:
                {
                    var idLength = r.ReadInt32();
                    var commandIdLength = r.ReadInt32();
                    var taskId = ReadId(r, idLength);
                    var commandId = ReadId(r, commandIdLength);
                    return ($"task={taskId} commandId={commandId}", () =>
                    {
                        TgaImport import;
                        lock (_imports)
                        {
                            _imports.Remove(taskId, out import);
                        }
                        s.Reply(w =>
                        {
                            WriteBase(w, ResultEventTypeEnum.ResultEvent_StopImportTGA, import != null);
                            w.Write(16u);
                            w.Write(16);
                            w.Write(import?.TrainType ?? 0);
                            w.Write(import?.TrainId ?? 0);
                            w.Write(import?.SourceMedia ?? 0);
                            // The first of the two counters is always 0 in this stub; the second
                            // is the number of ImportTGAFile calls seen for the task.
                            w.Write(0L);
                            w.Write((long)(import?.Files ?? 0));
                            w.Write(taskId.ToByteArray());
                            w.Write(commandId.ToByteArray());
                        });
                    });
                }
                case CommandTypeEnum.ImportClip_43:
                {
                    var importType = r.ReadByte();
                    var nameLength = r.ReadInt32();
                    var commandIdLength = r.ReadInt32();
                    var fileName = Ascii(r.ReadBytes(nameLength));
                    var commandId = ReadId(r, commandIdLength);
                    return ($"importType={importType} file={fileName} commandId={commandId}", () =>
                    {
                        lock (_clipImports) _clipImports.Add(commandId);
                        s.Reply(w => WriteImportProgress(w, cnl, importType, ImportStatus.Importing, commandId));
                        Task.Delay(100).ContinueWith(_ =>
                        {
                            bool stopped;
                            lock (_clipImports) stopped = !_clipImports.Remove(commandId);
                            // The stand-in decodes no video: a file that is there counts as imported.
                            var status = stopped ? ImportStatus.ImportCancel : File.Exists(fileName) ? ImportStatus.ImportSuccess : ImportStatus.ImportFail;
                            s.Reply(w => WriteImportProgress(w, cnl, importType, status, commandId));
                        });
                    });
                }
                case CommandTypeEnum.StopImportClip:
                {
                    var commandId = ReadId(r, r.ReadInt32());
                    return ($"commandId={commandId}", () =>
                    {
                        lock (_clipImports) _clipImports.Remove(commandId);
                    });
                }
                case CommandTypeEnum.GetTimeIDByFrame_65:
                {
                    var camera = r.ReadUInt32();
                    var refTimeId = r.ReadUInt64();
                    var backward = r.ReadByte() == 1;
                    r.ReadBytes(1 + 12 + 1 + 12); // the time code limits
                    var framesIn = r.ReadInt32();
                    var framesOut = r.ReadInt32();
                    r.ReadBytes(8); // searchedTimeCode, an output field
                    var commandId = ReadId(r, r.ReadInt32());
                    // Searching backward goes numberOfFrameIn frames back, forward numberOfFrameOut on.
                    var timeId = backward ? refTimeId - (ulong)framesIn : refTimeId + (ulong)framesOut;
                    return ($"camera={camera} refTimeID={refTimeId} backward={backward} frameIn={framesIn} frameOut={framesOut} commandId={commandId}", () => s.Reply(w =>
                    {
                        WriteBase(w, ResultEventTypeEnum.ResultEvent_GetTimeIDResult, true);
                        w.Write(camera);
                        w.Write(timeId);
                        WriteId(w, commandId);
                    }));
                }
                case CommandTypeEnum.GetE2EDelayTestPatternReady_143:
                {
                    var camera = r.ReadUInt32();
                    var messageId = ReadId(r, r.ReadInt32());
                    return ($"analyseCamera={camera} messageId={messageId}", () => s.Reply(w =>
                    {
                        // A stand-in measures no delay.
                        w.Write((byte)ResultEventTypeEnum.ResultEvent_E2EDelayTestPatternResult);
                        w.Write((byte)0);
                        w.Write(0f);
                        w.Write(0f);
                        WriteId(w, messageId);
                    }));
                }
                case CommandTypeEnum.SetE2EDelayTestPattern_142:
                    // These commands are only logged: nothing is stored and no callback is sent.
                    return ($"start={r.ReadByte()} inputCamera={r.ReadUInt32()} analyseCamera={r.ReadUInt32()}", null);
                case CommandTypeEnum.ProloadGFX_30:
                {
                    var tgaChannel = r.ReadByte();
                    var idLength = r.ReadInt32();
                    var commandIdLength = r.ReadInt32();
                    return ($"tgaChannel={tgaChannel} task={ReadId(r, idLength)} commandId={ReadId(r, commandIdLength)}", null);
                }
                case CommandTypeEnum.DeinterlacePGM_76:
                    return ($"deinterlace={r.ReadByte()}", null);
                case CommandTypeEnum.SetAudioConfig_32:
                    return ($"config={r.ReadBytes(r.ReadInt32()).Length} bytes", null);
                default:
                    return (null, null);
            }
        }

        /// <summary>
        /// One protection record as CallBack_CreateProtection and ProtectionItem read it.
        /// </summary>
        private static void WriteProtection(BinaryWriter w, Protection p)
        {
            w.Write(p.TrainType);
            w.Write(p.Cam);
            w.Write(p.FrameIn);
            w.Write(p.FrameOut);
            WriteId(w, p.Id);
            w.Write(p.Date);
            var name = new byte[256];
            Encoding.ASCII.GetBytes(p.Name).CopyTo(name, 0);
            w.Write(name);
            WriteTimecode(w, p.FrameIn);
            WriteTimecode(w, p.FrameOut);
        }

        private static void WriteImportProgress(BinaryWriter w, int cnl, byte importType, ImportStatus status, Guid commandId)
        {
            w.Write((byte)ResultEventTypeEnum.ResultEvent_ImportProgress);
            w.Write(cnl);
            w.Write((int)importType);
            w.Write((int)status);
            // Every ImportProgress sends zero for its four 64-bit fields and both time codes; only
            // the status and command id vary.
            w.Write(0UL);
            w.Write(0UL);
            WriteTimecode(w, 0);
            WriteTimecode(w, 0);
            w.Write(0UL);
            w.Write(0UL);
            WriteId(w, commandId);
        }

        private static void WriteCustomInfo(BinaryWriter w, string key, byte[] value, string tag)
        {
            w.Write((byte)ResultEventTypeEnum.ResultEvent_CustomInfo);
            w.Write((byte)1);
            w.Write(key.Length);
            w.Write(value.Length);
            w.Write(Encoding.ASCII.GetBytes(key));
            w.Write(value);
            w.Write(tag.Length);
            w.Write(Encoding.ASCII.GetBytes(tag));
        }
    }
}
