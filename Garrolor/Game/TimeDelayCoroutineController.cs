using System.Collections.Generic;
using UnityEngine;
using System;

namespace Garrolor.Game
{
	/// <summary>
	/// This is light analog of Corutin object. You can start some Coroutin method,
	/// and Coroutin method can indicate delay ever when return value from iterator.
	/// </summary>
	/// <remarks>
	/// You can start Coroutin method and return from this method the delay as value, not as yield expression.
	/// Calll Update(deltaTime) for each frame and after delay launch Coroutin method for next iteration.
	/// Coroutin method can start others Coroutin methods.
	/// To avoid mistake, you must store IEnumerator object of Corutin method in varible,
	/// and save indexes within List of Coroutin methods.
	/// </remarks>
	public class TimeDelayCoroutineController : IDisposable
	{
		public float CurrentFrameTime
		{
			get { return _currentFrameTime; }
		}

		public void Start(IEnumerator<float> newTimeDelayCoroutin)
		{
			// move to first time.
			newTimeDelayCoroutin.MoveNext();
			// MoveNext runs first so Current holds the first delay before Update compares against
			// it.
			_timeDelayCoroutine.Add(newTimeDelayCoroutin);
			// The two lists stay the same length. Index i in each belongs to the same coroutine.
			_timeAccumulator.Add(0);
		}

		public void Update()
		{
			Update(Time.deltaTime);
		} // Update

		public void Update(float frameTime)
		{
			_currentFrameTime = frameTime;
			// iterate only for index within List scope.
			for (int index = _timeAccumulator.Count - 1; index >= 0; index--)
			{
				if (!Update(index))
				{
					// object destroed.
					_timeAccumulator.RemoveAt(index);
					_timeDelayCoroutine[index]?.Reset();
					_timeDelayCoroutine.RemoveAt(index);
				} // if destroyed
			} // for all coroutins.
		} // Update(deltaTime)

		public void StopAll()
		{
			_timeDelayCoroutine.Clear();
			_timeAccumulator.Clear();
		}

		public void Dispose()
		{
			StopAll();
		}

		#region Private members.

		/// <summary>
		/// Make all simple logic, update time and start Coroutin method. remove finished Coroutin methods.
		/// </summary>
		/// <param name="index">inter of curent Coroutin.</param>
		/// <returns>false if object destoyed.</returns>
		private bool Update(int index)
		{
			// Time accumulates until it reaches the yielded delay, then resets to 0 and drops the
			// leftover. With a delay of 0.5 and frames of 0.3, the coroutine fires at 0.6, and the
			// next wait starts from 0.
			_timeAccumulator[index] += _currentFrameTime;

			// time to run.
			if (_timeDelayCoroutine[index] != null &&
				_timeAccumulator[index] >= _timeDelayCoroutine[index].Current)
			{
				// signature like: yield return newDelayTime; 
				// or finished Counine method.
				if (!_timeDelayCoroutine[index].MoveNext())
				{
					// Counine method finished.
					_timeDelayCoroutine[index] = null;
				} // if continue

				_timeAccumulator[index] = 0;
			} // if time of impact.

			return _timeDelayCoroutine[index] != null;
		}
		#endregion
		#region private fields.

		private float _currentFrameTime;
		private List<float> _timeAccumulator = new List<float>();
		private List<IEnumerator<float>> _timeDelayCoroutine = new List<IEnumerator<float>>();
		#endregion
	} // class TimeDelayCoroutineController
} // namespace Garrolor.Game
