using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Named map point: p is the position and s the symbol.
/// </summary>
public class IVSpot
{
    public Vector3 p;
    public string s;
    public int f; // 필드 인조 잔디 1 천연잔디 0
    public int w; //캐도그렉
    public int h; //파3

    public IVSpot(Vector3 v, string n)
    {
        p = v;
        s = n;
    }

    /// <summary>
    /// Copies only position and symbol; f, w and h start at 0.
    /// </summary>
    public IVSpot(IVSpot spot) //중복 symbol 일 발생 때 위치정보를 가진체 symbol 이 들어가는 경우가 생기는데 그런경우 이 생성자를 호출해준다.
    {
        p = spot.p;
        s = spot.s;
    }
}
