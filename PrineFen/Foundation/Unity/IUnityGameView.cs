/*
 * Describes a disposable game-side view: a fixed root Transform plus settable parent, local and
 * world position and rotation, scale and an Enabled flag.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityGameView : IDisposable
    {
        Transform RootTransform { get; }

        Transform ParentTransform { get; set; }
        Vector3 Position { get; set; }
        Vector3 WorldPosition { get; set; }
        Quaternion Rotation { get; set; }
        Quaternion WorldRotation { get; set; }
        Vector3 Scale { get; set; }
        bool Enabled { get; set; }
    }
}
