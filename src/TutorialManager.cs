/// <summary>
/// Tutorial state. Tutorial is set while the tutorial race runs (the race then returns to the login scene);
/// hookAfterTutorial makes the paddock start the dummy multiplayer race once, after the tutorial.
/// </summary>
public static class TutorialManager
{
    public static bool Tutorial;
    public static bool hookAfterTutorial;
}
