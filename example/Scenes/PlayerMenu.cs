// PlayerMenu: built by the issue that makes it work.
public static partial class Scenes
{
    private static void PlayerMenu()
    {
    }
}
