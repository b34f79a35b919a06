namespace Backend.Network.ProtocolSdk
{
    /// <summary>
    /// Command type in SBaseCmd. A member whose name ends in a number takes that number; the
    /// others take values that stay clear of those and of the raw types 0x77, 0x85 and 0x86 that
    /// TcpIngest sends.
    /// </summary>
    public enum CommandTypeEnum : int
    {
        CreateProtection_12 = 12,
        DeleteProtection_13 = 13,
        DeleteAllProtection_14 = 14,
        GetAllProtection_15 = 15,
        StartImportTGA_27 = 27,
        ImportTGAFile_28 = 28,
        StopImportTGA_29 = 29,
        ProloadGFX_30 = 30,
        SetAudioConfig_32 = 32,
        ImportClip_43 = 43,
        SetCustomInfo_51 = 51,
        GetCustomInfo_52 = 52,
        GetTimeIDByFrame_65 = 65,
        DeinterlacePGM_76 = 76,
        SetE2EDelayTestPattern_142 = 142,
        GetE2EDelayTestPatternReady_143 = 143,

        CommandType_Play = 200,
        CommandType_Jump,
        CommandType_Preload,
        CommandType_GFX,
        CommandType_Gang,
        CommandType_LogoSetting,
        CommandType_Clone,
        CommandType_CameraSelect,
        CommandType_E2E,
        CommandType_GetThumbnail,
        CommandType_RegisterAudioMonitor,
        CommandType_Start_Work,
        CommandType_StartRec,
        CommandType_StartRec_With_TimeID,
        CommandType_StartRec_With_Timecode,
        CommandType_StopRec,
        CommandType_StopRecAtOnce,
        CommandType_StopRec_With_Timecode,
        CommandType_CameraSelectIndex,
        CommandType_ExportClipByTC,
        Gang,
        SetLimit,
        SetLoop,
        RegisterBroadcastInfos,
        RegisterBroadcastInfosV2,
        StartTransaction,
        StopTransaction,
        EXPORT_CLIP,
        EXPORT_ELEMENTS,
        EXPORT_STOP,
        STOP_EXPORT_AT_ONCE,
        EXPORT_SET_LOGO,
        StopImportClip,
    }

    /// <summary>
    /// First byte of every reply or notification content.
    /// </summary>
    public enum ResultEventTypeEnum : byte
    {
        BackendNotification = 0x01,
        ResultEvent_Thumbnail = 0x02,
        ResultEvent_CreateProtection = 0x03,
        ResultEvent_DeleteProtection = 0x04,
        ResultEvent_DeleteAllProtection = 0x05,
        ResultEvent_ProtectionList = 0x06,
        ResultEvent_CustomInfo = 0x07,
        ResultEvent_ImportProgress = 0x08,
        ResultEvent_Transfer = 0x09,
        ResultEvent_ExportClipStatus = 0x0A,
        ResultEvent_StartImportTGA = 0x0B,
        ResultEvent_ImportTGAFile = 0x0C,
        ResultEvent_StopImportTGA = 0x0D,
        ResultEvent_GetTimeIDResult = 0x0E,
        ResultEvent_E2EDelayTestPatternResult = 0x0F,
        Clock = 0x1E,
    }

    /// <summary>
    /// Cameras 0 to 511 are plain cameras; the PGM cameras lie above them.
    /// </summary>
    public enum CamID : uint
    {
        IShare_Camera31 = 31,
        IShare_CameraPGM0 = 512,
        IShare_CameraPGM1 = 513,
        IShare_CameraPGM2 = 514,
        IShare_CameraError = 0xFFFFFFFE,
        ErrorCamera = 0xFFFFFFFF,
    }

    /// <summary>
    /// Replay channel n is camera n (0 to 31); the second, third and fourth replays are blocks of
    /// 32 after it; the recorder channels of cameras 0 to 511 are one block from Recorder0.
    /// </summary>
    public enum CnlID : uint
    {
        Replay31 = 31,
        SecReplay0 = 32,
        SecReplay31 = SecReplay0 + 31,
        ThirdReplay0 = 64,
        ThirdReplay31 = ThirdReplay0 + 31,
        FourthReplay0 = 96,
        FourthReplay31 = FourthReplay0 + 31,

        ReplayPGM0 = 128,
        ReplayPGM1,
        ReplayPGM2,
        SecReplayPGM0,
        SecReplayPGM1,
        SecReplayPGM2,
        ThirdReplayPGM0,
        ThirdReplayPGM1,
        ThirdReplayPGM2,
        FourthReplayPGM0,
        FourthReplayPGM1,
        FourthReplayPGM2,

        Recorder0 = 256,

        RecorderCamPGM0 = 1024,
        RecorderCamPGM1,
        RecorderCamPGM2,
        RecorderPGMMaster,
        RecorderPGMTop,
        RecorderPGM2,
        RecorderPGM3,
        RecorderPGM4,
        RecorderPGM5,
        RecorderPGM6,
        RecorderPGM7,

        TrainMainP = 1100,
        TrainTracking,
        TrainChute,
        TrainAT,
        TrainBT,
        TrainPGM5,
        TrainPGM6,
        TrainPGM7,

        RecorderError = 0xFFFFFFFE,
        UnknowCnlID_ShouldNeverBeUsed = 0xFFFFFFFF,
    }

    public enum TrainTypeEnum : uint
    {
    }

    public enum ThumbnailType : byte
    {
    }

    public enum FileTypeEnum : byte
    {
    }

    public enum NetDriverEnum : byte
    {
    }

    public enum AudioType : byte
    {
    }

    public enum TgaChannelEnum : byte
    {
    }

    /// <summary>
    /// Key of one notification item; the members are the ones the example and tests register.
    /// </summary>
    public enum BroadcastInfoKey : ushort
    {
        Timecode = 1,
        PlayerStatus = 2,
    }

    public enum AudioPreset
    {
    }

    public enum MonitorAudioType
    {
    }

    public enum LoopModeEnum
    {
    }

    public enum LogoPosition
    {
    }

    public enum PlaylistElementVideoEffectEnum : uint
    {
    }

    public enum PlaylistElementAudioEffectEnum : uint
    {
    }
}
