/// <summary>
/// Holds fixed build constants: a build timestamp string and the builder name.
/// </summary>
public class BuildInfo
{
    public const string BUILD_DATE = "11/27/2015 15:07:57";
    public const string BUILD_USER = "builder";
}
