/*
 * Runs a per-frame gesture state machine on a MonoBehaviour. While a Delegate is set, Update tries
 * to start a gesture from Possible, steps it each frame in Began, and resets it once it is
 * Recognized, Cancelled or Failed. Subclasses plug in through OnGestureStart, GetNextState,
 * OnGestureUpdate and OnGestureUpdateTouchPosition, and they expose touches through TouchCount and
 * GetTouch. RequireGestureRecognizerToFail chains recognizers: one whose target is mid-gesture
 * waits in PossibleToBegin. It is resumed when the target fails or is cancelled, and it is failed
 * when the target is recognized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PrineFen.Foundation.Unity
{
    // Apple base gesture recognizer
    /// <summary>
    /// For information about gestures in iOS see the following articles:
    /// Event Handling Guide for iOS
    /// 1. Event Handling Guide For iOS - http://developer.apple.com/library/ios/#documentation/EventHandling/Conceptual/EventHandlingiPhoneOS/Introduction/Introduction.html#//apple_ref/doc/uid/TP40009541
    /// 2. Gesture Recognizers - http://developer.apple.com/library/ios/#documentation/EventHandling/Conceptual/EventHandlingiPhoneOS/GestureRecognizers/GestureRecognizers.html#//apple_ref/doc/uid/TP40009541-CH8-SW1
    /// 3. Event Delivery: The Responder Chain - http://developer.apple.com/library/ios/#documentation/EventHandling/Conceptual/EventHandlingiPhoneOS/event_delivery_responder_chain/event_delivery_responder_chain.html#//apple_ref/doc/uid/TP40009541-CH4-SW1
    /// 4. UIEvent Class Reference - http://developer.apple.com/library/ios/#documentation/UIKit/Reference/UIEvent_Class/Reference/Reference.html
    /// </summary>
    internal abstract class UnityGestureRecognizer : UnityMonoBehaviour, IGestureRecognizer, IGestureInfo
    {
        /// <summary>
        /// Serialized so it can be set in the Inspector; when true and a mouse is present, OnStart
        /// offers the mouse to the subclass before touches.
        /// </summary>
        [SerializeField] private bool _emulateTouchesWithMouse = true;

        /// <summary>
        /// The single recognizer this one waits on, or null for no requirement;
        /// RequireGestureRecognizerToFail keeps it in step with the target's _failAcceptors list.
        /// </summary>
        private UnityGestureRecognizer _failTarget;
        /// <summary>
        /// Recognizers that named this one as their fail target; Fail and Cancel resume them, and
        /// End fails them.
        /// </summary>
        private List<UnityGestureRecognizer> _failAcceptors = new List<UnityGestureRecognizer>(4);

        private GestureRecognizerStateId _state;
        private GesturePhaseId _gesturePhase;
        private GestureInputSourceId _inputSource;
        /// <summary>
        /// Seconds summed from Time.deltaTime while in Began or PossibleToBegin, not a timestamp;
        /// Reset sets it back to 0, e.g. three Began frames of 0.016 give 0.048.
        /// </summary>
        private float _startedTime;

        public bool EmulateTouchesWithMouse
        {
            get { return _emulateTouchesWithMouse; }
            set { _emulateTouchesWithMouse = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                // Disabling mid-gesture cancels it, so recognizers waiting on this one get
                // resumed; one still in Possible has nothing to cancel. Unity skips Update while
                // disabled, so the Cancelled state is cleared on the first Update after
                // re-enabling.
                if (!value)
                {
                    if (_state != GestureRecognizerStateId.Possible)
                        Cancel();
                }
                enabled = value;
            }
        }

        public GestureRecognizerStateId State
        {
            get { return _state; }
            private set { _state = value; }
        }

        /// <summary>
        /// The recognizer implements IGestureInfo itself, so touch data is read live from this
        /// instance.
        /// </summary>
        public IGestureInfo TouchInfo
        {
            get { return this; }
        }

        /// <summary>
        /// Update does nothing while this is null, so a recognizer without a Delegate never starts;
        /// this class only invokes it through ExecuteDelegate.
        /// </summary>
        public Action<IGestureRecognizer> Delegate { get; set; }

        public void RequireGestureRecognizerToFail(IGestureRecognizer other)
        {
            // Unlinking from the old target first keeps this recognizer in at most one acceptor
            // list; passing the same target again removes and re-adds it, leaving no duplicate.
            if (_failTarget != null)
                _failTarget._failAcceptors.Remove(this);

            // A target that is null or not a UnityGestureRecognizer becomes null here, which
            // clears the requirement.
            _failTarget = other as UnityGestureRecognizer;

            if (_failTarget != null)
                _failTarget._failAcceptors.Add(this);
        }

        /// <summary>
        /// Returns to Possible with an Undefined phase and zero elapsed time; OnUpdate calls it
        /// right after End, Cancel or Fail.
        /// </summary>
        public virtual void Reset()
        {
            _startedTime = 0;
            _gesturePhase = GesturePhaseId.Undefined;
            State = GestureRecognizerStateId.Possible;
        }

        public virtual GestureTouchPosition CenterPoint
        {
            get
            {
                // One touch is returned as is; with more, X, Y, LastX and LastY are each averaged,
                // e.g. touches at (100, 200) and (300, 400) give (200, 300). With no touches it
                // throws, which the base class always does since its TouchCount is 0.
                int i, count = TouchCount;

                if (count > 0)
                {
                    if (count == 1)
                        return GetTouch(0);
                    else
                    {
                        // Calculate average of all touches
                        GestureTouchPosition pos;
                        GestureTouchPosition p = GetTouch(0);

                        for (i = 1; i < count; i++)
                        {
                            pos = GetTouch(i);
                            p.X += pos.X;
                            p.Y += pos.Y;
                            p.LastX += pos.LastX;
                            p.LastY += pos.LastY;
                        }

                        p.X /= count;
                        p.Y /= count;
                        p.LastX /= count;
                        p.LastY /= count;

                        return p;
                    }
                }

                throw new InvalidOperationException("No touches are available");
            }
        }

        public GesturePhaseId Phase
        {
            get { return _gesturePhase; }
        }

        public GestureInputSourceId InputSource
        {
            get { return _inputSource; }
        }

        public float TimeSinceStarted
        {
            get { return _startedTime; }
        }

        public virtual bool IsContinuous
        {
            get { return false; }
        }   

        public virtual int TouchCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Valid ids run from 0 to TouchCount - 1; the base has no touches, so every id throws.
        /// </summary>
        public virtual GestureTouchPosition GetTouch(int touchId)
        {
            throw new IndexOutOfRangeException();
        }

        public IEnumerator<GestureTouchPosition> GetEnumerator()
        {
            // TouchCount is read again on each step, so the sequence follows the count at the
            // moment each item is taken.
            for (int i = 0; i < TouchCount; i++)
                yield return GetTouch(i);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Helper for subclasses to notify the listener; a null Delegate is skipped.
        /// </summary>
        protected void ExecuteDelegate()
        {
            if (Delegate != null)
                Delegate(this);
        }

        /// <summary>
        /// Failing releases recognizers waiting on this one; Resume only acts on those in
        /// PossibleToBegin, which then start at once.
        /// </summary>
        protected void Fail()
        {
            State = GestureRecognizerStateId.Failed;
            var requiredAcceptors = _failAcceptors;
            foreach (var r in requiredAcceptors)
                r.Resume();
        }

        /// <summary>
        /// Acceptors treat a cancel like a failure: waiting ones are resumed.
        /// </summary>
        protected void Cancel()
        {
            State = GestureRecognizerStateId.Cancelled;
            var requiredAcceptors = _failAcceptors;
            foreach (var r in requiredAcceptors)
                r.Resume();
        }

        /// <summary>
        /// Recognition fails every acceptor, and each of those then resumes its own acceptors. An
        /// acceptor already in Began is switched to Failed without an Ended update, and its next
        /// Update resets it.
        /// </summary>
        protected void End()
        {
            State = GestureRecognizerStateId.Recognized;
            var requiredAcceptors = _failAcceptors;
            foreach (var r in requiredAcceptors)
                r.Fail();
        }

        /// <summary>
        /// Walks all current Unity touches and copies those still in progress into activeTouches,
        /// which must hold at least expectedTouchCount items. A touch that began this frame counts
        /// only if it is not over UI. Moved or Stationary touches count wherever they are, and
        /// Ended or Canceled ones are skipped.
        /// </summary>
        protected bool CheckContinuousGestureStart(int expectedTouchCount, Touch[] activeTouches)
        {
            int count = Input.touchCount;

            if (count >= expectedTouchCount) // if total number of touches (including those not world touches) is bigger or equal to expected -> continue
            {
                bool added;
                int wuCount = 0;
                int twuCount = 0;

                for (int i = 0; i < count; i++)
                {
                    var t = Input.GetTouch(i);

                    added = false;

                    if (t.phase != TouchPhase.Canceled && t.phase != TouchPhase.Ended)
                    {
                        if (t.phase == TouchPhase.Began)
                        {
                            if (IsWorldTouch(t.fingerId))
                            {
                                added = true;
                                wuCount++;
                            }
                        }
                        else
                            added = true;
                    }

                    if (added)
                    {
                        if (twuCount >= expectedTouchCount) // there are more active touches then expected -> do not start continuous gesture
                            return false;

                        activeTouches[twuCount] = t;
                        twuCount++;
                    }
                }

                // Exactly the expected touches are active. If Input also reports others (ended,
                // cancelled, or new over UI), this passes; otherwise one touch must have begun on
                // the world this frame. E.g. expecting 2 with just two Moved touches gives false,
                // while one Stationary touch plus one new world touch gives true.
                if (twuCount == expectedTouchCount)
                {
                    // All expected touches are on the world
                    if (count > expectedTouchCount)
                        return true;
                    else
                        return wuCount > 0;
                }
            }

            return false;
        }

        protected bool IsWorldTouch(int touchId = -1)
        {
            // True when the pointer is not over an EventSystem UI object; the default -1 is the id
            // the EventSystem uses for the mouse pointer.
            return !EventSystem.current.IsPointerOverGameObject(touchId);
        }

        protected bool OnStart()
        {
            // Touches are tried only if the mouse path is off or the subclass declines it; the
            // source that succeeds is stored and passed to every later callback of this gesture.
            if (Input.mousePresent && _emulateTouchesWithMouse && OnGestureStart(GestureInputSourceId.Mouse))
            {
                _inputSource = GestureInputSourceId.Mouse;
                return true;
            }
            if (Input.touchSupported && OnGestureStart(GestureInputSourceId.Touches))
            {
                _inputSource = GestureInputSourceId.Touches;
                return true;
            }

            return false;
        }

        protected void OnUpdate(bool started)
        {
            // Asks the subclass where the gesture goes next and turns that into phases and
            // notifications; started is true only on the first step, from TryStart or Resume.
            var nextState = GetNextState(_inputSource);
            // The first step announces Began unless the subclass already reports failure; so a
            // gesture recognized on that same step sends Began and then Ended in one call.
            if (started && nextState != GestureRecognizerStateId.Failed)
            {
                State = GestureRecognizerStateId.Began;
                _gesturePhase = GesturePhaseId.Began;
                OnGestureUpdate(_inputSource, _gesturePhase);
            }

            if (nextState == GestureRecognizerStateId.Began)
            {
                // Continuous gesture
                if (!started)
                {
                    // Later steps of a continuous gesture refresh the position before the Changed
                    // update, so handlers see both current and last coordinates.
                    _gesturePhase = GesturePhaseId.Changed;
                    OnGestureUpdateTouchPosition(_inputSource, false);
                    OnGestureUpdate(_inputSource, _gesturePhase);
                }
            }
            else if (nextState == GestureRecognizerStateId.Recognized)
            {
                // Recognition sends a final Ended update, then End fails any acceptors, then Reset
                // returns to Possible so the next frame can start a new gesture.
                _gesturePhase = GesturePhaseId.Ended;
                OnGestureUpdateTouchPosition(_inputSource, false);
                OnGestureUpdate(_inputSource, _gesturePhase);
                End();
                Reset();
            }
            else if (nextState == GestureRecognizerStateId.Cancelled)
            {
                // Cancelled sends no update to the subclass; the phase reads Ended only while
                // Cancel resumes acceptors, since Reset then sets it to Undefined.
                _gesturePhase = GesturePhaseId.Ended;
                Cancel();
                Reset();
            }
            else
            {
                // Any other state, Failed included, ends as a failure.
                _gesturePhase = GesturePhaseId.Ended;
                Fail();
                Reset();
            }
        }

        /// <summary>
        /// OnUpdate treats Began as continuing and Recognized, Cancelled or Failed as ending; the
        /// base returns Cancelled.
        /// </summary>
        protected virtual GestureRecognizerStateId GetNextState(GestureInputSourceId inputSource)
        {
            return GestureRecognizerStateId.Cancelled;
        }
        
        /// <summary>
        /// Returns true when the subclass sees a gesture starting on the given source; the base
        /// never starts one.
        /// </summary>
        protected virtual bool OnGestureStart(GestureInputSourceId inputSource)
        {
            return false;
        }

        protected virtual void OnGestureUpdate(GestureInputSourceId inputSource, GesturePhaseId gesturePhase)
        {
        }

        /// <summary>
        /// initialPosition is true only from TryStart, when a gesture's first position is taken.
        /// </summary>
        protected virtual void OnGestureUpdateTouchPosition(GestureInputSourceId inputSource
                                                            , bool initialPosition)
        {
        }

        // Private

        private void Update()
        {
            // Unity calls Update each frame while the component is enabled; without a Delegate the
            // recognizer stays in whatever state it has.
            if (Delegate != null)
            {
                switch (_state)
                {
                    case GestureRecognizerStateId.Possible:
                        TryStart();
                        break;

                    case GestureRecognizerStateId.Began:
                        // Elapsed time grows before stepping, so the subclass sees a total that
                        // includes this frame.
                        _startedTime += Time.deltaTime;
                        OnUpdate(false);
                        break;

                    case GestureRecognizerStateId.PossibleToBegin:
                        // Waiting on the fail target: only time advances until the target calls
                        // Resume.
                        _startedTime += Time.deltaTime;
                        break;

                    // Recognized, Cancelled, Failed go here
                    default:
                        // States set from outside, such as Failed from a target's End or Cancelled
                        // from disabling, are cleared here on the next frame.
                        Reset();
                        break;
                }
            }
        }

        private void TryStart()
        {
            if (OnStart())
            {
                // The first position is captured before any update, even if the gesture then has
                // to wait.
                OnGestureUpdateTouchPosition(_inputSource, true);

                // Fail requirement was not defined
                // Fail requirement was defined and was not triggered
                if (_failTarget == null || _failTarget._state != GestureRecognizerStateId.Began)
                {
                    // Only a target in Began blocks; a target in Possible or PossibleToBegin lets
                    // this one start at once.
                    OnUpdate(true);
                }
                else
                    // This gesture requires another one to fail - wait until this happens
                    State = GestureRecognizerStateId.PossibleToBegin;
            }
        }
        
        /// <summary>
        /// Called by the fail target from Fail or Cancel; only a recognizer still waiting in
        /// PossibleToBegin starts, with started true so it gets its Began update.
        /// </summary>
        private void Resume()
        {
            if (_state == GestureRecognizerStateId.PossibleToBegin)
                OnUpdate(true);
        }
    }
}
