namespace UMS.Common
{
    /// <summary>What a picture shows (the type the picture web service is asked for).</summary>
    public enum PictureTypes
    {
        User
    }

    /// <summary>The size a picture is asked for in.</summary>
    public enum PictureSize
    {
        Original = 0,
        Small = 1,
        Medium = 2,
        Large = 3
    }
}
