/*
 * Checks ControlerHelper's mappings between cameras and recorder or replay channels in both
 * directions. Plain numbered cameras land at a fixed offset from each block's first channel. The
 * PGM camera has its own named channel in every block. Values outside the mapped range come back
 * as error values, which differ by method.
 */
using Backend.Network.ProtocolSdk;
using Lib.Network;

namespace Lib.Network.Tests
{
    public class ControlerHelperTests
    {
        [Fact]
        public void PlainCameraMapsToRecorderAndReplayChannelsAndBack()
        {
            var cam = (CamID)5;
            // Camera 5 becomes Recorder0 + 5: the recorder channel is the block's first channel
            // plus the camera number.
            Assert.Equal((uint)CnlID.Recorder0 + 5, (uint)ControlerHelper.RecorderFromCamID(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromCamCnlID(ControlerHelper.RecorderFromCamID(cam)));
            Assert.Equal(cam, ControlerHelper.CamIDFromCamCnlID((CnlID)((uint)CnlID.Recorder0 + 5)));

            // The first replay block starts at channel 0, so camera 5 is channel 5.
            Assert.Equal(5u, (uint)ControlerHelper.ReplayFromCam(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplayChannel(ControlerHelper.ReplayFromCam(cam)));
            // The second replay block is offset from SecReplay0 in the same way, giving SecReplay0
            // + 5.
            Assert.Equal((uint)CnlID.SecReplay0 + 5, (uint)ControlerHelper.ReplaySecondFromCam(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplaySecondChannel(ControlerHelper.ReplaySecondFromCam(cam)));
            // Only round trips are checked for the third and fourth blocks, not their channel
            // numbers.
            Assert.Equal(cam, ControlerHelper.CamIDFromReplayThirdChannel(ControlerHelper.ReplayThirdFromCam(cam)));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplayFourChannel(ControlerHelper.ReplayFourFromCam(cam)));

            // The last camera of the recorder block still maps, one past it does not.
            Assert.Equal((CamID)511, ControlerHelper.CamIDFromCamCnlID(ControlerHelper.RecorderFromCamID((CamID)511)));
            // Out of range, the recorder direction gives IShare_CameraError, while the
            // replay-channel mappings give ErrorCamera.
            Assert.Equal(CamID.IShare_CameraError, ControlerHelper.CamIDFromCamCnlID((CnlID)((uint)CnlID.Recorder0 + 512)));
            // A channel of the second replay block is no camera of the third.
            Assert.Equal(CamID.ErrorCamera, ControlerHelper.CamIDFromReplayThirdChannel(CnlID.SecReplay0 + 3));
        }

        [Fact]
        public void PgmCameraMapsToItsOwnChannelsAndBack()
        {
            var cam = CamID.IShare_CameraPGM1;
            // PGM1 does not follow the numeric offset; each block maps it to its own named
            // channel.
            Assert.Equal(CnlID.RecorderCamPGM1, ControlerHelper.RecorderFromCamID(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromCamCnlID(CnlID.RecorderCamPGM1));
            Assert.Equal(CnlID.ReplayPGM1, ControlerHelper.ReplayFromCam(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplayChannel(CnlID.ReplayPGM1));
            Assert.Equal(CnlID.SecReplayPGM1, ControlerHelper.ReplaySecondFromCam(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplaySecondChannel(CnlID.SecReplayPGM1));
            Assert.Equal(CnlID.ThirdReplayPGM1, ControlerHelper.ReplayThirdFromCam(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplayThirdChannel(CnlID.ThirdReplayPGM1));
            Assert.Equal(CnlID.FourthReplayPGM1, ControlerHelper.ReplayFourFromCam(cam));
            Assert.Equal(cam, ControlerHelper.CamIDFromReplayFourChannel(CnlID.FourthReplayPGM1));
            // RecorderFromCnlIDPGM takes a channel, not a camera: TrainTracking gives
            // RecorderPGMTop.
            Assert.Equal(CnlID.RecorderPGMTop, ControlerHelper.RecorderFromCnlIDPGM(CnlID.TrainTracking));
        }

        [Fact]
        public void UnmappedCameraAndChannelGiveTheErrorValues()
        {
            var cam = (CamID)600;
            // For camera 600 the recorder mapping gives UnknowCnlID_ShouldNeverBeUsed but both
            // replay mappings give RecorderError, so a caller must test for the value its own
            // method returns.
            Assert.Equal(CnlID.UnknowCnlID_ShouldNeverBeUsed, ControlerHelper.RecorderFromCamID(cam));
            Assert.Equal(CnlID.RecorderError, ControlerHelper.ReplayFromCam(cam));
            Assert.Equal(CnlID.RecorderError, ControlerHelper.ReplaySecondFromCam(cam));
            Assert.Equal(CamID.ErrorCamera, ControlerHelper.CamIDFromReplayChannel(CnlID.UnknowCnlID_ShouldNeverBeUsed));
            // A plain recorder channel such as Recorder0 is not mapped by RecorderFromCnlIDPGM.
            Assert.Equal(CnlID.UnknowCnlID_ShouldNeverBeUsed, ControlerHelper.RecorderFromCnlIDPGM(CnlID.Recorder0));
        }
    }
}
