/// <summary>
/// Kinds of display notifications and whether a notification carries a bool or a string.
/// </summary>
public enum DisplayNotificationType
{
    FLAG,
    CARASSIST
}
public enum DisplayNotificationDataType
{
    BOOL,
    STRING
}
