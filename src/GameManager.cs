using SFB;

public class GameManager : bs {
    /// <summary>
    /// The file browser that the Load and Save buttons ask.
    /// </summary>
    public static IStandaloneFileBrowser OpenFile = new TextFileBrowser();
}
