/*
 * Six built-in user values, USEREMAIL at 0 through USERID at 5.
 */
namespace Synotec.Common
{
    public enum UserBuiltIn
    {
        USEREMAIL,
        USEREXTERNALID,
        USERFIRSTNAME,
        USERLASTNAME,
        DEVICEID,
        USERID
    };
}
