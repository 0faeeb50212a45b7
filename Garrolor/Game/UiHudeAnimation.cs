/*
 * Shows resource amounts and count/limit pairs in a HUD. SetResource sets a target per resource,
 * and Update eases each running counter from its shown value to that target over _countDuration
 * seconds, writing the value to its view every frame. The limit pairs are written at once as
 * count/limit text.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>The resources HUD of a dialog: its counters run to each new value over a short time.</summary>
    public class UiHudeAnimation : HudUiResources
    {
        [SerializeField]
        private ResourceValueBehaviour[] _resources;

        [SerializeField]
        private ResourceValueBehaviour _limit;

        [SerializeField]
        private ResourceValueBehaviour _builders;

        [SerializeField]
        private ResourceValueBehaviour _storage;

        [SerializeField]
        private ResourceValueBehaviour _realmSize;

        [SerializeField]
        private float _countDuration = 0.5f;

        /// <summary>
        /// One counter per resource type, made on the first SetResource that shows it.
        /// </summary>
        private readonly Dictionary<ResourceTypeId, Counter> _counters = new Dictionary<ResourceTypeId, Counter>();

        private class Counter
        {
            public ResourceValueBehaviour View;
            /// <summary>
            /// Shown is the value now displayed as a float; From is where the current run began.
            /// </summary>
            public float Shown;
            public float From;
            public int Target;
            public float Time;
            public bool IsRunning;
        }

        public override void SetResource(ResourceArray value)
        {
            if (_resources == null)
            {
                return;
            }

            foreach (var view in _resources)
            {
                Counter counter;
                if (!_counters.TryGetValue(view.ResourceType, out counter))
                {
                    // A resource's first value is shown at once, without counting.
                    counter = new Counter { View = view, Shown = value[view.ResourceType], Target = value[view.ResourceType] };
                    _counters.Add(view.ResourceType, counter);
                    view.SetValue(counter.Target);
                    continue;
                }

                int target = value[view.ResourceType];
                // An unchanged target leaves a running count untouched.
                if (counter.Target != target)
                {
                    // A new run starts from what is on screen, e.g. shown 150 on a 100 to 200 run
                    // with new target 300 counts from 150 to 300.
                    counter.From = counter.Shown;
                    counter.Target = target;
                    counter.Time = 0f;
                    counter.IsRunning = true;
                }
            }
        }

        public override void SetLimit(int usedFood, int foodLimit)
        {
            SetCountOfLimit(_limit, usedFood, foodLimit);
        }

        public override void SetBuildersLimit(int count, int limit)
        {
            if (_builders != null)
            {
                // The flag here is count > 0, where the other pairs pass count < limit.
                _builders.SetValue(string.Format("{0}/{1}", count, limit), count > 0);
            }
        }

        public override void SetStorage(int count, int limit)
        {
            SetCountOfLimit(_storage, count, limit);
        }

        public override void SetRealmSize(int count, int limit)
        {
            SetCountOfLimit(_realmSize, count, limit);
        }

        private static void SetCountOfLimit(ResourceValueBehaviour view, int count, int limit)
        {
            if (view != null)
            {
                // The flag is true while the count is under the limit: 3/5 gives true, 5/5 false.
                view.SetValue(string.Format("{0}/{1}", count, limit), count < limit);
            }
        }

        private void Update()
        {
            foreach (var counter in _counters.Values)
            {
                if (!counter.IsRunning)
                {
                    continue;
                }

                counter.Time += Time.deltaTime;
                // A duration of zero or less jumps straight to the target.
                float progress = _countDuration > 0f ? Mathf.Clamp01(counter.Time / _countDuration) : 1f;
                counter.Shown = Mathf.Lerp(counter.From, counter.Target, progress);
                counter.IsRunning = progress < 1f;
                // Frames in between show the rounded float; the last shows the exact target.
                counter.View.SetValue(counter.IsRunning ? (int)Math.Round(counter.Shown) : counter.Target);
            }
        }
    }
}
