/// <summary>
/// Counts a fixed number of expected downloads. Each SetDownloadFlag call records one finish, and
/// DownloadSuccess holds only when the count equals the expected number and no finish reported
/// failure.
/// </summary>
public class IVDownloadFlag
{
    private int _donwloadMaxCount;
    private int _donwloadCount;
    private bool _success = true;
    public IVDownloadFlag(int downloadCount) 
    {
        _donwloadMaxCount = downloadCount;
        _donwloadCount = 0;
    }
    public bool DownloadSuccess { get { return _donwloadMaxCount == _donwloadCount && _success; } }
    public bool Downloading { get { return _donwloadCount < _donwloadMaxCount; } }

    public void SetDownloadFlag(bool success)
    {
        _success &= success;
        _donwloadCount++;
    }
}
