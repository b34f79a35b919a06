namespace Lib.AVFormat
{
    /// <summary>
    /// Frame rate code, the first 4 bytes of a timecode on the wire.
    /// </summary>
    public enum FrameRate : int
    {
    }

    public enum VideoFormat
    {
    }
}
