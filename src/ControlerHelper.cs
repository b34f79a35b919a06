/*
 * Maps between camera ids and the channel ids used for recording and for four sets of replay
 * channels. Numbered cameras map by offset: a forward method adds the camera number to a base
 * channel and its reverse subtracts the same base, so each pair undoes the other within its range.
 * The three program-feed cameras have no offset and are matched one by one in switch statements.
 * Values outside the known ranges fall back to an error or unknown enum member instead of
 * throwing, so callers must check for those members.
 */
using Backend.Network.ProtocolSdk;

namespace Lib.Network
{
    public class ControlerHelper
    {

        /// <summary>
        /// Camera ids 0 to 511 map to Recorder0 plus the id, so camera 5 gives Recorder0 + 5; above
        /// that, only the three program cameras have a recorder channel.
        /// </summary>
        public static CnlID RecorderFromCamID(CamID camId)
        {
            if ((uint)camId <= 511)
            {
                return (CnlID)((uint)CnlID.Recorder0 + (uint)camId);
            }
            switch (camId)
            {
                case CamID.IShare_CameraPGM0:
                    return CnlID.RecorderCamPGM0;
                case CamID.IShare_CameraPGM1:
                    return CnlID.RecorderCamPGM1;
                case CamID.IShare_CameraPGM2:
                    return CnlID.RecorderCamPGM2;
                default:
                    return CnlID.UnknowCnlID_ShouldNeverBeUsed;
            }
        }

        /// <summary>
        /// Takes a program-feed channel rather than a camera and returns its recorder channel; any
        /// channel not listed returns UnknowCnlID_ShouldNeverBeUsed.
        /// </summary>
        public static CnlID RecorderFromCnlIDPGM(CnlID camId)
        {
            switch (camId)
            {
                case CnlID.TrainMainP:
                    return CnlID.RecorderPGMMaster;
                case CnlID.TrainTracking:
                    return CnlID.RecorderPGMTop;
                case CnlID.TrainChute:
                    return CnlID.RecorderPGM2;
                case CnlID.TrainAT:
                    return CnlID.RecorderPGM3;
                case CnlID.TrainBT:
                    return CnlID.RecorderPGM4;
                case CnlID.TrainPGM5:
                    return CnlID.RecorderPGM5;
                case CnlID.TrainPGM6:
                    return CnlID.RecorderPGM6;
                case CnlID.TrainPGM7:
                    return CnlID.RecorderPGM7;
                default:
                    return CnlID.UnknowCnlID_ShouldNeverBeUsed;
            }
        }

        /// <summary>
        /// Reverses RecorderFromCamID. A channel from Recorder0 to Recorder0 + 511 gives back its
        /// camera number, so Recorder0 + 5 returns camera 5, and any other channel that is not a
        /// recorder program channel returns IShare_CameraError.
        /// </summary>
        public static CamID CamIDFromCamCnlID(CnlID channel)
        {
            if (channel >= CnlID.Recorder0 && (uint)channel <= (uint)CnlID.Recorder0 + 511)
            {
                return (CamID)((uint)channel - (uint)CnlID.Recorder0);
            }
            switch (channel)
            {
                case CnlID.RecorderCamPGM0:
                    return CamID.IShare_CameraPGM0;
                case CnlID.RecorderCamPGM1:
                    return CamID.IShare_CameraPGM1;
                case CnlID.RecorderCamPGM2:
                    return CamID.IShare_CameraPGM2;
                default:
                    return CamID.IShare_CameraError;
            }
        }

        /// <summary>
        /// Cameras up to IShare_Camera31 are cast straight to a channel with no base added, so the
        /// first replay set shares its numbers with the camera ids.
        /// </summary>
        public static CnlID ReplayFromCam(CamID camId)
        {
            if (camId <= CamID.IShare_Camera31)
            {
                return (CnlID)camId;
            }
            switch (camId)
            {
                case CamID.IShare_CameraPGM0:
                    return CnlID.ReplayPGM0;
                case CamID.IShare_CameraPGM1:
                    return CnlID.ReplayPGM1;
                case CamID.IShare_CameraPGM2:
                    return CnlID.ReplayPGM2;
                default:
                    return CnlID.RecorderError;
            }
        }

        /// <summary>
        /// Follows the same pattern as RecorderFromCamID with SecReplay0 as the base, so camera 3
        /// gives SecReplay0 + 3; ReplayThirdFromCam and ReplayFourFromCam repeat it with their own
        /// bases.
        /// </summary>
        public static CnlID ReplaySecondFromCam(CamID camId)
        {
            if (camId <= CamID.IShare_Camera31)
            {
                return (CnlID)((uint)CnlID.SecReplay0 + (uint)camId);
            }
            switch (camId)
            {
                case CamID.IShare_CameraPGM0:
                    return CnlID.SecReplayPGM0;
                case CamID.IShare_CameraPGM1:
                    return CnlID.SecReplayPGM1;
                case CamID.IShare_CameraPGM2:
                    return CnlID.SecReplayPGM2;
                default:
                    return CnlID.RecorderError;
            }
        }

