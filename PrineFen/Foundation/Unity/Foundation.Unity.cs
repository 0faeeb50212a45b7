namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Every popup method follows the same steps: it treats message and title as localization keys,
	/// builds a UnityPopupController of the matching popup kind, pushes a state whose type is read
	/// from the matching *BoxType property at call time, and returns the controller to the caller.
	/// </summary>
	internal class UnityAppServices : UnityEngine.MonoBehaviour, IUnityAppServices, IAppServices, IAppTools {
		/// <summary>
		/// These three state types are passed to StateManager.PushState by ConfirmationBox,
		/// MessageBox and WaitBox, so they decide which state class hosts each popup kind.
		/// </summary>
		internal System.Type ConfirmationBoxType {get;set;}
		internal System.Type MessageBoxType {get;set;}
		internal System.Type WaitBoxType {get;set;}
		public IUnityAudioManager AudioManager {get;internal set;}
		public IConsole Console {get;internal set;}
		public IFileSystem FileSystem {get;internal set;}
		public IInputManager InputManager {get;internal set;}
		public ILocalizationManager LocalizationManager {get;internal set;}
		public IUnityResourceManager ResourceManager {get;internal set;}
		public IUnitySceneManager SceneManager {get;internal set;}
		public IAppStateManager StateManager {get;internal set;}
		public IThreadManager ThreadManager {get;internal set;}
		public IUserSettings UserSettings {get;internal set;}
		public IPopupController ConfirmationBox (string message, string title, PopupMessageTypeId messageType) {
			var controller = new UnityPopupController(PopupTypeId.Confirmation, this.LocalizationManager.GetText(message), this.LocalizationManager.GetText(title), messageType);
			this.StateManager.PushState(ConfirmationBoxType, controller);
			return controller;
		}
		public IPopupController MessageBox (string message, string title, PopupMessageTypeId messageType) {
			var controller = new UnityPopupController(PopupTypeId.Regular, this.LocalizationManager.GetText(message), this.LocalizationManager.GetText(title), messageType);
			this.StateManager.PushState(MessageBoxType, controller);
			return controller;
		}
		public IPopupController WaitBox (string message) {
			// A wait box has no title and no message type: the empty title is passed as is,
			// without going through GetText.
			var controller = new UnityPopupController(PopupTypeId.Wait, this.LocalizationManager.GetText(message), string.Empty, PopupMessageTypeId.None);
			this.StateManager.PushState(WaitBoxType, controller);
			return controller;
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Binds gesture input to one state: recognizers are created against this component's
	/// GameObject, and enabling or disabling input toggles that object.
	/// </summary>
	internal sealed class UnityAppStateInputManager : UnityEngine.MonoBehaviour, IUnityAppStateInputManager {
		IInputManager _inputManager;
		UnityAppStateBase _parentState;
		/// <summary>
		/// The object is deactivated here, so Enabled reads false until a caller turns it on.
		/// </summary>
		internal void Initialize (IInputManager inputManager, UnityAppStateBase parentState) {
			_inputManager = inputManager;
			_parentState = parentState;
			gameObject.SetActive(false);
		}
		public bool Enabled {
			get {
				return gameObject.activeSelf;
			}
			// The setter acts only on a real change. When the parent is a UnityAppState, it also
			// toggles UI input on every content object of that state before flipping the
			// GameObject. Other UnityAppStateBase types only get the GameObject change.
			set {
				if(gameObject.activeSelf != value) {
					if(_parentState is UnityAppState) {
						foreach(var go in _parentState.ContentManagerInternal.Content) {
							UnityUtility.EnableUiInput(go, value);
						}
					}
					gameObject.SetActive(value);
				}
			}
		}
		public UnityEngine.GameObject Root {
			get {
				return gameObject;
			}
		}
		/// <summary>
		/// Each Create* call forwards to the shared input manager and passes this GameObject as the
		/// target, so every recognizer made here is tied to this state's input object.
		/// </summary>
		public ITapGestureRecognizer CreateTapRecognizer (int numberOfTouchesRequired) {
			return _inputManager.CreateTapRecognizer(numberOfTouchesRequired, gameObject);
		}
		public ILongPressGestureRecognizer CreateLongPressRecognizer () {
			return _inputManager.CreateLongPressRecognizer(gameObject);
		}
		public IPanGestureRecognizer CreatePanRecognizer (int minimumNumberOfTouches, int maximumNumberOfTouches) {
			return _inputManager.CreatePanRecognizer(minimumNumberOfTouches, maximumNumberOfTouches, gameObject);
		}
		public IPinchGestureRecognizer CreatePinchRecognizer () {
			return _inputManager.CreatePinchRecognizer(gameObject);
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Adapts a Unity AsyncOperation to IAsyncOperation with no notion of failure. Status stays
	/// Executing until isDone and then becomes CompletedSuccessfully, so IsCompletedSuccessfully
	/// and IsCompleted always agree.
	/// </summary>
	internal class UnityAsyncOperationWrapper : IAsyncOperation, IAsyncWaitHandle, INamedContext {
		readonly string _name;
		readonly UnityEngine.AsyncOperation _op;
		public UnityAsyncOperationWrapper (string name, UnityEngine.AsyncOperation op) {
			_name = name;
			_op = op;
		}
		public bool IsCompletedSuccessfully {
			get {
				return _op.isDone;
			}
		}
		public float Progress {
			get {
				return _op.progress;
			}
		}
		public AsyncOperationStatusId Status {
			get {
				if(!_op.isDone) {
					return AsyncOperationStatusId.Executing;
				} else {
					return AsyncOperationStatusId.CompletedSuccessfully;
				}
			}
		}
		public string StatusText {
			get {
				return string.Empty;
			}
		}
		public bool IsCompleted {
			get {
				return _op.isDone;
			}
		}
		/// <summary>
		/// The raw AsyncOperation is returned so a coroutine can yield on it directly.
		/// </summary>
		public object WaitHandle {
			get {
				return _op;
			}
		}
		public string Name {
			get {
				return _name;
			}
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// A tree of async work. Each node may run its own operation (made by InitOperation) and then
	/// its children. Status moves from Pending to Executing to CompletedSuccessfully or
	/// CompletedWithError, and children can be added only while Pending.
	/// </summary>
	internal class UnityAsyncQueue : IAsyncQueue, IAsyncOperation, IAsyncWaitHandle, INamedContext, IAsyncQueueItemFactory, IAsyncQueueItem {
		readonly UnityEngine.MonoBehaviour _parentBehaviour;
		readonly string _name;
		System.Collections.Generic.List<UnityAsyncQueue> _children;
		IAsyncQueueItem _failedItem;
		/// <summary>
		/// Result of InitOperation. It may be an IAsyncWaitHandle, a Unity AsyncOperation, a WWW,
		/// any other yieldable object, or null for a pure group.
		/// </summary>
		object _op;
		AsyncOperationStatusId _status;
		UnityEngine.Coroutine _handle;
		/// <summary>
		/// Highest progress reported so far; Progress only raises it, so the value a caller reads
		/// never goes down.
		/// </summary>
		float _progress;
		/// <summary>
		/// Relative share of this node in its parent's weighted progress average.
		/// </summary>
		float _weight = 1f;
		System.EventHandler _completedHandler;
		System.EventHandler _completedSuccessfullyHandler;
		System.EventHandler _failedHandler;
		public UnityAsyncQueue (string name, UnityEngine.MonoBehaviour parentBehaviour) {
			_name = name;
			_parentBehaviour = parentBehaviour;
		}
		/// <summary>
		/// Execute is one-shot: a second call throws. InitOperation runs only here, so an item's
		/// operation is not created until its queue actually starts. The returned coroutine can be
		/// yielded.
		/// </summary>
		public UnityEngine.Coroutine Execute () {
			if(_status != AsyncOperationStatusId.Pending) {
				throw new System.InvalidOperationException();
			}
			_status = AsyncOperationStatusId.Executing;
			_op = InitOperation();
			_handle = _parentBehaviour.StartCoroutine(ProcessInternal());
			return _handle;
		}
		/// <summary>
		/// Returning null means the node has no own operation and only waits for its children.
		/// </summary>
		protected virtual object InitOperation () {
			return null;
		}
		public IAsyncQueueItem FailedItem {
			get {
				return _failedItem;
			}
		}
		public event System.EventHandler OperationCompleted {
			add {
				_completedHandler += value;
			}
			remove {
				_completedHandler -= value;
			}
		}
		public event System.EventHandler OperationCompletedSuccessfully {
			add {
				_completedSuccessfullyHandler += value;
			}
			remove {
				_completedSuccessfullyHandler -= value;
			}
		}
		public event System.EventHandler OperationFailed {
			add {
				_failedHandler += value;
			}
			remove {
				_failedHandler -= value;
			}
		}
		/// <summary>
		/// When true, a failed own operation still raises OperationFailed, but processing goes on
		/// to the children instead of stopping with an error.
		/// </summary>
		public bool IgnoreOperationError {
			get;
			set;
		}
		public float Weight {
			get {
				return _weight;
			}
			// Negative weights are clamped to zero; a zero-weight child adds nothing to its
			// parent's average.
			set {
				if(value < 0f) {
					_weight = 0f;
				} else {
					_weight = value;
				}
			}
		}
		public IAsyncOperation Operation {
			get {
				return _op as IAsyncOperation;
			}
		}
		public bool IsCompletedSuccessfully {
			get {
				return _status == AsyncOperationStatusId.CompletedSuccessfully;
			}
		}
		public float Progress {
			get {
				float p = 0f;
				// A pending queue reports 0. An own operation plus children split progress evenly,
				// so op 0.4 and children 0.8 give 0.6. A node with neither reports 1.
				if(_status != AsyncOperationStatusId.Pending) {
					if(_children != null && _children.Count > 0) {
						if(_op != null) {
							p = (GetOperationProgress() + CalcChildrenProgress())*0.5f;
						} else {
							p = CalcChildrenProgress();
						}
					} else if(_op != null) {
						p = GetOperationProgress();
					} else {
						p = 1f;
					}
				}
				if(p > _progress) {
					_progress = p;
				}
				return _progress;
			}
		}
		public AsyncOperationStatusId Status {
			get {
				return _status;
			}
		}
		public string StatusText {
			get {
				if(_op != null) {
					return GetOperationStatusText();
				}
				return string.Empty;
			}
		}
		public bool IsCompleted {
			get {
				return _status == AsyncOperationStatusId.CompletedSuccessfully || _status ==AsyncOperationStatusId.CompletedWithError;
			}
		}
		/// <summary>
		/// Reading the handle starts a pending queue, so yielding on WaitHandle alone is enough to
		/// run it.
		/// </summary>
		public object WaitHandle {
			get {
				if(_status == AsyncOperationStatusId.Pending) {
					Execute();
				}
				return _handle;
			}
		}
		public string Name {
			get {
				return _name;
			}
		}
		/// <summary>
		/// The factory is stored, not called here; it runs when the item executes. Items and groups
		/// keep insertion order, and that order drives both awaiting and the failure check.
		/// </summary>
		public IAsyncQueueItem CreateItem (string itemName, System.Func<object> opFactory) {
			if(_status != AsyncOperationStatusId.Pending) {
				throw new System.InvalidOperationException();
			}
			return AddChild(new UnityAsyncQueueItem(itemName, _parentBehaviour, opFactory));
		}
		public IAsyncQueueItem CreateItemGroup (string groupName) {
			if(_status != AsyncOperationStatusId.Pending) {
				throw new System.InvalidOperationException();
			}
			return AddChild(new UnityAsyncQueue(groupName, _parentBehaviour));
		}
		/// <summary>
		/// The display name falls back from the queue's own name, to a named operation, to a WWW
		/// url, and then to the type name.
		/// </summary>
		public override string ToString () {
			if(!string.IsNullOrEmpty(_name)) {
				return _name;
			} else if(_op is INamedContext) {
				return (_op as INamedContext).Name;
			} else if(_op is UnityEngine.WWW) {
				return (_op as UnityEngine.WWW).url;
			}
			return base.ToString();
		}
		/// <summary>
		/// A nested IAsyncWaitHandle is unwrapped so the coroutine waits on its handle. If the
		/// operation is itself a UnityAsyncQueue, reading that handle also starts it.
		/// </summary>
		object GetOperationWaitHandle () {
			if(_op is IAsyncWaitHandle) {
				return (_op as IAsyncWaitHandle).WaitHandle;
			} else {
				return _op;
			}
		}
		/// <summary>
		/// Operation kinds not listed here report 0 progress until the node completes.
		/// </summary>
		float GetOperationProgress () {
			if(_op is IAsyncWaitHandle) {
				return (_op as IAsyncOperation).Progress;
			} else if(_op is UnityEngine.AsyncOperation) {
				return (_op as UnityEngine.AsyncOperation).progress;
			} else if(_op is UnityEngine.WWW) {
				return (_op as UnityEngine.WWW).progress;
			}
			return 0f;
		}
		string GetOperationStatusText () {
			if(_op is IAsyncWaitHandle) {
				return (_op as IAsyncOperation).StatusText;
			} else if(_op is UnityEngine.WWW) {
				return (_op as UnityEngine.WWW).error;
			}
			return string.Empty;
		}
		/// <summary>
		/// A ResourceRequest counts as success only if it produced a non-null asset, and a WWW only
		/// if it finished with no error text. Any other object type is treated as failed.
		/// </summary>
		bool GetOperationSuccess () {
			if(_op is IAsyncWaitHandle) {
				return (_op as IAsyncOperation).IsCompletedSuccessfully;
			} else if(_op is UnityEngine.AsyncOperation) {
				bool success = (_op as UnityEngine.AsyncOperation).isDone;
				if(_op is UnityEngine.ResourceRequest) {
					return success && (_op as UnityEngine.ResourceRequest).asset != null;
				}
				return success;
			} else if(_op is UnityEngine.WWW) {
				var www = _op as UnityEngine.WWW;
				return www.isDone && string.IsNullOrEmpty(www.error);
			}
			return false;
		}
		/// <summary>
		/// The own operation is awaited first. OperationCompleted gets this queue as sender, while
		/// the success and failure events get the operation itself. If the operation fails without
		/// IgnoreOperationError, the children never start and stay Pending.
		/// </summary>
		System.Collections.IEnumerator ProcessInternal () {
			if(_op != null) {
				yield return GetOperationWaitHandle();
				if(_completedHandler != null) {
					_completedHandler(this, System.EventArgs.Empty);
				}
				if(GetOperationSuccess()) {
					if(_completedSuccessfullyHandler != null) {
						_completedSuccessfullyHandler(_op, System.EventArgs.Empty);
					}
				} else {
					if(_failedHandler != null) {
						_failedHandler(_op, System.EventArgs.Empty);
					}
					if(!IgnoreOperationError) {
						_status = AsyncOperationStatusId.CompletedWithError;
						_failedItem = this;
						yield break;
					}
				}
			}
			if(_children != null) {
				// All children are started before any is awaited, so they run side by side.
				// Awaiting in list order then lasts until the slowest one ends.
				foreach(var child in _children) {
					child.Execute();
				}
				foreach(var child in _children) {
					yield return child.WaitHandle;
				}
				// The first failed child in list order decides the error, and its FailedItem
				// carries the deepest failing node up the tree.
				foreach(var child in _children) {
					if(!child.IsCompletedSuccessfully) {
						_status = AsyncOperationStatusId.CompletedWithError;
						_failedItem = child.FailedItem;
						yield break;
					}
				}
			}
			_status = AsyncOperationStatusId.CompletedSuccessfully;
		}
		/// <summary>
		/// Weighted average of child progress. For example, weights 1 and 3 with progress 1.0 and
		/// 0.2 give (1 + 0.6) / 4 = 0.4. If all weights are zero, the children count as done (1).
		/// Reading child.Progress also updates each child's stored maximum.
		/// </summary>
		float CalcChildrenProgress () {
			float p = 0f;
			float w = 0f;
			foreach(var child in _children) {
				w += child.Weight;
				p += child.Progress*child.Weight;
			}
			if(w > float.Epsilon) {
				return p/w;
			}
			return 1f;
		}
		/// <summary>
		/// The list is created on first use; a null _children means no children, and both Progress
		/// and ProcessInternal check for that.
		/// </summary>
		IAsyncQueueItem AddChild (UnityAsyncQueue item) {
			if(_children == null) {
				_children = new System.Collections.Generic.List<UnityAsyncQueue>(4);
			}
			_children.Add(item);
			return item;
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// A leaf whose operation comes from its factory at Execute time. With a null factory it
	/// behaves like an empty group and completes successfully.
	/// </summary>
	internal class UnityAsyncQueueItem : UnityAsyncQueue {
		System.Func<object> _opFactory;
		public UnityAsyncQueueItem (string name, UnityEngine.MonoBehaviour parentBehaviour, System.Func<object> op) : base(name, parentBehaviour) {
			_opFactory = op;
		}
		protected override object InitOperation () {
			if(_opFactory != null) {
				return _opFactory();
			}
			return base.InitOperation();
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Owns one AudioListener child carrying two master sources. The looping music source ignores
	/// listener volume; the sound source does not. Both are 2D. Their enabled flags act as the
	/// persisted on/off switches, and their volumes are copied onto other sources when those are
	/// played.
	/// </summary>
	internal class UnityAudioManager : UnityServiceManager, IUnityAudioManager {
		const string SoundOnValueName = "SoundOn";
		const string MusicOnValueName = "MusicOn";
		[UnityEngine.SerializeField, ReadOnlyField("Audio Listener")]
		UnityEngine.GameObject _audioListenerGo;
		UnityEngine.AudioSource _musicSource;
		UnityEngine.AudioSource _soundSource;
		System.EventHandler _soundSetttingsChanged;
		System.EventHandler _musicSetttingsChanged;
		/// <summary>
		/// Maps each clip to the shared source created for it by Play. Instances made with
		/// forceNewInstance are not recorded here.
		/// </summary>
		System.Collections.Generic.Dictionary<UnityEngine.AudioClip, UnityEngine.AudioSource> _clips = new System.Collections.Generic.Dictionary<UnityEngine.AudioClip, UnityEngine.AudioSource>();
		/// <summary>
		/// Called by UnityAudioSource when its playback ends; the entry is removed by clip key
		/// before the object is destroyed.
		/// </summary>
		internal void RemoveAudioSource (UnityEngine.AudioSource source) {
			_clips.Remove(source.clip);
			Destroy(source.gameObject);
		}
		/// <summary>
		/// The listener object must exist before the sources are added to it. InitSettings runs
		/// last so stored on/off values override the freshly enabled sources.
		/// </summary>
		protected override void OnInitialize () {
			base.OnInitialize();
			_audioListenerGo = UnityExtensions.CreateChild(gameObject, "AudioListener", typeof(UnityEngine.AudioListener));
			_musicSource = _audioListenerGo.AddComponent<UnityEngine.AudioSource>();
			_musicSource.ignoreListenerVolume = true;
			_musicSource.spatialBlend = 0f;
			_musicSource.loop = true;
			_soundSource = _audioListenerGo.AddComponent<UnityEngine.AudioSource>();
			_soundSource.spatialBlend = 0f;
			InitSettings();
		}
		public event System.EventHandler MusicSettingsChanged {
			add {
				_musicSetttingsChanged += value;
			}
			remove {
				_musicSetttingsChanged -= value;
			}
		}
		public event System.EventHandler SoundSettingsChanged {
			add {
				_soundSetttingsChanged += value;
			}
			remove {
				_soundSetttingsChanged -= value;
			}
		}
		public UnityEngine.AudioSource MusicSource {
			get {
				return _musicSource;
			}
		}
		public UnityEngine.AudioSource SoundSource {
			get {
				return _soundSource;
			}
		}
		public UnityEngine.GameObject ListenerParentGo {
			get {
				var parent = _audioListenerGo.transform.parent;
				return parent != null ? parent.gameObject : gameObject;
			}
			// A null value moves the listener back under this manager. Local position and rotation
			// are reset so the listener sits at the new parent's origin.
			set {
				if(value != null) {
					_audioListenerGo.transform.SetParent(value.transform, false);
				} else {
					_audioListenerGo.transform.SetParent(transform, false);
				}
				_audioListenerGo.transform.localPosition = UnityEngine.Vector3.zero;
				_audioListenerGo.transform.localRotation = UnityEngine.Quaternion.identity;
			}
		}
		public void PlaySound (UnityEngine.GameObject go, bool resetIfAlreadyPlaying) {
			if(go != null) {
				PlaySound(go.GetComponent<UnityEngine.AudioSource>(), resetIfAlreadyPlaying);
			}
		}
		public void PlaySound (UnityEngine.AudioSource source, bool resetIfAlreadyPlaying) {
			// Playback needs both the given source and the master sound source to be active and
			// enabled, so SoundOn false mutes these calls. The volume is copied at play time only,
			// so later volume changes don't reach a sound already playing.
			if(source != null && source.isActiveAndEnabled && _soundSource.isActiveAndEnabled) {
				if(resetIfAlreadyPlaying || !source.isPlaying) {
					source.volume = _soundSource.volume;
					source.Play();
				}
			}
		}
		public void PlayMusic (UnityEngine.AudioClip clip) {
			// The clip is assigned even when music is off, and a null clip clears it.
			_musicSource.clip = clip;
			if(clip != null && _musicSource.isActiveAndEnabled) {
				_musicSource.Play();
			}
		}
		public void PlayMusic (UnityEngine.AudioSource source) {
			// Unlike PlaySound, this never restarts a source that is already playing.
			if(source != null && source.isActiveAndEnabled && _musicSource.isActiveAndEnabled && !source.isPlaying) {
				source.volume = _musicSource.volume;
				source.Play();
			}
		}
		public IUnityAudioSource Play (UnityEngine.AudioClip clip, bool forceNewInstance) {
			UnityEngine.AudioSource source;
			// An existing entry means that clip's shared source is still alive. Without
			// forceNewInstance its wrapper is returned and playback is not restarted. New wrappers
			// start playing inside Initialize.
			if(_clips.TryGetValue(clip, out source)) {
				if(forceNewInstance) {
					var go = gameObject.CreateChild((clip).name);
					source = go.AddComponent<UnityEngine.AudioSource>();
					source.playOnAwake = false;
					source.clip = clip;
					var uas = go.AddComponent<UnityAudioSource>();
					uas.Initialize(source, this);
					return uas;
				} else {
					return source.gameObject.GetComponent<UnityAudioSource>();
				}
			}
			{
				var go = gameObject.CreateChild((clip).name);
				source = go.AddComponent<UnityEngine.AudioSource>();
				source.playOnAwake = false;
				source.clip = clip;
				var uas = go.AddComponent<UnityAudioSource>();
				uas.Initialize(source, this);
				_clips.Add(clip, source);
				return uas;
			}
		}
		public float MusicVolume {
			get {
				return _musicSource.volume;
			}
			set {
				// The change event fires only when the value differs beyond Mathf.Approximately.
				// Volume is not written to user settings, unlike MusicOn.
				if(!UnityEngine.Mathf.Approximately(_musicSource.volume, value)) {
					_musicSource.volume = value;
					if(_musicSetttingsChanged != null) {
						_musicSetttingsChanged(this, System.EventArgs.Empty);
					}
				}
			}
		}
		public bool MusicOn {
			get {
				// The getter uses isActiveAndEnabled, so it also reads false while the listener
				// object is inactive, while the setter compares only the enabled flag.
				return _musicSource.isActiveAndEnabled;
			}
			set {
				if(_musicSource.enabled != value) {
					_musicSource.enabled = value;
					if(_musicSetttingsChanged != null) {
						_musicSetttingsChanged(this, System.EventArgs.Empty);
					}
					AppTools.UserSettings.SetValue(MusicOnValueName, value);
				}
			}
		}
		public float SoundVolume {
			get {
				return _soundSource.volume;
			}
			set {
				if(!UnityEngine.Mathf.Approximately(_soundSource.volume, value)) {
					_soundSource.volume = value;
					if(_soundSetttingsChanged != null) {
						_soundSetttingsChanged(this, System.EventArgs.Empty);
					}
				}
			}
		}
		public bool SoundOn {
			get {
				return _soundSource.isActiveAndEnabled;
			}
			set {
				if(_soundSource.enabled != value) {
					_soundSource.enabled = value;
					if(_soundSetttingsChanged != null) {
						_soundSetttingsChanged(this, System.EventArgs.Empty);
					}
					AppTools.UserSettings.SetValue(SoundOnValueName, value);
				}
			}
		}
		public override string Name {
			get {
				return "AudioManager";
			}
		}
		/// <summary>
		/// Stored values are applied only when present; otherwise each source keeps the enabled
		/// state it was created with.
		/// </summary>
		void InitSettings () {
			bool value;
			if(AppTools.UserSettings.GetValue(SoundOnValueName, out value)) {
				_soundSource.enabled = value;
			}
			if(AppTools.UserSettings.GetValue(MusicOnValueName, out value)) {
				_musicSource.enabled = value;
			}
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Handle for one playback made by UnityAudioManager.Play. A coroutine polls the source each
	/// frame; when playback stops, the source is handed back to the manager to be destroyed and
	/// cleared here, and later calls become no-ops.
	/// </summary>
	internal class UnityAudioSource : UnityEngine.MonoBehaviour, IUnityAudioSource {
		UnityAudioManager _manager;
		UnityEngine.AudioSource _source;
		UnityEngine.Coroutine _handle;
		internal void Initialize (UnityEngine.AudioSource source, UnityAudioManager manager) {
			_manager = manager;
			_source = source;
			Play();
		}
		public UnityEngine.AudioClip Clip {
			get {
				return _source.clip;
			}
		}
		public bool Loop {
			get {
				return _source != null && _source.loop;
			}
			set {
				if(_source != null) {
					_source.loop = value;
				}
			}
		}
		/// <summary>
		/// Normalized position in the clip. For example, time 1 s in a 4 s clip reads 0.25, and
		/// setting 1.5 clamps to 1, which puts time at 4 s.
		/// </summary>
		public float Phase {
			get {
				if(_source != null) {
					return _source.time/_source.clip.length;
				}
				return 0f;
			}
			set {
				if(_source != null) {
					_source.time = UnityEngine.Mathf.Clamp01(value)*_source.clip.length;
				}
			}
		}
		public float Volume {
			get {
				if(_source != null) {
					return _source.volume;
				}
				return 0f;
			}
			set {
				if(_source != null) {
					_source.volume = value;
				}
			}
		}
		public void Pause () {
			if(_source != null) {
				_source.Pause();
			}
		}
		public void Play () {
			if(_source != null) {
				_source.Play();
				// The handle check keeps repeated Play calls from starting a second watcher
				// coroutine.
				if(_handle == null) {
					_handle = StartCoroutine(PlayInternal());
				}
			}
		}
		public void Stop () {
			if(_source != null) {
				_source.Stop();
				StopCoroutine(_handle);
				StopInternal();
			}
		}
		public bool IsCompleted {
			get {
				// True once the watcher is cleared, either by the natural end of playback or by
				// Stop.
				return _handle == null;
			}
		}
		public object WaitHandle {
			// The coroutine can be yielded to wait for playback to end; it is null after
			// completion.
			get {
				return _handle;
			}
		}
		System.Collections.IEnumerator PlayInternal () {
			while(_source.isPlaying) {
				yield return null;
			}
			StopInternal();
		}
		/// <summary>
		/// Releases the source through the manager. Clearing _source makes the wrapper inert, and
		/// clearing _handle makes IsCompleted true.
		/// </summary>
		void StopInternal () {
			_manager.RemoveAudioSource(_source);
			_source = null;
			_handle = null;
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Runs a delegate periodically from Update. While idle it adds up frame time. Once past the
	/// minimum timeout, it starts the delegate when Run was requested or the repeat timeout is
	/// reached. A returned async result pauses the timer until that result completes, and then
	/// OnOperationCompleted is called.
	/// </summary>
	internal class UnityTimedOperation : UnityDisposableBehaviour, ITimedOperation {
		[UnityEngine.SerializeField, ReadOnlyField]
		int _minRepeatTimeout;
		[UnityEngine.SerializeField, ReadOnlyField]
		int _repeatTimeout;
		[UnityEngine.SerializeField, ReadOnlyField]
		float _time;
		ITimedOperationDelegate _operation;
		object _asyncResult;
		bool _needUpdate;
		internal void Initialize (int repeatTimeout, int minRepeatTimeout, ITimedOperationDelegate op, TimedOperationFlags flags) {
			_operation = op;
			_minRepeatTimeout = minRepeatTimeout;
			_repeatTimeout = repeatTimeout;
			// InvokeFirstTime presets the elapsed time to the repeat timeout so the first frame
			// fires. For example, with repeat 5 and min 1, _time becomes 5, then 5.016 after one
			// frame, which passes both checks.
			if((flags & TimedOperationFlags.InvokeFirstTime) != 0) {
				_time = repeatTimeout;
			}
		}
		void Update () {
			// A non-null result that is neither IAsyncOperation nor IAsyncResult never counts as
			// completed, so the timer stays in this waiting branch.
			if(_asyncResult != null) {
				bool completed = false;
				if(_asyncResult is IAsyncOperation) {
					completed = (_asyncResult as IAsyncOperation).IsCompleted;
				} else if(_asyncResult is System.IAsyncResult) {
					completed = (_asyncResult as System.IAsyncResult).IsCompleted;
				}
				if(completed) {
					_operation.OnOperationCompleted(_asyncResult);
					_asyncResult = null;
				}
			} else {
				_time += UnityEngine.Time.deltaTime;
				// The minimum check is strict and the repeat check is inclusive. With min 2 and
				// repeat 10, a Run() at 1.5 s fires once elapsed time passes 2 s; without Run it
				// fires at 10 s.
				if(_time > _minRepeatTimeout) {
					if(_needUpdate || _time >= _repeatTimeout) {
						// The delegate receives the full elapsed time since the last start or
						// Reset, not the frame delta. A null return restarts the timer at once.
						float deltaTime = _time;
						_time = 0f;
						_needUpdate = false;
						_asyncResult = _operation.OnOperationStarted(deltaTime);
					}
				}
			}
		}
		protected override void Dispose (bool disposing) {
			// Unity's overloaded bool check skips Destroy when the object has already been
			// destroyed.
			if(this) {
				Destroy(gameObject);
			}
		}
		public int RepeatTimeout {
			get {
				return _repeatTimeout;
			}
		}
		public int MinRepeatTimeout {
			get {
				return _minRepeatTimeout;
			}
		}
		public void Run () {
			// The request is honoured only after the minimum timeout, and only once no async
			// result is pending; it stays set until the next start.
			_needUpdate = true;
		}
		public void Reset () {
			// Restarts the countdown only; a pending Run request or async result is left as is.
			_time = 0f;
		}
	}
}
namespace PrineFen.Foundation.Unity {
	/// <summary>
	/// Each operation lives on its own child GameObject, so the transform hierarchy is the storage.
	/// Count, Contains, ToArray and enumeration read the children in sibling order, and Clear
	/// destroys them.
	/// </summary>
	internal class UnityTimedOperationCollection : UnityEngine.MonoBehaviour, ITimedOperationCollection {
		public ITimedOperation Add (int repeatTimeout, int minRepeatTimeout, ITimedOperationDelegate op, TimedOperationFlags flags) {
			var go = gameObject.CreateChild("TimedOperation");
			var uto = go.AddComponent<UnityTimedOperation>();
			uto.Initialize(repeatTimeout, minRepeatTimeout, op, flags);
			return uto;
		}
		public void Clear () {
			gameObject.DestroyChildren();
		}
		public int Count {
			get {
				return transform.childCount;
			}
		}
		public bool IsEmpty {
			get {
				return transform.childCount == 0;
			}
		}
		public bool Contains (ITimedOperation op) {
			for(int i = 0; i < transform.childCount; i++) {
				if(transform.GetChild(i).GetComponent<ITimedOperation>() == op) {
					return true;
				}
			}
			return false;
		}
		public ITimedOperation[] ToArray () {
			var result = new ITimedOperation[transform.childCount];
			for(int i = 0; i < transform.childCount; i++) {
				result[i] = transform.GetChild(i).GetComponent<ITimedOperation>();
			}
			return result;
		}
		public System.Collections.Generic.IEnumerator<ITimedOperation> GetEnumerator () {
			for(int i = 0; i < transform.childCount; i++) {
				yield return transform.GetChild(i).GetComponent<ITimedOperation>();
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
namespace PrineFen.Foundation.Unity {
	internal class UnityConsole : UnityServiceManager, IConsole {
		const string _truncatedMessage = "...";
		/// <summary>
		/// One builder is reused by every log call and cleared at the start of each message.
		/// </summary>
		System.Text.StringBuilder _text = new System.Text.StringBuilder(1024);
		int _maxMessageLength;
		public int MaxMessageLength {
			get {
				return _maxMessageLength;
			}
			set {
				// Negative values become 0, and 0 means no length limit.
				_maxMessageLength = System.Math.Max(0, value);
			}
		}
		public void Log (string format, params object[] args) {
			UnityEngine.Debug.Log(ComposeLogMessage(null, format, args));
		}
		public void Log (INamedContext context, string format, params object[] args) {
			UnityEngine.Debug.Log(ComposeLogMessage(context, format, args));
		}
		public void LogWarning (string format, params object[] args) {
			UnityEngine.Debug.LogWarning(ComposeLogMessage(null, format, args));
		}
		public void LogWarning (INamedContext context, string format, params object[] args) {
			UnityEngine.Debug.LogWarning(ComposeLogMessage(context, format, args));
		}
		public void LogError (string format, params object[] args) {
			UnityEngine.Debug.LogError(ComposeLogMessage(null, format, args));
		}
		public void LogError (INamedContext context, string format, params object[] args) {
			UnityEngine.Debug.LogError(ComposeLogMessage(context, format, args));
		}
		public void LogException (System.Exception e) {
			// The exception text is passed as the format with null args, so it is appended
			// verbatim and any braces in it are not parsed.
			UnityEngine.Debug.LogError(ComposeLogMessage(null, e.ToString(), null));
		}
		public void LogException(INamedContext context, System.Exception e) {
			UnityEngine.Debug.LogError(ComposeLogMessage(context, e.ToString(), null));
		}
		public void LogDebug (string format, params object[] args) {
		}
		public override string Name {
			get {
				return "Console";
			}
		}
		/// <summary>
		/// Builds "[name]: " plus the message and then truncates. For example, context "Net",
		/// format "x={0}", args [5] and max 6 give "[Net]: x=5" (10 chars), which is cut to
		/// "[Net]:" and then gets "...". The result can therefore exceed the limit by three
		/// characters.
		/// </summary>
		string ComposeLogMessage(INamedContext context, string format, object[] args) {
			_text.Length = 0;
			if(context != null) {
				_text.Append('[');
				_text.Append(context.Name);
				_text.Append("]: ");
			}
			// With no args the format is appended literally, so braces in plain messages don't
			// throw.
			if(args != null && args.Length != 0) {
				_text.AppendFormat(format, args);
			} else {
				_text.Append(format);
			}
			if(_maxMessageLength != 0) {
				bool s = _text.Length > _maxMessageLength;
				_text.Length = System.Math.Min(_text.Length, _maxMessageLength);
				if(s) {
					_text.Append(_truncatedMessage);
				}
			}
			return _text.ToString();
		}
	}
}
