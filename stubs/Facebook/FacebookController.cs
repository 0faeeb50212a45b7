// Plain stand-in for the game's Facebook service (sign-in and sharing over the Facebook SDK), not its code: the
// members the game calls. There is no Facebook SDK or account here: nobody is ever signed in, Login fails, the
// user's e-mail can't be had and ShareText shares nothing. Compiled into the game's assembly
// (Garrolor/Garrolor.csproj), since the game resolves it as a service (ResolveDependency<FacebookController>()).
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class FacebookController : UnityServiceManager
    {
        // The signed-in user's token; there is never one here.
        public class AccessToken
        {
            public string UserId { get; set; }
        }

        // An operation that is over when it is made; a coroutine may yield it.
        private sealed class Operation<T> : CustomYieldInstruction, IAsyncOperation<T>
        {
            private readonly string _name;

            public Operation(string name, string error)
            {
                _name = name;
                StatusText = error ?? string.Empty;
            }

            public override bool keepWaiting => false;

            public bool IsCompleted => true;

            public object WaitHandle => this;

            public bool IsCompletedSuccessfully => string.IsNullOrEmpty(StatusText);

            public float Progress => 1f;

            public AsyncOperationStatusId Status => IsCompletedSuccessfully ? AsyncOperationStatusId.CompletedSuccessfully : AsyncOperationStatusId.CompletedWithError;

            public string StatusText { get; private set; }

            public T Result => default(T);

            public string Name => _name;
        }

        private const string NoFacebook = "Facebook is not available";

        private IConsole _console;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _console = ResolveDependency<IConsole>();
        }

        public override string Name
        {
            get { return "Facebook"; }
        }

        public bool IsLogined => CurrentAccessToken != null;

        public AccessToken CurrentAccessToken { get; private set; }

        public bool IsEmailAvailable => !string.IsNullOrEmpty(Email);

        public string Email { get; private set; }

        public IAsyncOperation Login()
        {
            return Fail<bool>("FacebookLogin");
        }

        public IAsyncOperation Logout()
        {
            CurrentAccessToken = null;
            Email = null;
            return new Operation<bool>("FacebookLogout", null);
        }

        public IAsyncOperation<string> GetUserEmail()
        {
            return Fail<string>("FacebookGetUserEmail");
        }

        public IAsyncOperation ShareText(string text)
        {
            return Fail<bool>("FacebookShare");
        }

        private IAsyncOperation<T> Fail<T>(string name)
        {
            _console.LogWarning(this, "{0}: {1}", name, NoFacebook);
            return new Operation<T>(name, NoFacebook);
        }
    }
}
