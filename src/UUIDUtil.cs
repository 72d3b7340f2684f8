using System;
using UnityEngine;

public class UUIDUtil
{
    /// <summary>
    /// UUID의 길이가 4일 때 128bit로 바꿔줌
    /// </summary>
    /// <param name="uuid">UUID 16bit 또는 128bit</param>
    /// <returns></returns>
    public static string FullUUID(string uuid)
    {
        string fullUUID = uuid;
        if(fullUUID.Length == 4)
            fullUUID = "0000"+ uuid + "-0000-1000-8000-00805f9b34fb";
        return fullUUID;
    }

    /// <summary>
    /// Compares without regard to case after both UUIDs are expanded, so "180D" equals the full
    /// lowercase form. A null argument throws.
    /// </summary>
    public static bool IsEqual(string uuid1, string uuid2)
    {
        if (uuid1.Length == 4)
            uuid1 = FullUUID(uuid1);
        if (uuid2.Length == 4)
            uuid2 = FullUUID(uuid2);
        return uuid1.ToUpper().Equals(uuid2.ToUpper());
    }
}
