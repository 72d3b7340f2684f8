/*
 * Defines Android permission data in parallel classes that use the same constant names: permission
 * strings, request codes, dialog titles and messages. CreatePermissionInfo turns a Permission.Id
 * into one PermissionAosInfo by finding, through reflection, the field whose name equals the enum
 * member's name in each class. Adding a permission therefore needs an Id member plus a same-named
 * public field in Permission, PermissionRequestCode, PermissionTitle and PermissionMessage.
 */
using System;
using System.Linq;
using UnityEngine;

public class Permission
{
    #region IOS

    #endregion

    #region AOS

    /// <summary>
    /// Member names, not numeric values, are what CreatePermissionInfo matches against field names.
    /// </summary>
    public enum Id
    {
        BLUETOOTH_SCAN = 0,
        BLUETOOTH_CONNECT = 1,
        BLUETOOTH = 2,
        ACCESS_COARSE_LOCATION = 3,
        ACCESS_FINE_LOCATION = 4,
    }
            
    public const string BLUETOOTH_SCAN = "android.permission.BLUETOOTH_SCAN";
    public const string BLUETOOTH_CONNECT = "android.permission.BLUETOOTH_CONNECT";
    public const string BLUETOOTH = "android.permission.BLUETOOTH";
    public const string ACCESS_COARSE_LOCATION = "android.permission.ACCESS_COARSE_LOCATION";
    public const string ACCESS_FINE_LOCATION = "android.permission.ACCESS_FINE_LOCATION";


    #endregion
}
    
public class PermissionMessage
{
    public const string BLUETOOTH_SCAN = "어플리케이션이 다른 장치를 감지 할 수 있도록 블루투스 스캔 권한을 부여하십시오.";
    public const string BLUETOOTH_CONNECT = "어플리케이션이 블루투스를 감지 할 수 있도록 블루투스 장치 액세스 권한을 부여하십시오.";
    public const string BLUETOOTH = "";
    public const string ACCESS_COARSE_LOCATION = "어플리케이션이 정확한 위치를 감지 할 수 있도록 액세스 권한을 부여하십시오.";
    public const string ACCESS_FINE_LOCATION = "어플리케이션이 위치를 감지 할 수 있도록 액세스 권한을 부여하십시오.";
    public const string BLUETOOTH_ENABLE = "어플리케이션이 블루투스를 감지 할 수 있도록 블루투스 서비스를 활성화 하여 주십시오.";
}

public class PermissionRequestCode
{
    /// <summary>
    /// Each code is a distinct single bit: 2, 4, 8, 32 and 64.
    /// </summary>
    public const int BLUETOOTH = 1 << 1;
    public const int BLUETOOTH_SCAN = 1 << 2;
    public const int BLUETOOTH_CONNECT = 1 << 3;
    public const int ACCESS_COARSE_LOCATION = 1 << 5;
    public const int ACCESS_FINE_LOCATION = 1 << 6;
}

public class PermissionTitle
{
    public const string BLUETOOTH_SCAN = "블루투스에 대한 액세스가 필요합니다";
    public const string BLUETOOTH_CONNECT = "블루투스에 대한 액세스가 필요합니다";
    public const string BLUETOOTH = "블루투스에 대한 액세스가 필요합니다";
    public const string ACCESS_COARSE_LOCATION = "위치에 대한 액세스가 필요합니다";
    public const string ACCESS_FINE_LOCATION = "위치에 대한 액세스가 필요합니다";
    
    public const string BLUETOOTH_ENABLE = "블루투스 서비스를 사용할 수 없습니다.";
}
    
public class PermissionInfo
{
	
}

public class PermissionAosInfo : PermissionInfo
{
	public string permission;
	public int requestCode;
	public string title;
	public string msg;

	public static PermissionAosInfo CreatePermissionInfo(Permission.Id id)
	{
		var info = new PermissionAosInfo();
		
		try
		{
			// Example: Id.BLUETOOTH_SCAN becomes "BLUETOOTH_SCAN", which matches the constant
			// holding android.permission.BLUETOOTH_SCAN and request code 4; GetValue(null) works
			// because const fields are static.
			info.permission = (string)typeof(Permission).GetFields().Where(x => x.Name == id.ToString()).FirstOrDefault().GetValue(null);
			info.requestCode = (int)typeof(PermissionRequestCode).GetFields().Where(x => x.Name == id.ToString()).First().GetValue(null);
			info.title = (string)typeof(PermissionTitle).GetFields().Where( x => x.Name == id.ToString()).First().GetValue(null);
			info.msg = (string)typeof(PermissionMessage).GetFields().Where(x => x.Name == id.ToString()).First().GetValue(null);

			return info; 
		}
		catch (Exception e)
		{
			// On any lookup failure the info is still returned, keeping the fields set before the
			// failure and leaving the rest null or zero.
			Debug.LogWarning(e.Message);
			return info;
		}
	}
}

public class PermissionIosInfo : PermissionInfo
{
	
}
