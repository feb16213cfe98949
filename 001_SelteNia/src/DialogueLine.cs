/// <summary>
/// A dialogue line with two people and a backdrop name; LineCleaned reruns
/// TextUtils.CleanupSentences on each read.
/// </summary>
public class DialogueLine
{
    public IPerson Receiver;
    public IPerson Person;
    public string Background;
    public string Line;

    public string LineCleaned => TextUtils.CleanupSentences(Line, true);
}
