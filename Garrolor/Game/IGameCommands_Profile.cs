/*
 * Saves a user's profile together with a localization string.
 */
#region Using Directives


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Command allowing profile management
    /// </summary>
    public interface IGameCommands_Profile
    {
        void SaveUserInfo(IUserInfo user, string localization);
    }
}
