/// <summary>
/// The latest published version of the app (the server's title data "AppVersion", read while loading). When it
/// differs from Application.version the paddock asks the player to update, once per start.
/// </summary>
public static class AppVersion
{
    public static string androidVersion = "1.0.0";
}
