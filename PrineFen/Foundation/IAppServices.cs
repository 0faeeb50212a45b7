/*
 * Declares only the contracts of the framework's services; nothing here has behaviour.
 * IAppServices gathers the console, file system, input, localization, state manager, threads and
 * user settings behind one object. IAppTools returns an IPopupController for each standard box, so
 * callers can wait on it or close it. INamedContext supplies the name that the context overloads
 * of IConsole put into log messages. Audio, settings and localization each expose their own get
 * and set members.
 */
using System;

namespace PrineFen.Foundation
{
    // Gives access to the application-wide services.
    public interface IAppServices
    {
        IConsole Console { get; }
        IFileSystem FileSystem { get; }
        IInputManager InputManager { get; }
        ILocalizationManager LocalizationManager { get; }
        IAppStateManager StateManager { get; }
        IThreadManager ThreadManager { get; }
        IUserSettings UserSettings { get; }
    }

    // Application tools: the standard popups.
    public interface IAppTools
    {
        /// <summary>
        /// Title and type are optional and default to null and None.
        /// </summary>
        IPopupController MessageBox(string message, string title = null, PopupMessageTypeId type = PopupMessageTypeId.None);
        IPopupController ConfirmationBox(string message, string title = null, PopupMessageTypeId type = PopupMessageTypeId.None);
        IPopupController WaitBox(string message = null);
    }

    // Marker interface of a service manager.
    public interface IServiceManager : INamedContext
    {
    }

    // An object with a name used in log messages.
    public interface INamedContext
    {
        string Name { get; }
    }

    // Application console (logging).
    public interface IConsole
    {
        /// <summary>
        /// This one is settable, unlike the other service members, so callers can change the limit
        /// at run time.
        /// </summary>
        int MaxMessageLength { get; set; }

        void Log(string format, params object[] args);
        /// <summary>
        /// Each context overload takes an INamedContext whose Name tags the message.
        /// </summary>
        void Log(INamedContext context, string format, params object[] args);
        void LogWarning(string format, params object[] args);
        void LogWarning(INamedContext context, string format, params object[] args);
        void LogError(string format, params object[] args);
        void LogError(INamedContext context, string format, params object[] args);
        void LogException(Exception e);
        void LogException(INamedContext context, Exception e);
        void LogDebug(string format, params object[] args);
    }

    // Stores and reads user settings.
    public interface IUserSettings
    {
        void SetValue(string valueName, string value);
        void SetValue(string valueName, float value);
        void SetValue(string valueName, int value);
        void SetValue(string valueName, bool value);
        /// <summary>
        /// Each typed overload reports through its return value whether a value was found and
        /// passes the value out.
        /// </summary>
        bool GetValue(string valueName, out string value);
        bool GetValue(string valueName, out float value);
        bool GetValue(string valueName, out int value);
        bool GetValue(string valueName, out bool value);
        bool HasValue(string valueName);
        void RemoveValue(string valueName);
        void Clear();
    }

    // Runs actions on the main thread, asynchronously or repeatedly.
    public interface IThreadManager
    {
        /// <summary>
        /// The collection of repeating operations, created through its Add method.
        /// </summary>
        ITimedOperationCollection TimedOperations { get; }

        void RunOnMainThread(Action action);
        void RunAsync(Action action);
        void Clear();
    }

    // Provides localized text.
    public interface ITextProvider
    {
        string GetText(string textId);
    }

    /// <summary>
    /// Extends ITextProvider, so it can be passed wherever only GetText is needed.
    /// </summary>
    public interface ILocalizationManager : ITextProvider
    {
        System.Globalization.CultureInfo Culture { get; set; }
        string AssetsFolderPath { get; }

        void Reload();
        void Clear();
        /// <summary>
        /// Gets a localized format text by id and fills in the given arguments.
        /// </summary>
        string GetFormattedText(string formattedTextId, params object[] args);
    }

    public enum FolderId
    {
        Localization,
    }

    // Application file system: data folders by id.
    public interface IFileSystem
    {
        /// <summary>
        /// Folders are chosen by FolderId; Localization is its only member.
        /// </summary>
        IDataFolder GetFolder(FolderId folderId);
    }

    public interface IDataFolder
    {
        /// <summary>
        /// Returns the parsed System.Xml node of a file in this folder.
        /// </summary>
        System.Xml.XmlNode ReadXml(string relativePath);
    }

    public interface IAudioManager
    {
        /// <summary>
        /// Music and sound raise separate events, so a listener can follow only one of them.
        /// </summary>
        event EventHandler MusicSettingsChanged;
        event EventHandler SoundSettingsChanged;

        float MusicVolume { get; set; }
        float SoundVolume { get; set; }
        bool MusicOn { get; set; }
        bool SoundOn { get; set; }
    }

    public interface IAudioSource
    {
        bool Loop { get; set; }
        /// <summary>
        /// Phase, Loop and Volume can be set.
        /// </summary>
        float Phase { get; set; }
        float Volume { get; set; }

        void Pause();
        void Play();
        void Stop();
    }
}
