/*
 * File request kinds: none, enable, disable, save and password change.
 */
namespace HAUtility.HAFileInterface
{
    public enum FileRequestType
    {
        NULL = 0,
        ENABLE = 1,
        DISABLE = 2,
        SAVE = 3,
        CHGPWD = 4
    }
}
