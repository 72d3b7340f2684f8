/*
 * Exception that records an error type, the work in progress and an optional inner exception. On
 * construction it builds a numeric code from the current scene, work and type and stores it as
 * crash-report metadata.
 */
using System;

public class IVException : System.Exception
{
    public System.Exception BaseException;
    public IVErrorType Errortype;
    public IVErrorWork ErrorWork;

    public string ErrorCode;

    public IVException(IVErrorType type, IVErrorWork work, Exception baseException = null)
    {
        Errortype = type;
        ErrorWork = work;
        BaseException = baseException;

        int scene = (int)IVSceneController.CurrentScene;
        int work2 = (int)work;
        int type2 = (int)type;

        // Work and type are padded to two digits, e.g. scene 3, work 5, type 12 gives "30512".
        ErrorCode = $"{scene}{work2:00}{type2:00}";
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.ErrorCode, ErrorCode);
    }
}
