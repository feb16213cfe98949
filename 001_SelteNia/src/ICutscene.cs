/// <summary>
/// A cutscene builds its dialogue text from a given dialog box.
/// </summary>
public interface ICutscene
{
    string CreateDialogue(DialogBox dialog);
}
