/// <summary>
/// Gives a display string for either the current option or any option passed in.
/// </summary>
public interface IGameSettingOptionPTDistanceViewer
{
    string GetCurrentOptionValue();
    string GetOptionValue(object option);
}
