/// <summary>
/// A single-method contract for anything that can be told to close.
/// </summary>
public interface IClose
{
    void Close();
}