        public static CnlID ReplayThirdFromCam(CamID camId)
        {
            if (camId <= CamID.IShare_Camera31)
            {
                return (CnlID)((uint)CnlID.ThirdReplay0 + (uint)camId);
            }
            switch (camId)
            {
                case CamID.IShare_CameraPGM0:
                    return CnlID.ThirdReplayPGM0;
                case CamID.IShare_CameraPGM1:
                    return CnlID.ThirdReplayPGM1;
                case CamID.IShare_CameraPGM2:
                    return CnlID.ThirdReplayPGM2;
                default:
                    return CnlID.RecorderError;
            }
        }

        public static CnlID ReplayFourFromCam(CamID camId)
        {
            if (camId <= CamID.IShare_Camera31)
            {
                return (CnlID)((uint)CnlID.FourthReplay0 + (uint)camId);
            }
            switch (camId)
            {
                case CamID.IShare_CameraPGM0:
                    return CnlID.FourthReplayPGM0;
                case CamID.IShare_CameraPGM1:
                    return CnlID.FourthReplayPGM1;
                case CamID.IShare_CameraPGM2:
                    return CnlID.FourthReplayPGM2;
                default:
                    return CnlID.RecorderError;
            }
        }

        /// <summary>
        /// Reverses ReplayFromCam by the same direct cast for every channel up to Replay31;
        /// channels not listed give ErrorCamera.
        /// </summary>
        public static CamID CamIDFromReplayChannel(CnlID channel)
        {
            if (channel <= CnlID.Replay31)
            {
                return (CamID)channel;
            }
            switch (channel)
            {
                case CnlID.ReplayPGM0:
                    return CamID.IShare_CameraPGM0;
                case CnlID.ReplayPGM1:
                    return CamID.IShare_CameraPGM1;
                case CnlID.ReplayPGM2:
                    return CamID.IShare_CameraPGM2;
                default:
                    return CamID.ErrorCamera;
            }
        }
        /// <summary>
        /// Only channels from SecReplay0 to SecReplay31 are converted by subtracting the base, so
        /// SecReplay0 + 3 gives camera 3; the third variant uses the same check with its own base.
        /// </summary>
        public static CamID CamIDFromReplaySecondChannel(CnlID channel)
        {
            if (channel >= CnlID.SecReplay0 && channel <= CnlID.SecReplay31)
            {
                return (CamID)((uint)channel - (uint)CnlID.SecReplay0);
            }
            switch (channel)
            {
                case CnlID.SecReplayPGM0:
                    return CamID.IShare_CameraPGM0;
                case CnlID.SecReplayPGM1:
                    return CamID.IShare_CameraPGM1;
                case CnlID.SecReplayPGM2:
                    return CamID.IShare_CameraPGM2;
                default:
                    return CamID.ErrorCamera;
            }
        }
        public static CamID CamIDFromReplayThirdChannel(CnlID channel)
        {
            if (channel >= CnlID.ThirdReplay0 && channel <= CnlID.ThirdReplay31)
            {
                return (CamID)((uint)channel - (uint)CnlID.ThirdReplay0);
            }
            switch (channel)
            {
                case CnlID.ThirdReplayPGM0:
                    return CamID.IShare_CameraPGM0;
                case CnlID.ThirdReplayPGM1:
                    return CamID.IShare_CameraPGM1;
                case CnlID.ThirdReplayPGM2:
                    return CamID.IShare_CameraPGM2;
                default:
                    return CamID.ErrorCamera;
            }
        }
        /// <summary>
        /// Uses the same bounds check with FourthReplay0 as the base, and maps the fourth set's
        /// program channels back to the three program cameras.
        /// </summary>
        public static CamID CamIDFromReplayFourChannel(CnlID channel)
        {
            if (channel >= CnlID.FourthReplay0 && channel <= CnlID.FourthReplay31)
            {
                return (CamID)((uint)channel - (uint)CnlID.FourthReplay0);
            }
            switch (channel)
            {
                case CnlID.FourthReplayPGM0:
                    return CamID.IShare_CameraPGM0;
                case CnlID.FourthReplayPGM1:
                    return CamID.IShare_CameraPGM1;
                case CnlID.FourthReplayPGM2:
                    return CamID.IShare_CameraPGM2;
                default:
                    return CamID.ErrorCamera;
            }
        }

    }
}
