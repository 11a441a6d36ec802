/*
 * Shared bindable login state, reached through Instance. LoginState, LoginedUsername,
 * FbLoginUsername and IsFbLogined raise change notifications. IsFbLoginTemporary and the Facebook
 * detail strings at the end are plain properties that raise none.
 */
using ManagedInterfaces;

namespace IxroVex
{
public class TormeraLoginDataModel : BindableObject
{
    public static TormeraLoginDataModel Instance { get; private set; }
    static TormeraLoginDataModel()
    {
        TormeraLoginDataModel.Instance = new TormeraLoginDataModel();
    }

    private TormeraLoginDataModel()
    {
    }

    private EnumLoginState loginState;

    public EnumLoginState LoginState
    {
        get
        {
            return loginState;
        }
        set
        {
            SetAndNotify(ref loginState, value, () => LoginState);
        }
    }

    private string loginedUsername;

    public string LoginedUsername
    {
        get
        {
            return loginedUsername;
        }
        set
        {
            SetAndNotify(ref loginedUsername, value, () => LoginedUsername);
        }
    }

    private string fbLoginedUsername;

    public string FbLoginUsername
    {
        get
        {
            return fbLoginedUsername;
        }
        set
        {
            // This overload takes the property name as a string, so it must match
            // "FbLoginUsername" exactly, not the backing field's name.
            SetAndNotify(ref fbLoginedUsername, value, "FbLoginUsername");
        }
    }

    private bool isFbLogined;

    public bool IsFbLogined
    {
        get
        {
            return isFbLogined;
        }
        set
        {
            SetAndNotify(ref isFbLogined, value, () => IsFbLogined);
        }
    }

    private bool isFbLoginTemporary;

    public bool IsFbLoginTemporary
    {
        get
        {
            return isFbLoginTemporary;
        }
        set
        {
            // Assigned without notification, so bound views do not see changes.
            isFbLoginTemporary = value;
        }
    }

    public string MappedTormeraUsernameForLoginedFb { get; set; }
    public string FbLogin_FbUserName { get; set; }
    public string FbLogin_FbId { get; set; }
    public string FbLogin_FbAccessToken { get; set; }
    public string FbLoginId { get; set; }
    public string FbAccessToken { get; set; }
}
}
