/// <summary>
/// How a notice's content is read: TEXT is the text itself, IMAGE the URL of a picture.
/// </summary>
public enum NoticeType
{
    TEXT = 0,
    IMAGE = 1
}
